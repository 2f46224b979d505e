/*
 * Modal dialog that reports a chosen result index when it is hidden. Show registers a callback and
 * activates the object; Dismiss or DismissWithResult record the result and either set the
 * animator's Closed flag or deactivate at once, and OnDisable then fires the matching onResult
 * event and the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PopupDialog : MonoBehaviour
{
	public UnityEvent[] onResult;
	Animator animator;
	int animId_closed;
	int result = 0;
	bool closing = false;
	public Button firstSelected;
	public bool immediateResult;
	private event Action<int> onClosed;

	protected void Awake()
	{
		animator = GetComponent<Animator>();
		animId_closed = Animator.StringToHash("Closed");
	}
	protected void OnDisable()
	{
		// Runs on any deactivation, so a result outside onResult skips the event but still reaches
		// onClosed; clearing onClosed afterwards keeps a later Show from firing old callbacks.
		if (result >= 0 && onResult != null && result < onResult.Length && onResult[result] != null)
		{
			onResult[result].Invoke();
		}
		if (onClosed != null)
		{
			onClosed(result);
		}
		onClosed = null;
		closing = false;
	}

	protected void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			Dismiss();
		}
	}

	protected void DisableSelf()
	{
		gameObject.SetActive(false);
	}

	public void Dismiss()
	{
		result = 0;
		closing = true;
		if (animator != null && animator.runtimeAnimatorController != null)
		{
			animator.SetBool(animId_closed, true);
		}
		else
		{
			DisableSelf();
		}
	}

	public void DismissWithResult(int result)
	{
		if (closing)
		{
			return;
		}

		this.result = result;
		if (animator != null && animator.runtimeAnimatorController != null)
		{
			animator.SetBool(animId_closed, true);
			closing = true;

			// Move our result functionality to immediate if set
			if (immediateResult && onClosed != null)
			{
				var callback = onClosed;
				onClosed = null;
				callback(result);
			}
		}
		else
		{
			DisableSelf();
		}
	}

	public void Show(Action<int> onClosedCallback = null)
	{
		if (onClosedCallback != null)
			onClosed += onClosedCallback;
		gameObject.SetActive(true);
		if (animator != null)
		{
			animator.SetBool(animId_closed, false);
		}
		if (firstSelected != null)
		{
			firstSelected.Select();
		}
	}
}
