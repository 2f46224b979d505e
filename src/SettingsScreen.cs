/*
 * Drives the settings menu: Awake wires the camera, sound, music, credits and back buttons and
 * hides the restore-purchases and DraranorButton entries, while OnEnable syncs every icon with the
 * stored settings each time the screen opens. The CockpitView preference picks the camera icon,
 * and the screen remembers where it was opened from so Back returns there.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
	public Sprite[] cameraPerspectiveBrakes;

	public Sprite[] cameraPerspectiveBikes;

	private Sprite[] thisProjectPerspectiveIcons;

	private Image cameraImage;

	private GameObject restorePurchasesNotification;

	private GameObject soundOnImage;

	private GameObject soundOffImage;

	private GameObject musicOnImage;

	private GameObject musicOffImage;

	private HUDManager.Screen lastScreen;

	private Button restorePurchasesButton;

	private Button backButton;

	private void Awake()
	{
		Transform transform = base.transform;
		cameraImage = transform.Find("Camera/Image").GetComponent<Image>();
		transform.Find("Camera").GetComponent<Button>().onClick.AddListener(ChangeCamera);
		Button soundButton = transform.Find("Sound").GetComponent<Button>();
		Button musicButton = transform.Find("Music").GetComponent<Button>();
		restorePurchasesButton = transform.Find("RestorePurchases").GetComponent<Button>();
		Button creditsButton = transform.Find("Credits").GetComponent<Button>();
		backButton = transform.Find("Back").GetComponent<Button>();
		Button draranorButton = transform.Find("DraranorButton").GetComponent<Button>();
		restorePurchasesNotification = transform.Find("PurchasesRestoredNote").gameObject;
		soundOffImage = soundButton.transform.GetChild(0).gameObject;
		soundOnImage = soundButton.transform.GetChild(1).gameObject;
		musicOffImage = musicButton.transform.GetChild(0).gameObject;
		musicOnImage = musicButton.transform.GetChild(1).gameObject;
		backButton.onClick.AddListener(OnBackPressed);
		soundButton.onClick.AddListener(delegate
		{
			// Flips the current sound setting, applies it, then plays the select sound.
			bool soundEnabled = !AudioManager.instance.IsSoundEnabled();
			AudioManager.instance.EnableSound(soundEnabled);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			soundOffImage.SetActive(!soundEnabled);
			soundOnImage.SetActive(soundEnabled);
		});
		musicButton.onClick.AddListener(delegate
		{
			// ToggleMusic returns the new state, which sets the icons.
			bool musicEnabled = AudioManager.instance.ToggleMusic();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			musicOffImage.SetActive(!musicEnabled);
			musicOnImage.SetActive(musicEnabled);
		});
		restorePurchasesButton.gameObject.SetActive(false);
		creditsButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Credits);
		});
		draranorButton.gameObject.SetActive(false);
		transform.Find("Version/Text").GetComponent<Text>().text = Translation.Format("common.version", Application.version);
	}

	private void OnEnable()
	{
		// Icon 0 stands for CockpitView 1, and icon 1 for 0 or an unset key.
		thisProjectPerspectiveIcons = cameraPerspectiveBrakes;
		if (!PlayerPrefs.HasKey("CockpitView"))
		{
			cameraImage.sprite = thisProjectPerspectiveIcons[1];
		}
		else
		{
			cameraImage.sprite = ((PlayerPrefs.GetInt("CockpitView") == 1) ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1]);
		}
		HUDManager.Screen lastScreen = HUDManager.instance.GetLastScreen();
		// Credits and Draranor are skipped as return targets, so Back from Settings never returns
		// to a screen that was opened from Settings.
		if (lastScreen != HUDManager.Screen.Credits && lastScreen != HUDManager.Screen.Draranor)
		{
			this.lastScreen = lastScreen;
		}
		restorePurchasesNotification.SetActive(false);
		soundOffImage.SetActive(!AudioManager.instance.IsSoundEnabled());
		soundOnImage.SetActive(AudioManager.instance.IsSoundEnabled());
		musicOffImage.SetActive(!AudioManager.instance.IsMusicEnabled());
		musicOnImage.SetActive(AudioManager.instance.IsMusicEnabled());
		Gamepad.SetFirstButtonForNavigation(backButton);
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			OnBackPressed();
		}
	}

	private void OnBackPressed()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		// Goes to the screen OnEnable recorded; before any is recorded this holds the enum's
		// default value.
		HUDManager.instance.GoToScreen(lastScreen);
	}

	private void ChangeCamera()
	{
		int cockpitView = PlayerPrefs.GetInt("CockpitView");
		PlayerPrefs.SetInt("CockpitView", (cockpitView == 1) ? 0 : 1);
		// The icon is picked from the old value, which matches the new one: stored 0 becomes 1 and
		// shows icon 0. An unset key reads as 0, agreeing with OnEnable's icon 1 for a missing
		// key.
		cameraImage.sprite = ((cockpitView == 0) ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1]);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
	}

	/// <summary>
	/// Re-enables the restore button; failure plays the error sound, success shows the restored
	/// note with a coin sound.
	/// </summary>
	private void OnRestoreFinish(bool success)
	{
		restorePurchasesButton.interactable = true;
		if (!success)
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Error);
			return;
		}
		restorePurchasesNotification.SetActive(true);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CoinPickup);
	}
}
