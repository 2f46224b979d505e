/*
 * Tracks first-session and first-day player milestones in PlayerPrefs and reports them through
 * EventPush, both as Adjust tokens and as named events. A scene instance counts seconds of the
 * first session and reports when the app loses focus. Static properties wrap the PlayerPrefs keys
 * so other code can read and update the counters. Static helpers compare the stored first-login
 * date with today. IsFirstLogin must run to record that date; until it does, FirstDayLoginTime
 * defaults to today, so IsFirstDay already returns true.
 */
using System;
using UnityEngine;

public class AppsflyerManager : MonoBehaviour
{
    private const string KEY_FIRST_DAY_LOGIN = "FirstDayLogin";
    private const string KEY_FIRST_DAY_VIDEO = "FirstDayVideo";
    private const string KEY_FIRST_DAY_GAMES = "FirstDayGames";
    private const string KEY_NEXT_DAY_LOGIN = "NextDayLogin";
    public const string KEY_NON_QUIT_GAME = "FirstNonQuitGame";
    private const string KEY_NON_QUIT_GAME_PLAYED = "FirstNonQuitGamePlayed";
    public const string KEY_INTERSTITIAL_PLAYING = "IsFirstInterstitialPlaying";
    public const string KEY_DAILY_COLLECTED = "IsFirstDailyCollected";
    public const string KEY_FIRST_NON_QUIT_START_CLICK = "FirstNonQuitStartClicked";
    public const string KEY_FIRST_REVIVE = "FirstRevive";

    public int gameTime;

    private void Start()
    {
        // The key is written only on quit or on focus loss, so the timer runs only in sessions
        // before either has happened.
        if (!PlayerPrefs.HasKey(KEY_NON_QUIT_GAME))
        {
            // The method is invoked by its string name, so renaming CheckGameTime would silently
            // stop the timer; it starts at once and repeats every second.
            InvokeRepeating("CheckGameTime", 0, 1);
        }
    }

    private void OnApplicationQuit()
    {
        // Stores 0, so the next Start skips the timer and the getter reads false.
        FirstNonQuitGame = false;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // Fires only while the first session is still flagged and no non-quit game has been
            // counted yet.
            if (FirstNonQuitGame && FirstNonQuitGameTimes == 0)
            {
                EventPush.PushEventAdjust("p4ei1u");
                EventPush.PushEvent("frist_login_game_end");
            }

            // The same condition, further narrowed to when the interstitial flag is set.
            if (FirstNonQuitGame && FirstNonQuitGameTimes == 0 && IsPlayingFirstInterstitial)
            {
                EventPush.PushEventAdjust("eqjbqb");
                EventPush.PushEvent("frist_login_end_Interstitial");
            }

            // After this the getter reads false until something sets the flag back to true, so
            // both events above stop firing.
            FirstNonQuitGame = false;
        }
    }

    /// <summary>
    /// gameTime counts the seconds since the timer started; the equality test reports the 300th
    /// second, five minutes, once, even though the timer keeps running.
    /// </summary>
    private void CheckGameTime()
    {
        gameTime++;
        if (gameTime == 300)
        {
            EventPush.PushEventAdjust("sjpp08");
            EventPush.PushEvent("frist_login_5mins");
        }
    }

    #region 次日留存

    /// <summary>
    /// First day login,until now,saved locally
    /// </summary>
    public static DateTime FirstDayLoginTime
    {
        set => PlayerPrefs.SetString(KEY_FIRST_DAY_LOGIN, value.ToString());
        get => DateTime.Parse(PlayerPrefs.GetString(KEY_FIRST_DAY_LOGIN, DateTime.Today.ToString()));
    }

    /// <summary>
    /// First day Game Start Clicked
    /// </summary>
    public static int FirstNonQuitStartClicked
    {
        set => PlayerPrefs.SetInt(KEY_FIRST_NON_QUIT_START_CLICK, value);
        get => PlayerPrefs.GetInt(KEY_FIRST_NON_QUIT_START_CLICK, 0);
    }

    /// <summary>
    /// First day finish video times count
    /// </summary>
    public static int FirstDayVideos
    {
        set => PlayerPrefs.SetInt(KEY_FIRST_DAY_VIDEO, value);
        get => PlayerPrefs.GetInt(KEY_FIRST_DAY_VIDEO, 0);
    }

    public static int FirstDayGames
    {
        set => PlayerPrefs.SetInt(KEY_FIRST_DAY_GAMES, value);
        get => PlayerPrefs.GetInt(KEY_FIRST_DAY_GAMES, 0);
    }

    public static bool FirstNonQuitGame
    {
        set => PlayerPrefs.SetInt(KEY_NON_QUIT_GAME, value ? 1 : 0);
        // Reads true when the key is absent or holds any nonzero value.
        get => !PlayerPrefs.HasKey(KEY_NON_QUIT_GAME) || PlayerPrefs.GetInt(KEY_NON_QUIT_GAME, 1) != 0;
    }

    public static int FirstNonQuitGameTimes
    {
        set => PlayerPrefs.SetInt(KEY_NON_QUIT_GAME_PLAYED, value);
        get => PlayerPrefs.GetInt(KEY_NON_QUIT_GAME_PLAYED, 0);
    }

    public static bool IsPlayingFirstInterstitial
    {
        set => PlayerPrefs.SetInt(KEY_INTERSTITIAL_PLAYING, value ? 1 : 0);
        get => PlayerPrefs.GetInt(KEY_INTERSTITIAL_PLAYING, 0) != 0;
    }

    public static bool FirstDailyCollected
    {
        set => PlayerPrefs.SetInt(KEY_DAILY_COLLECTED, value ? 1 : 0);
        get => !PlayerPrefs.HasKey(KEY_DAILY_COLLECTED) || PlayerPrefs.GetInt(KEY_DAILY_COLLECTED, 0) != 1;
    }

    public static bool IsFirstLogin()
    {
        // The presence of the key is the marker: the first call writes today's date and returns
        // true, and every later call returns false.
        if (PlayerPrefs.HasKey(KEY_FIRST_DAY_LOGIN)) return false;

        FirstDayLoginTime = DateTime.Today;
        return true;
    }

    public static bool IsFirstDay()
    {
        return FirstDayLoginTime == DateTime.Today;
    }

    public static bool IsNextDayLogin()
    {
        // Both values are midnight dates, so this holds only the calendar day after first login: a
        // one-day gap gives true, and gaps of zero or two days give false.
        return DateTime.Today > FirstDayLoginTime && DateTime.Today - FirstDayLoginTime < TimeSpan.FromDays(2);
    }

    public static void PushNextDayLogin()
    {
        EventPush.PushEventAdjust("1gypas");
    }

    /// <summary>
    /// 首日完成4个视频收益
    /// </summary>
    public static void AddOneVideoForFirstDay()
    {
        if (IsFirstDay())
        {
            // The ++ reads from PlayerPrefs and writes the incremented value back.
            FirstDayVideos++;
            // Equality reports exactly the fourth video; later increments do not fire again.
            if (FirstDayVideos == 4)
                EventPush.PushEventAdjust("5bmdmy");
        }
    }

    /// <summary>
    /// 首日过关4次
    /// </summary>
    public static void AddOneGameForFirstDay()
    {
        if (IsFirstDay())
        {
            FirstDayGames++;
            // As with videos, only the fourth counted game on the first day sends the event.
            if (FirstDayGames == 4)
                EventPush.PushEventAdjust("oprahf");
        }
    }

    /// <summary>
    /// 首日任意商品购买成功
    /// </summary>
    public static void TrackDayOnePurchase()
    {
        // There is no counter here, so every purchase on the first day sends the event.
        if (IsFirstDay())
            EventPush.PushEventAdjust("urrt3i");
    }

    #endregion

    public static int GamePlayed
    {
        // Missing key reads as 0.
        get => PlayerPrefs.GetInt("GamePlayed");
        set => PlayerPrefs.SetInt("GamePlayed", value);
    }

    public static bool FirstRevived
    {
        get => PlayerPrefs.GetInt(KEY_FIRST_REVIVE, 0) == 0;
        set => PlayerPrefs.SetInt(KEY_FIRST_REVIVE, value ? 1 : 0);
    }
}
