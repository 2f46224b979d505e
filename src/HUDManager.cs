/*
 * Switches the HUD between its child screen objects by turning the current one off and the
 * requested one on, while remembering the previous screen. Awake looks up each screen by name.
 * Handlers for crash, pause and screenshot events route through GoToScreen, and a coroutine delays
 * the move from the crash screen to the game over or gift screen.
 */
using System;
using System.Collections;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    public static HUDManager instance;

    public enum Screen
    {
        None = -1,
        VehicleTrial,
        PresentCollect,
        GiftCollect,
        Start,
        Game,
        Pause,
        Crashed,
        GameOver,
        Prize,
        Settings,
        Credits,
        Draranor,
        Screenshot,
        PlayGames,
        ReviveStart,
        Missions,
        SignBoard,
        Chest
    }

    /// <summary>
    /// Child object names in the same order as Screen from VehicleTrial (0) upward, so a Screen
    /// value cast to int indexes both this array and screens.
    /// </summary>
    private static string[] screenNames = new string[]
    {
        "VehicleTrialScreen",
        "PresentCollectScreen",
        "GiftCollectScreen",
        "StartScreen",
        "GameScreen",
        "PauseScreen",
        "CrashScreen",
        "GameOverScreen",
        "PrizeScreen",
        "SettingsScreen",
        "CreditsScreen",
        "DraranorScreen",
        "ScreenshotScreen",
        "PlayGamesScreen",
        "ReviveStartScreen",
        "Missions",
        "SignBoardScreen",
        "ChestScreen"
    };

    private Screen currentScreen = Screen.None;

    private Screen lastScreen = Screen.None;

    private GameObject[] screens;

    private const float endScreenDelay = 3f;

    private bool fadingToEndScreen = false;

    public Screen GetCurrentScreen()
    {
        return currentScreen;
    }

    public Screen GetLastScreen()
    {
        return lastScreen;
    }

    void Awake()
    {
        instance = this;

        // A child that isn't found leaves a null entry in screens.
        screens = new GameObject[screenNames.Length];
        for (int i = 0; i < screenNames.Length; i++)
        {
            var t = transform.Find(screenNames[i]);
            if (t)
                screens[i] = t.gameObject;
        }
    }

    void Start()
    {
        // The sign board opens first only when at least a day has passed since the last sign day,
        // at least 4 games have been played and no screen has been shown yet; otherwise the start
        // screen opens.
        if (DateTime.Today - SignBoardManager.LastSignDay >= TimeSpan.FromDays(1) && AppsflyerManager.GamePlayed >= 4 && lastScreen == Screen.None)
        {
            GoToScreen(Screen.SignBoard);
        }
        else
        {
             GoToScreen(Screen.Start);
        }
        
    }

  
   

    void OnEnable()
    {
        Vehicle.onVehicleCrashed += ShowCrashedScreen;
        Vehicle.onVehicleCliffed += ShowCrashedScreen;
        GameManager.onPaused += Paused;
        GameManager.onUnPaused += Paused;
        GameManager.onScreenShotToggled += Screenshot;
    }

    void OnDisable()
    {
        Vehicle.onVehicleCrashed -= ShowCrashedScreen;
        Vehicle.onVehicleCliffed -= ShowCrashedScreen;
        GameManager.onPaused -= Paused;
        GameManager.onUnPaused -= Paused;
        GameManager.onScreenShotToggled -= Screenshot;
    }

    void ShowCrashedScreen()
    {
        // Crashes during screenshot mode, or while any screen other than Game is showing, are
        // ignored.
        if (!GameManager.instance.screenshotMode && currentScreen == Screen.Game)
            GoToScreen(Screen.Crashed);
    }

    public void ShowDelayedGameOverScreen()
    {
        StartCoroutine(DelayEndScreen());
    }

    IEnumerator DelayEndScreen()
    {
        // WaitForSeconds counts scaled time. Afterwards screenshot mode is left, and the end
        // screen only follows if the crash screen is still showing.
        yield return new WaitForSeconds(endScreenDelay);
        if (GameManager.instance.screenshotMode)
            GameManager.instance.ScreenshotMode();
        if (HUDManager.instance.GetCurrentScreen() == Screen.Crashed)
        {
            GoToEndScreen();
        }
            
    }

    public void GoToEndScreen()
    {
        // While the fade to the gift screen runs, this flag blocks a second call; the fade
        // callback clears it.
        if (fadingToEndScreen) return;
        CommonScreen.instance.CloseEffectUI();
        if (Seasons.usingPresents && GameData.EligibleForPresentForSeason())
        {
            fadingToEndScreen = true;
            Fader.instance.FadeOut(0.2f, false, () =>
            {
                fadingToEndScreen = false;
                HUDManager.instance.GoToScreen(Screen.GiftCollect);
            });
        }
        else
        {
            GoToScreen(Screen.GameOver);
        }
    }

    /// <summary>
    /// Handles both onPaused and onUnPaused, using GameManager's paused flag to choose Pause or
    /// Game.
    /// </summary>
    void Paused()
    {
        GoToScreen(GameManager.instance.paused ? Screen.Pause : Screen.Game);
    }

    void Screenshot()
    {
        // Leaving screenshot mode returns to Game, or to Crashed when the vehicle has crashed or a
        // replay is playing.
        if ((!GameManager.instance.playerVehicle.crashed) && (!BrakesReplayManager.PlayingReplay()))
        {
            
            GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Game);

        }
        else
        {
            GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Crashed);
        }
    }

    public void GoToScreen(Screen screenId)
    {
        // Example: going from Game to Pause turns screens[4] off, stores Game in lastScreen and
        // turns screens[5] on. None (-1) on either side skips that SetActive, and asking for the
        // current screen does nothing.
        if (screenId == currentScreen)
            return;

        if (currentScreen >= 0)
            screens[(int)currentScreen].SetActive(false);

        lastScreen = currentScreen;
        currentScreen = screenId;

        if (screenId >= 0)
            screens[(int)screenId].SetActive(true);
    }
}
