/*
 * Runs the coin-present reward screen, from opening a present through to collecting its coins. A
 * full-screen button first triggers the present's Open animation, and OpenPresent then rolls the
 * coin amount and shows it along with the collect and watch-video buttons. Collecting spawns
 * flying coins, saves the coins, and doubles the amount if a reward video finished. When
 * CoinBlinger reports that the coins have landed, the same full-screen button leads on to the
 * GameOver screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class CoinPresentScreen : MonoBehaviour {
	public GameObject coinPresentObj;
	bool collecting = false;
	bool collected = false;
	GameObject present;
	Transform blingPoint;
	Transform coinIcon;
	OscillatingMover coinScaler;
	public GameObject coinInfo;
	public Button backButton;
	public Button btnWatchVideo;

	Transform rewardBanner;
	Transform prizeBanner;
	private Animator presentAnim;
	public Button fullScreenSizeButton;

	int presentNum;
	/// <summary>
	/// Reward multiplier: 1 normally and set to 2 by OnAdFinished, so a 25-coin present pays 50.
	/// </summary>
	int offset = 1;

	void Awake () {
		rewardBanner = transform.Find ("RewardBanner");
		backButton.onClick.AddListener (CollectPresent);
		prizeBanner = transform.Find ("PrizeBanner");
		prizeBanner.Find ("Root/Button").GetComponent<Button> ().onClick.AddListener (() => {
			CommonScreen.instance.ToggleDistances(true);
			PrizeScreen.OnlyGetReward = false;
			HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
			Destroy(present);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		});
		CommonScreen.instance.endScreenfade.SetActive (false);
		present = Instantiate (coinPresentObj);
		// The present's AE_SendMessage sends to this object, so its messages reach this screen's
		// methods.
		present.GetComponentInChildren<AE_SendMessage> ().reciever = gameObject;
		presentAnim = present.GetComponentInChildren<Animator> ();
		blingPoint = transform.Find("BlingPoint");
		coinIcon = transform.Find("Coin");
		coinScaler = coinIcon.GetComponent<OscillatingMover>(); 
		fullScreenSizeButton.gameObject.SetActive (true);
		backButton.gameObject.SetActive (false);
		btnWatchVideo.gameObject.SetActive (false);
		// Static event; the handler removes itself in OnCoinFlyFinished.
		CoinBlinger.onFinishedBling += OnCoinFlyFinished;
	}

	void OnEnable() {
		if (GameManager.instance.playerVehicle.gameObject != null) {
			GameManager.instance.playerVehicle.gameObject.SetActive(false);
		}
		CommonScreen.instance.ToggleDistances(false);
		Gamepad.SetFirstButtonForNavigation(backButton);
		Fader.instance.FadeIn(0.2f, false, null);
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Two-stage button: before collection it starts the present's Open animation and hides itself,
	/// and after the coin flight finishes it leaves for the GameOver screen.
	/// </summary>
	public void OnButtonFullScreenClicked() {


		if (!collected) {
			presentAnim.SetTrigger ("Open");
			fullScreenSizeButton.gameObject.SetActive (false);
		} else {
			CommonScreen.instance.ToggleDistances(true);//is false, set true
			HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
			Destroy(present);
		}
	}

	public void ShowRewardVideo() {
		if(EvreToManager.Instance.IsRewardVideoAvailable) {
			EventPush.PushEvent ("video_chestDouble_click");
		}
		GameManager.MuteGame();
		EvreToManager.Instance.rewardVideoCallBack = OnAdFinished;
		EvreToManager.Instance.rewardVideoCancelCallBack = OnAdClosed;
		EvreToManager.Instance.rewardVideoShowCallback = () =>{
			EventPush.PushEvent("video_chestDouble_show");
		};
		EvreToManager.Instance.ShowRewardVideo (null);
	}

	void OpenPresent(){

		collecting = false;
		// A player with no presents counted yet always gets 100. Later presents roll 25 at 60%, 50
		// at 30% and 100 at 10%, so r = 0.75 gives 50.
		if (GameData.GetPresentsCollected () <= 0) {
			presentNum = 100;
			AudioManager.instance.PlaySoundEffect (AudioManager.SoundType.PresentAwardLarge);
		} else {
			//randomNum sound

			float r = UnityEngine.Random.value;
			if (r < 0.6f) {
				presentNum = 25;
				AudioManager.instance.PlaySoundEffect (AudioManager.SoundType.PresentAwardMedium);
			} else if (r < 0.9f) {
				presentNum = 50;
				AudioManager.instance.PlaySoundEffect (AudioManager.SoundType.PresentAwardMedium);
			} else {
				presentNum = 100;
				AudioManager.instance.PlaySoundEffect (AudioManager.SoundType.PresentAwardLarge);
			}
		}


		coinIcon.gameObject.SetActive(true);
		coinIcon.GetComponentInChildren<Text>().text = presentNum.ToString();
		StartCoroutine(AnimateCoinIn());


		// When a reward video is available, the back button appears only 1.5 s after the watch
		// button, through Invoke of ShowBtnOpen.
		if(EvreToManager.Instance.IsRewardVideoAvailable) {
			btnWatchVideo.gameObject.SetActive (true);
			EventPush.PushEvent ("chestDouble_show");
			Invoke ("ShowBtnOpen", 1.5f);
		} else {
			btnWatchVideo.gameObject.SetActive (false);
			backButton.gameObject.SetActive (true);
		}
		coinIcon.gameObject.SetActive(true);
	}
	void ShowBtnOpen() {
		backButton.gameObject.SetActive (true);
	}
	void CollectPresent() {
		if (AppsflyerManager.FirstDailyCollected && AppsflyerManager.FirstNonQuitGame) {
			AppsflyerManager.FirstDailyCollected = true;
			EventPush.PushEventAdjust ("YOUR_ADJUST_EVENT_TOKEN");
			EventPush.PushEvent ("frist_login_get_reward");
		}
		backButton.gameObject.SetActive (false);
		btnWatchVideo.gameObject.SetActive (false);
		// The amount is presentNum times offset in the bling, the saved coins and the label set by
		// OnAdFinished. The data is saved right after the present is marked collected.
		CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(blingPoint.position), presentNum*offset, false);
		GameData.AddPresentCoins(presentNum*offset);
		GameData.SetPresentCollected();
		GameData.Save();

	}

	IEnumerator AnimateCoinIn() {
		// Grows the coin from zero to its original scale over 0.25 s. Progress can pass 1 on the
		// last frame, so the scale is set exactly afterwards, before the OscillatingMover takes
		// over.
		float duration = 0.25f;
		float lerp = 0.0f;
		float progress = 0.0f;
		Vector3 startScale = coinIcon.localScale;
		coinIcon.localScale = Vector3.zero;
		
		while(progress<1.0f) {
			lerp += Time.deltaTime;
			progress = lerp/duration;
			coinIcon.localScale = Vector3.Slerp(Vector3.zero, startScale, progress);
			yield return 0;
		}
		coinIcon.localScale = startScale;
		coinScaler.enabled = true;


	}

	/// <summary>
	/// A cancelled video still collects, at the unmultiplied amount.
	/// </summary>
	void OnAdClosed () {
		GameManager.UnmuteGame();
		CollectPresent();
	}
	void OnAdFinished() {
		offset = 2;
		GameManager.UnmuteGame();
		coinIcon.GetComponentInChildren<Text>().text = (presentNum*offset).ToString();
		CollectPresent();
	}
	/// <summary>
	/// Runs when CoinBlinger reports that the flying coins have finished. It re-shows the
	/// full-screen button and switches it to its leaving behaviour.
	/// </summary>
	void OnCoinFlyFinished()
	{
		fullScreenSizeButton.gameObject.SetActive (true);
		collected = true;
		CoinBlinger.onFinishedBling -= OnCoinFlyFinished;

	}

}
