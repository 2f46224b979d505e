/*
 * Popup dialog that wires Confirm to result 1 and Dismiss to 0, and dismisses itself with -1 when
 * the countdown set by SetTimeout runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class TimedPopupDialog : PopupDialog
{
	public Image timerImage;
	public Text timerText;

	private float timer;
	private float timerMax;

	internal void SetTimeout(float timeout)
	{
		timer = timerMax = timeout;
	}

	void Awake()
	{
		base.Awake();
		Transform xForm = transform;
		xForm.Find("Dialog/Options/Confirm").GetComponent<Button>().onClick.AddListener(delegate()
			{
				DismissWithResult(1);	
			});

		xForm.Find("Dialog/Options/Dismiss").GetComponent<Button>().onClick.AddListener(delegate()
			{
				DismissWithResult(0);
			});
	}

	void Update()
	{
		base.Update();

		// A timeout of 0 disables the countdown.
		if (timer > 0f)
		{
			//realtime, since this can pause the game
			timer -= Time.unscaledDeltaTime;

			if (timer <= 0f)
			{
				DismissWithResult(-1);
			}
			else
			{
				if(timerImage!=null)
				{
					timerImage.fillAmount = timer / timerMax;
				}

				if(timerText != null)
				{
					// Rounds up for display: 2.3 seconds left shows 3 and 0.4 shows 1, so 0 never
					// appears before dismissal.
					timerText.text = ((int)(timer + 1f)).ToString();
				}
			}
		}
	}
}
