/*
 * Drives the game's ads through the static APSDK API and starts Adjust tracking, living as a
 * persistent singleton reached through Instance. Awake initialises both SDKs; Start subscribes the
 * SDK callbacks, shows a splash and, two seconds later, preloads an interstitial and a native ad.
 * Show calls set isPauseByAds and hand over optional Action callbacks, which the SDK handlers
 * invoke and mostly clear after one use. Update runs an idle timer that shows an interstitial
 * after 60 seconds without input. Any purchase recorded in GameData suppresses the splash and
 * interstitials.
 */
using UnityEngine;
using System.Collections;
using System;
using com.adjust.sdk;
using AppicPlay;
using System.Collections.Generic;

using com.adjust.sdk.imei;

public class EvreToManager : MonoBehaviour {

	private string appId = "YOUR_APP_ID";
	private string channelId = "YOUR_CHANNEL_ID";
	private string bannerId = "YOUR_BANNER_SLOT_ID";
	private string splashId = "YOUR_SPLASH_SLOT_ID";
	private string interstitialId = "YOUR_INTERSTITIAL_SLOT_ID";
	private string nativeId = "YOUR_NATIVE_SLOT_ID";

	private const string APP_ID = "YOUR_TRACKING_APP_ID";
	private const string BAIDU = "YOUR_BAIDU_CHANNEL_ID";
	private const string XIAOMI = "YOUR_XIAOMI_CHANNEL_ID";
	private const string VIVO = "YOUR_VIVO_CHANNEL_ID";
	public string androidChannelId;
	private string iosAppId;
	private string packageName;


	private int TOTAL_INTERSTITIAL_INTERVAL = 120;
	private const int TOTAL_INTERSTITIAL_TURN = 2;

	private int _interstitialTurn;
	private int _interstitialInterval;

	/// <summary>
	/// Set true whenever an interstitial or reward video is asked to show; this class only ever
	/// sets it.
	/// </summary>
	public static bool isPauseByAds;

	/// <summary>
	/// One-shot callbacks: the matching SDK handler invokes and then nulls each, except the click
	/// callback, which the dismiss handler invokes without clearing.
	/// </summary>
	public Action rewardVideoCallBack;
	public Action rewardVideoShowCallback;
	public Action rewardVideoCancelCallBack;
	public Action interstitialClickCallBack;
	public Action interstitialShowCallback;

	private string rewardVideoId;

	private Vector2 _bannerPosition;

	private static EvreToManager _instance;

	public void InitAndroid()
	{
	}

	public void OnRedeemFailed()
	{
	}

	void Awake()
	{
		// Singleton: the latest Awake wins, and DontDestroyOnLoad keeps the object across scene
		// loads.
		_instance = this;
		DontDestroyOnLoad(gameObject);

		// The ad SDK is initialised with the app id and channel id joined by a hyphen.
		APSDK.init(appId + "-" + channelId);

		string yourAppToken = "YOUR_ADJUST_APP_TOKEN";
		AdjustImei.ReadImei();
		// Adjust starts in the production environment with verbose logging, after the IMEI read.
		AdjustEnvironment environment = AdjustEnvironment.Production;
		AdjustConfig adjustConfig = new AdjustConfig(yourAppToken, environment, true);
		adjustConfig.setLogLevel(AdjustLogLevel.Verbose);

		Adjust.start(adjustConfig);
	}

	// Use this for initialization
	void Start()
	{
		Init();
	}

	private void Init()
	{
		AddListeners();
		ShowSplash();

		// Invoke resolves the method by name, so renaming LoadAds silently stops this delayed
		// preload of the interstitial and an 800 x 400 native ad.
		Invoke("LoadAds", 2f);
	}

	private void LoadAds()
	{
		LoadInterstitial(interstitialId);
		APSDK.loadNativeAD(nativeId, 800, 400);
	}

	private void AddListeners()
	{
		APSDK.interstitialADPresent += OnInterstitialPresented;
		APSDK.interstitialADClick += OnInterstitialClicked;
		APSDK.interstitialADDismiss += OnInterstitialDismissed;

		APSDK.interstitialADLoadFail += OnInterstitialLoadFailed;
		APSDK.interstitialADLoadSuccess += OnInterstitialLoadSucceeded;


		APSDK.splashPresentFail += OnSplashPresentFailed;
		APSDK.splashPresentSuccess += OnSplashPresentSucceeded;
		APSDK.splashADClick += OnSplashAdClicked;
		APSDK.splashADDismiss += OnSplashDismissed;

		APSDK.rewardVideoADPresentSuccess += OnRewardVideoPresentSucceeded;
		APSDK.rewardVideoADPresentFail += OnRewardVideoPresentFailed;
		APSDK.rewardVideoADPresentSkip += OnRewardVideoSkipped;
		APSDK.rewardVideoADPresentComplete += OnRewardVideoRewarded;


		APSDK.bannerLoadComplete += OnBannerLoaded;
		APSDK.bannerLoadFailed += OnBannerLoadFailed;
		APSDK.bannerPresentScreenDismissed += OnBannerPresentScreenDismissed;
		APSDK.bannerPresentScreen += OnBannerPresented;
	}

	private void RemoveListeners()
	{
		APSDK.interstitialADPresent -= OnInterstitialPresented;
		APSDK.interstitialADClick -= OnInterstitialClicked;
		APSDK.interstitialADDismiss -= OnInterstitialDismissed;

		APSDK.interstitialADLoadFail -= OnInterstitialLoadFailed;
		APSDK.interstitialADLoadSuccess -= OnInterstitialLoadSucceeded;

		APSDK.splashPresentFail -= OnSplashPresentFailed;
		APSDK.splashPresentSuccess -= OnSplashPresentSucceeded;
		APSDK.splashADClick -= OnSplashAdClicked;
		APSDK.splashADDismiss -= OnSplashDismissed;

		APSDK.rewardVideoADPresentSuccess -= OnRewardVideoPresentSucceeded;
		APSDK.rewardVideoADPresentFail -= OnRewardVideoPresentFailed;
		APSDK.rewardVideoADPresentSkip -= OnRewardVideoSkipped;
		APSDK.rewardVideoADPresentComplete -= OnRewardVideoRewarded;

		APSDK.bannerLoadComplete -= OnBannerLoaded;
		APSDK.bannerLoadFailed -= OnBannerLoadFailed;
		APSDK.bannerPresentScreenDismissed -= OnBannerPresentScreenDismissed;
		APSDK.bannerPresentScreen -= OnBannerPresented;
	}


	private void OnDestroy()
	{
		_instance = null;
		interstitialClickCallBack = null;
		rewardVideoCallBack = null;
	}

	public static EvreToManager Instance
	{
		get
		{
			return _instance;
		}
	}


	public int InterstitialInterval
	{
		get
		{
			return _interstitialInterval;
		}
	}

	/// <summary>
	/// Cycles the turn counter through 0, 1, 2: from 2 it becomes 3, exceeds
	/// TOTAL_INTERSTITIAL_TURN and wraps to 0.
	/// </summary>
	public void UpdateInterstitialTurn()
	{
		_interstitialTurn++;


		if (_interstitialTurn > TOTAL_INTERSTITIAL_TURN)
		{
			_interstitialTurn = 0;
		}
	}

	/// <summary>
	/// Counts the remote adsInterval down by one per second. It is started only from
	/// OnInterstitialPresented while the interval is 0, so at most one countdown runs at a time,
	/// and the final assignment turns a negative start value into 0.
	/// </summary>
	private IEnumerator _InterstitialCountDown()
	{
		_interstitialInterval = RemoteSettingManager.Instance.adsInterval; ;
		while (_interstitialInterval > 0)
		{
			yield return new WaitForSeconds(1f);
			_interstitialInterval--;
		}
		_interstitialInterval = 0;
	}

	/// <summary>
	/// Returns false once any in-app purchase exists, whatever the SDK reports; an empty id is
	/// replaced by the configured slot.
	/// </summary>
	public bool IsInterstitialAvailable(string interstitialId = "")
	{
		if (interstitialId == "")
			interstitialId = this.interstitialId;
		return APSDK.isInterstitialAvaliable(this.interstitialId) && !GameData.HasInAppPurchasedAnything();
	}

	public bool IsRewardVideoAvailable
	{
		get
		{
			return APSDK.isRewardVideoADAvaliable();
		}
	}

	public void ShowSplash()
	{
		if (!GameData.HasInAppPurchasedAnything())
		{
			APSDK.showSplash(splashId);
		}
	}

	public void LoadInterstitial(string interstitialId)
	{
		// Only null falls back to the configured slot; an empty string is passed through
		// unchanged.
		if (interstitialId == null)
			interstitialId = this.interstitialId;
		APSDK.loadInterstitial(interstitialId);
	}

	public void ShowInterstitial(string interstitialId = "")
	{
		if (interstitialId == "")
			interstitialId = this.interstitialId;
		if (IsInterstitialAvailable(interstitialId))
		{
			if (GameData.HasInAppPurchasedAnything())
				return;
			APSDK.showInterstitial(this.interstitialId);

			isPauseByAds = true;


			// Flags the first interstitial for AppsflyerManager while the PlayerPrefs key is
			// absent; this class never writes that key.
			if (!PlayerPrefs.HasKey("IsFirstInterstitialPlaying"))
			{
				AppsflyerManager.IsPlayingFirstInterstitial = true;
			}
		}
		else
		{
			// With nothing ready, it requests a load instead, so a later call can succeed.
			LoadInterstitial(interstitialId);
		}
	}

	// Banner

	private bool m_isBannerLoaded;
	public bool IsBannerLoaded()
	{
		return m_isBannerLoaded;
	}

	public bool IsBannerShown
	{
		get;
		set;
	}


	public void LoadAndPresentBanner()
	{
		// A negative gamePlayed count suppresses banners in both loading and showing.
		if (TimeManager.gamePlayed < 0)
			return;
		APSDK.BANNER_SIZE bannerSize = default(APSDK.BANNER_SIZE);

		int[] s = APSDK.getDeviceScreenSize();
		// Centres the banner at half the reported screen width and 25 below the reported height;
		// on 1080 x 1920 that is (540, 1895).
		APSDK.loadAndPresentBanner(bannerId, bannerSize, s[0] / 2, s[1] - 25);
	}

	public void ShowBanner()
	{
		if (TimeManager.gamePlayed < 0)
			return;
		// m_isBannerLoaded is set by OnBannerLoaded and cleared by a load failure or a screen
		// dismissal.
		if (m_isBannerLoaded)
		{
			APSDK.showBanner(bannerId);
		}
		else
		{
			LoadAndPresentBanner();
		}
	}

	public void HideBanner()
	{
		APSDK.hideBanner(bannerId);
	}

	public void DestroyBanner()
	{
		APSDK.removeAndDestroyBanner(bannerId);
	}


	public void ShowRewardVideo(Action callBack = null)
	{
		if (callBack != null)
		{
			// A null argument keeps any earlier pending reward callback rather than clearing it.
			rewardVideoCallBack = callBack;
		}
		APSDK.showRewardVideoAD();
		isPauseByAds = true;
	}

	#region ENV_CALLBACK

	public void OnSplashAdClicked(string message)
	{
	}

	public void OnSplashDismissed(string message)
	{
	}
	/// <summary>
	/// 开屏广告加载失败回调
	/// </summary>
	/// <param name="message"></param>
	public void OnSplashPresentFailed(string message, string description)
	{
	}

	public void OnSplashPresentSucceeded(string message)
	{
	}

	public void OnInterstitialLoadSucceeded(string message)
	{
	}

	public void OnInterstitialClicked(string message)
	{
		if (interstitialClickCallBack != null)
		{
			interstitialClickCallBack();
			//POP CALLBACK ONLY ONCE
			interstitialClickCallBack = null;
		}
	}

	public void OnInterstitialLoadFailed(string message, string description)
	{
		// Retries at once, passing the callback's message back as the slot id; the dismiss handler
		// does the same.
		APSDK.loadInterstitial(message);
	}

	public void OnInterstitialPresented(string message)
	{
		if (interstitialShowCallback != null)
		{
			interstitialShowCallback();
			interstitialShowCallback = null;
		}
		// The game stays muted until OnInterstitialDismissed unmutes it.
		GameManager.MuteGame();
		EventPush.PushEventAdjust("do98fq");

		// Starts the countdown only when none is running; InterstitialInterval then reports the
		// seconds left.
		if (_interstitialInterval == 0)
		{
			StartCoroutine("_InterstitialCountDown");
		}
	}

	public void OnInterstitialDismissed(string message)
	{
		APSDK.loadInterstitial(message);
		GameManager.UnmuteGame();
		AppsflyerManager.IsPlayingFirstInterstitial = false;
		// Resets the idle timer so Update waits a full minute before the next automatic
		// interstitial.
		m_A_MinuteTime = 0;
		//插屏展示关闭的回调 观看后 回调
		if (interstitialClickCallBack != null)
		{
			interstitialClickCallBack();
		}
	}

	/// <summary>
	/// 激励视频领取奖励回调
	/// </summary>
	public void OnRewardVideoRewarded()
	{
		if (rewardVideoCallBack != null)
		{
			rewardVideoCallBack();
			rewardVideoCallBack = null;
		}
	}

	public void OnRewardVideoSkipped()
	{
		if (rewardVideoCancelCallBack != null)
		{
			rewardVideoCancelCallBack();
			rewardVideoCancelCallBack = null;
		}
	}

	public void OnRewardVideoPresentFailed(string message)
	{
	}

	public void OnRewardVideoPresentSucceeded()
	{
		if (rewardVideoShowCallback != null)
		{
			rewardVideoShowCallback();
			rewardVideoShowCallback = null;
		}

		EventPush.PushEventAdjust("4tec1f");
	}

	public void OnBannerClicked(string message)
	{
	}

	public void OnBannerPresented(string message)
	{
		IsBannerShown = true;
	}

	public void OnBannerLoadFailed(string message, string description)
	{
		m_isBannerLoaded = false;
	}

	public void OnBannerLoaded(string message)
	{
		m_isBannerLoaded = true;
	}

	public void OnBannerPresentScreenDismissed(string message)
	{
		IsBannerShown = false;
		m_isBannerLoaded = false;

	}

	public static event Action bannerShownCb;
	public static event Action bannerHideCb;
	private void OnApplicationPause(bool pauseStatus)
	{


	}

	public float m_A_MinuteTime = 0;
	void Update()
	{
		// Example: after 60 s idle with no ad ready the timer drops to 55, so availability is
		// rechecked about every 5 s until an ad shows.
		m_A_MinuteTime += Time.deltaTime;
		if (m_A_MinuteTime >= 60)
		{
			if (IsInterstitialAvailable())
			{
				m_A_MinuteTime = 0;
				ShowInterstitial();
			}
			else
			{
				m_A_MinuteTime -= 5;
			}
		}
		// Any press, hold or pointer over UI resets the timer, so only 60 s without input triggers
		// an ad; this needs an EventSystem in the scene.
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(0))
		{
			m_A_MinuteTime = 0;
		}
	}
	#endregion
}
