/*
 * Wires the buttons in both the landscape and portrait layouts to open game store or web pages and
 * the Twitter and Facebook pages, logging an analytics event for each game banner. Awake finds
 * children by fixed paths and registers listeners. OnEnable records which screen to return to, and
 * Update uses it when a gamepad back or action button is pressed. The on-screen back button always
 * goes to Settings instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraranorScreen : MonoBehaviour
{
    /// <summary>
    /// Screen to return to on a gamepad press. Credits is never stored, so arriving from Credits
    /// keeps the value from the previous visit.
    /// </summary>
    private HUDManager.Screen lastScreen;

    private const string draranorInvaders_URL = "market://details?id=com.galledex.spungeinvaders";
    private const string cartoonSurvivor_URL = "market://details?id=com.galledex.cartoonsurvivor";
    private const string failyBrakes_URL = "http://failybrakes.com";
    private const string failyRider_URL = "http://failyrider.com";
    private const string twitterURL = "https://twitter.com/spungegames";
    private const string facebookURL = "https://www.facebook.com/spungegames";

    private Button backButton;

    private void Awake()
    {
        // A missing child path makes Find return null, so GetComponent here, and the later Find
        // calls, would throw.
        backButton = transform.Find("Back").GetComponent<Button>();
        backButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
        });

        foreach (Transform game in transform.Find("Landscape/Scroll View/Viewport/Content"))
        {
            // The child's name is the code passed to OpenGamePage, so it must match one of that
            // method's cases.
            string gameCode = game.name;
            game.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                OpenGamePage(gameCode);
            });

        }

        // Same wiring for the portrait layout, so banners work in either orientation.
        foreach (Transform game in transform.Find("Portrait/Scroll View/Viewport/Content"))
        {
            string gameCode = game.name;
            game.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                OpenGamePage(gameCode);
            });
        }

        transform.Find("Landscape/Twitter").GetComponent<Button>().onClick.AddListener(OpenTwitter);
        transform.Find("Portrait/Twitter").GetComponent<Button>().onClick.AddListener(OpenTwitter);
        transform.Find("Landscape/Facebook").GetComponent<Button>().onClick.AddListener(OpenFaceBook);
        transform.Find("Portrait/Facebook").GetComponent<Button>().onClick.AddListener(OpenFaceBook);

    }

    private void OnEnable()
    {
        HUDManager.Screen lastScreen = HUDManager.instance.GetLastScreen();
        if (lastScreen != HUDManager.Screen.Credits)
            this.lastScreen = lastScreen;
    }

    private void Update()
    {
        // Both buttons return to the remembered screen rather than to Settings.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(lastScreen);
        }
    }

    private void OpenGamePage(string game)
    {
        // A code with no matching case opens nothing and logs no event.
        switch (game)
        {
            case "CS":

                Analytics.DraranorScreenBanner("CartoonSurvivor", true);
                Application.OpenURL(cartoonSurvivor_URL);
                break;
            case "SI":

                Analytics.DraranorScreenBanner("DraranorInvaders", true);
                Application.OpenURL(draranorInvaders_URL);
                break;
            case "FB":

                Analytics.DraranorScreenBanner("FailyBrakes", true);
                Application.OpenURL(failyBrakes_URL);
                break;
            case "FR":

                Analytics.DraranorScreenBanner("FailyRider", true);
                Application.OpenURL(failyRider_URL);
                break;
        }
    }

    private void OpenTwitter()
    {
        Application.OpenURL(twitterURL);
    }

    private void OpenFaceBook()
    {
        Application.OpenURL(facebookURL);
    }
}
