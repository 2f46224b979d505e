using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD overlay kept over every screen of a scene: coin counter, distance, ghost feedback text
/// and the crash effect icon and timer.
/// </summary>
public class CommonScreen : MonoBehaviour
{
	public static CommonScreen instance;

	/// <summary>
	/// The coin counter; reward coins fly to its position.
	/// </summary>
	public GameObject coinsObject;
	public Text coinsLabel;
	/// <summary>
	/// The counter's own canvas, sorted above dialogs (the chest) while they show.
	/// </summary>
	public Canvas coinCanvas;
	public GameObject endScreenfade;
	public Text distanceLabel;
	public Text feedbackText;
	public Image crashEffectIcon;
	public Image crashEffectTimer;

	/// <summary>
	/// Seconds a feedback text stays on screen.
	/// </summary>
	public float feedbackTime = 3f;

	/// <summary>
	/// The shown count lags GameData's total while reward coins are still flying, and catches up
	/// one coin at a time through IncrementCoins.
	/// </summary>
	int displayedCoins;
	float feedbackHideTime;
	float crashEffectDuration;
	float crashEffectEndTime;
	bool crashEffectTiming;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Start()
	{
		UpdateCoinDisplay();
		CloseEffectUI();
		feedbackText.gameObject.SetActive(false);
	}

	void Update()
	{
		// Written only during a run, so the blank label the start screen sets stays blank.
		if (GameManager.gameStarted)
		{
			distanceLabel.text = GameData.travelledDistance.ToString("F0");
		}

		if (feedbackText.gameObject.activeSelf && Time.unscaledTime >= feedbackHideTime)
		{
			feedbackText.gameObject.SetActive(false);
		}

		if (crashEffectTiming)
		{
			float remaining = crashEffectEndTime - Time.time;
			crashEffectTimer.fillAmount = Mathf.Clamp01(remaining / crashEffectDuration);
			if (remaining <= 0f)
			{
				CloseEffectUI();
			}
		}
	}

	public void IncrementCoins(int count)
	{
		displayedCoins += count;
		coinsLabel.text = displayedCoins.ToString();
	}

	/// <summary>
	/// Shows GameData's coin total at once.
	/// </summary>
	public void UpdateCoinDisplay()
	{
		displayedCoins = GameData.GetTotalCoinCount();
		coinsLabel.text = displayedCoins.ToString();
	}

	/// <summary>
	/// Used while a replay plays: the coin counter and distance are hidden, the feedback text
	/// still shows.
	/// </summary>
	public void HideUI()
	{
		coinsObject.SetActive(false);
		ToggleDistances(false);
	}

	public void DisplayFeedbackText(string text)
	{
		feedbackText.text = text;
		feedbackText.gameObject.SetActive(true);
		feedbackHideTime = Time.unscaledTime + feedbackTime;
	}

	public void ToggleDistances(bool show)
	{
		distanceLabel.gameObject.SetActive(show);
	}

	/// <summary>
	/// Shows the icon of the crash effect the driver now carries; Effect.None hides it.
	/// </summary>
	public void EnableCrashEffectIcon(CrashEffect.Effect effect)
	{
		crashEffectTiming = false;
		crashEffectTimer.gameObject.SetActive(false);
		if (effect == CrashEffect.Effect.None)
		{
			crashEffectIcon.gameObject.SetActive(false);
			return;
		}
		crashEffectIcon.sprite = CrashEffect.GetEffectData(effect).icon;
		crashEffectIcon.gameObject.SetActive(true);
	}

	/// <summary>
	/// The effect has started: its timer shows full until ActivateCrashEffectTimer starts it.
	/// </summary>
	public void ShowCrashEffectTimer()
	{
		crashEffectTimer.fillAmount = 1f;
		crashEffectTimer.gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs the timer down over the effect's duration in game time, then closes the effect UI.
	/// </summary>
	public void ActivateCrashEffectTimer(float duration)
	{
		crashEffectDuration = duration;
		crashEffectEndTime = Time.time + duration;
		crashEffectTiming = true;
		ShowCrashEffectTimer();
	}

	public void CloseEffectUI()
	{
		crashEffectTiming = false;
		crashEffectIcon.gameObject.SetActive(false);
		crashEffectTimer.gameObject.SetActive(false);
	}
}
