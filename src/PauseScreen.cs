/*
 * Drives the pause menu. Awake wires the Resume, Restart, Camera and Sound buttons and hides three
 * debug buttons. Start and OnEnable match the camera and sound icons to the current settings.
 * Gamepad Back or Menu resumes the game, and so does enabling the menu while GameManager.muted is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour {
  public Sprite soundOn, soundOff;
  public Sprite[] cameraPerspectiveBrakes, cameraPerspectiveBikes;

  private Sprite[] thisProjectPerspectiveIcons;
  Image soundImage, cameraImage;
  Button[] buttons;
  Button resumeButton;

  void Awake () {
    buttons = GetComponentsInChildren<Button>();

    Transform trans = transform;
    soundImage  = trans.Find("Sound/Image") .GetComponent<Image>();
    cameraImage = trans.Find("Camera/Image").GetComponent<Image>();

    resumeButton = trans.Find("Resume")     .GetComponent<Button>();
    resumeButton.onClick.AddListener(delegate {
      Resume();
      // The event is pushed only during the first non-quit game, and only while its counter is
      // still zero.
      if (AppsflyerManager.FirstNonQuitGame && 
          AppsflyerManager.FirstNonQuitGameTimes == 0) {
        EventPush.PushEvent("first_login_pause_back");
      }
    });
    trans.Find("Restart") .GetComponent<Button>().onClick.AddListener(Restart);
    trans.Find("Camera")  .GetComponent<Button>().onClick.AddListener(ChangeCamera);
    trans.Find("Sound")   .GetComponent<Button>().onClick.AddListener(ToggleSound);

    trans.Find("Button_Coin") .gameObject.SetActive(false);
    trans.Find("Button_Debug").gameObject.SetActive(false);
    trans.Find("Button_God")  .gameObject.SetActive(false);
  }

  void Start() {
    thisProjectPerspectiveIcons = cameraPerspectiveBrakes;

    // With no saved CockpitView the icon at index 1 is used; a saved value of 1 selects index 0.
    if (!PlayerPrefs.HasKey("CockpitView")) {
      cameraImage.sprite = thisProjectPerspectiveIcons[1];
    } else {
      cameraImage.sprite =
        (PlayerPrefs.GetInt("CockpitView") == 1) ?
        thisProjectPerspectiveIcons[0] :
        thisProjectPerspectiveIcons[1];
    }
  }

  void EnableInteraction (bool enable) {
    foreach (Button btn in buttons) {
      btn.interactable = enable;
    }
  }

  void Update () {
    if (Gamepad.GetButtonDown(Gamepad.Button.BACK) ||
        Gamepad.GetButtonDown(Gamepad.Button.MENU)) {
      Resume();
    }
  }

  void Resume () {
    GameManager.instance.Pause();
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
  }

  void OnEnable () {
    //first button for navigation
    Gamepad.SetFirstButtonForNavigation(resumeButton);
    soundImage.sprite = AudioManager.instance.IsSoundEnabled() ? soundOn : soundOff;
    //auto resume if muted
    if (GameManager.muted) {
      Resume();
    }
  }

  void OnDisable() {
  }

  void Restart () {
    // Disables every button first so that a second press cannot run while the restart is under
    // way.
    EnableInteraction(false);
    GameManager.instance.Restart(false, true,false);
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    // The quit analytics call is skipped while a replay is playing.
    if (!BrakesReplayManager.PlayingReplay())
    {
        Analytics.GameQuit(BrakesReplayManager.ChallengingReplay());
    }
    EvreToManager.Instance.HideBanner();
  }

  void ChangeCamera () {
      if (CameraManager.instance != null)
      {
          // The icon follows the view state that ToggleView returns; without a CameraManager only
          // the sound plays.
          cameraImage.sprite = CameraManager.instance.ToggleView() ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
      }
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
  }

  void ToggleSound () {
    // Reads the current state and inverts it, and the icon is set from the new state.
    bool enable = !AudioManager.instance.IsSoundEnabled();
    AudioManager.instance.EnableSound(enable);
    soundImage.sprite = enable ? soundOn : soundOff;
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
  }
}
