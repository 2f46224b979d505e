/*
 * Runs the crash screen's end and screenshot buttons and gamepad control of the slow and fast time
 * buttons. Awake subscribes to banner show and hide events, which shift the end, slow and fast
 * buttons up by 108 units and back down; the two events must alternate, or the offset builds up.
 * Update forwards gamepad action presses on a focused time button to TimeScaleController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class CrashScreen : MonoBehaviour
{

	private Button slowButton;
	private Button fastButton;
	private Button endButton;
	private Button screenshotButton;

	void Awake()
	{
		Transform xForm = transform;

		endButton = xForm.Find("EndButton").GetComponent<Button>();
		endButton.onClick.AddListener(OnEndClicked);

		screenshotButton = transform.Find("Screenshot").GetComponent<Button>();
		screenshotButton.onClick.AddListener(() =>
		{
            GameManager.instance.ScreenshotMode();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});


		fastButton = xForm.Find("FastButton").GetComponent<Button>();
		slowButton = xForm.Find("SlowButton").GetComponent<Button>();

		EvreToManager.bannerShownCb += OnBannerShown;
		EvreToManager.bannerHideCb += OnBannerHide;
	}

	void OnEnable()
	{
		EnableInteraction(true);

		Gamepad.SetFirstButtonForNavigation(endButton);
	}

	void OnDisable()
    {

	}

	void OnDestroy()
    {
		// The banner events are static, so the handlers stay registered until removed here. They
		// are removed only while the manager instance is still present.
		if (EvreToManager.Instance)
        {
			EvreToManager.bannerShownCb -= OnBannerShown;
			EvreToManager.bannerHideCb -= OnBannerHide;
		}
		
	}

	void OnBannerShown()
    {
		RectTransform re = endButton.GetComponent<RectTransform>();
		Vector2 pos = re.anchoredPosition;
		pos.y = pos.y + 108f;
		re.anchoredPosition = pos;

		RectTransform re1 = slowButton.GetComponent<RectTransform>();
		pos = re1.anchoredPosition;
		pos.y = pos.y + 108f;
		re1.anchoredPosition = pos;

		RectTransform re2 = fastButton.GetComponent<RectTransform>();
		pos = re2.anchoredPosition;
		pos.y = pos.y + 108f;
		re2.anchoredPosition = pos;
	}

	void OnBannerHide()
    {
		RectTransform re = endButton.GetComponent<RectTransform>();
		Vector2 pos = re.anchoredPosition;
		pos.y = pos.y - 108f;
		re.anchoredPosition = pos;

		RectTransform re1 = slowButton.GetComponent<RectTransform>();
		pos = re1.anchoredPosition;
		pos.y = pos.y - 108f;
		re1.anchoredPosition = pos;

		RectTransform re2 = fastButton.GetComponent<RectTransform>();
		pos = re2.anchoredPosition;
		pos.y = pos.y - 108f;
		re2.anchoredPosition = pos;
	}

	/// <summary>
	/// Only end and screenshot are toggled; slow and fast stay usable.
	/// </summary>
	void EnableInteraction(bool enable)
	{
		endButton.interactable = enable;
		screenshotButton.interactable = enable;
	}

	void OnEndClicked()
	{
		EnableInteraction(false);
		HUDManager.instance.GoToEndScreen();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
	}

	void Update()
	{
		// The gamepad screenshot works only when a camera manager exists.
		if (Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT) && CameraManager.instance != null)
		{
			GameManager.instance.ScreenshotMode();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}

		// Runs only for gamepad input while a UI object is selected.
		if (Gamepad.UsingGamepad() && EventSystem.current.currentSelectedGameObject != null)
		{
			TimeControlButton slowFastButton = EventSystem.current.currentSelectedGameObject.GetComponent<TimeControlButton>();

			if (slowFastButton != null)
			{
				// Action press and release on the focused time button map to the down and up calls
				// for its direction.
				if (Gamepad.GetButtonDown(Gamepad.Button.ACTION))
				{
					if (slowFastButton.direction == TimeControlButton.Direction.Slow)
                    {
						TimeScaleController.instance.SlowButtonDown();
                    }

					if(slowFastButton.direction == TimeControlButton.Direction.Fast)
                    {
						TimeScaleController.instance.FastButtonDown();
					}
				}

				if (Gamepad.GetButtonUp(Gamepad.Button.ACTION))
				{
					if (slowFastButton.direction == TimeControlButton.Direction.Slow)
					{
						TimeScaleController.instance.SlowButtonUp();
					}

					if (slowFastButton.direction == TimeControlButton.Direction.Fast)
					{
						TimeScaleController.instance.FastButtonUp();
					}
				}


				// The opposite direction is released every frame, so moving focus between the two
				// buttons drops the one no longer focused.
				if (slowFastButton.direction == TimeControlButton.Direction.Slow)
                {
					TimeScaleController.instance.FastButtonUp();
				}

				if (slowFastButton.direction == TimeControlButton.Direction.Fast)
				{
					TimeScaleController.instance.SlowButtonUp();
				}
			}
			else
			{
				// Focus on anything other than a time button releases both.
				TimeScaleController.instance.SlowButtonUp();
				TimeScaleController.instance.FastButtonUp();
			}
		}

	}
}
