/*
 * Static bridge from Unity to an Android ad plugin class. Init loads a MediationConfiguration from
 * Resources, calls the plugin's init on Android, and then creates a persistent object named
 * MEDIATION_UNDESTROY_GAMEOBJECT that carries a Mediation component. The private callback methods
 * on that component raise the static Action fields and the two RewardVideoComplete events, and
 * many of them clear their subscribers after firing, so callers pass one-shot callbacks to
 * ShowRewardVideo or ShowInterstitial. The load, show and readiness calls forward to the plugin
 * with position IDs from config; only Init checks for Android.
 */
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Mediation : MonoBehaviour
{
    /// <summary>
    /// Replaced by the asset GetProjectConfig loads; every plugin call reads its IDs from this.
    /// </summary>
    public static MediationConfiguration config = new MediationConfiguration();
    /// <summary>
    /// Both handles are created on first use and then reused.
    /// </summary>
    private static AndroidJavaClass unityPlayer = null;
    private static AndroidJavaClass adUnityWrapper = null;
    //插屏广告事件
    public static System.Action<bool> onSdkInit;
    public static System.Action onInterstitialLoaded;
    public static System.Action onInterstitialLoadFailed;
    public static System.Action onInterstitialPresented;
    public static System.Action onInterstitialClosed;
    public static System.Action onInterstitialClicked;
    public static System.Action onInterstitialClickClosed;
    //视频广告事件
    public static System.Action onRewardVideoLoaded;
    public static System.Action onRewardVideoLoadFailed;
    public static System.Action onRewardVideoPresented;
    public static System.Action onRewardVideoSkipped;
    public static System.Action onRewardVideoFinished;
    //开屏事件
    public static System.Action onSplashAdClicked;
    public static System.Action onSplashAdClosed;
    public static System.Action onSplashPresented;
    public static System.Action onSplashPresentFailed;
    //Banner事件
    public static System.Action onBannerLoaded;
    public static System.Action onBannerPresented;
    //NativeAd事件
    public static System.Action onNativeAdLoaded;
    public static System.Action onNativeAdClicked;

    /// <summary>
    /// The same name is used to create the persistent callback object and to detect one that
    /// already exists.
    /// </summary>
    private const string ObJ_NAME = "MEDIATION_UNDESTROY_GAMEOBJECT";

    //获取安卓插件实体
    private static AndroidJavaClass getADUnityWrapper() {
        if (adUnityWrapper == null) {
            adUnityWrapper = new AndroidJavaClass("com.easy.ad.AdUnityWrapper");
        }
        return adUnityWrapper;
    }

    //Unity播放器类
    private static AndroidJavaClass getUnityPlayer() {
        if (unityPlayer == null) {
            unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        }
        return unityPlayer;
    }

    //获取Activity
    private static AndroidJavaObject getCurrentActivity() {
        return getUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
    }

/****************广告基本方法 开始***********/
    private void Awake() {

    }

    private void Start() {
    }

    private void OnEnable() {
        //委托初始化
        SetupDelegates();
    }

    private void Update() {

    }

    private void OnDisable() {
        //移除委托
        RemoveDelegates();
    }

    /*
    *初始化广告
    *assetpath  配置资源文件路径
    *callback   回调
     */
    public static void Init(string assetpath,System.Action<bool> callback) {
        // A null callback is skipped.
        if(callback != null) {
            onSdkInit += callback;
        }
        //获取配置资源
        GetProjectConfig(assetpath);
        //初始化
        if (Application.platform == RuntimePlatform.Android)
        {
            // The config has loaded by this point, because GetProjectConfig throws otherwise; the
            // plugin receives the activity and the Mediation app and session IDs.
            AndroidJavaObject currentActivity = getUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
            getADUnityWrapper().CallStatic("init", currentActivity, config.Mediation_App_Id, config.Mediation_Session_Id);
        }

        //创建委托对象
        CreateDelegateObj();
    }

    /// <summary>
    /// Reports true to every collected init callback; OnSdkInitFailed reports false.
    /// </summary>
    public void OnSdkInitSucceed() {
        if(onSdkInit != null) {
            onSdkInit(true);
        }
    }

    public void OnSdkInitFailed() {
        if (onSdkInit != null) {
            onSdkInit(false);
        }
    }
/****************广告基本方法 结束***********/

/****************插屏广告 开始***********/
    //初始化插页广告
    public static void InitInterstitial() {
        // The interstitial and reward-video inits pass their position IDs; the native-ad init
        // passes none.
        getADUnityWrapper().CallStatic("initInterstitial", config.Position_ID_Interstitial);
    }

    //初始化视频广告
    public static void InitRewardVideo() {
        getADUnityWrapper().CallStatic("initRewardVideo", config.Position_ID_RewardVideo);
    }

    //初始化原生广告
    public static void InitNativeAd() {
        getADUnityWrapper().CallStatic("initNativeAd");
    }

    //初始化Banner广告
    public void InitBanner() {

    }
    /*
    *加载插屏广告
    *slotID 广告位ID
     */
    public static void LoadInterstitial(string slotID) {
        GetMethodInfo();
        getADUnityWrapper().CallStatic("loadInterstitial", config.Position_ID_Interstitial);
    }
    /*
    *判断插屏广告是否可见
    *slotID 广告位ID
     */
    public static bool IsInterstitialVisible(string slotID) {
        GetMethodInfo();
        return getADUnityWrapper().CallStatic<bool>("isInterstitialReady");
    }
    /*
    *显示开屏广告
     */
    public static void ShowSplash() {
        GetMethodInfo();
        getADUnityWrapper().CallStatic("showSplash", config.Position_ID_Splash);
    }   
    /*
    *展示插屏广告
    *slotID 广告位ID
     */
    public static void ShowInterstitial(string slotID,RewardVideoComplete onInterstitialCompleted = null,System.Action showCallback = null) {
        // The completion callback joins onInterstitialCompleteEvent, which reports true on dismiss
        // and false on the non-rewarded result, then is cleared; showCallback replaces
        // onInterstitialPresented rather than adding to it.
        GetMethodInfo();
        if (onInterstitialCompleted != null) {
            onInterstitialCompleteEvent += onInterstitialCompleted;
        }
        if (showCallback != null) {
            onInterstitialPresented = showCallback;
        }
        getADUnityWrapper().CallStatic("showInterstitial");
    }
/****************插屏广告 结束***********/

/****************Banner广告 开始***********/
    /*
    *展示Banner
     */
    public static void ShowBanner() {
        GetMethodInfo();
        
    }
    /*
    *隐藏Banner
     */
    public static void HideBanner() {
        GetMethodInfo();
    }
/****************Banner广告 结束***********/

/****************RewardVideo广告 开始***********/
    /*
    *加载视频广告
     */
    public static void LoadRewardVideo() {
        GetMethodInfo();
        getADUnityWrapper().CallStatic("loadRewardVideo", config.Position_ID_RewardVideo);
    }
    /*
    *视频广告是否可见
     */
    public static bool IsRewardVideoVisible() {
        GetMethodInfo();
        return getADUnityWrapper().CallStatic<bool>("isRewardVideoReady");
    }
    /*
    *显示视频广告
     */
    public static void ShowRewardVideo(RewardVideoComplete videoCompleted,System.Action videoShown = null) {
        // videoCompleted joins onCompleteEvent, which reports true on completion and false on
        // failure or skip, then is cleared; videoShown replaces onRewardVideoPresented.
        GetMethodInfo();
        if (videoCompleted != null) {
            onCompleteEvent += videoCompleted;
        }
        if (videoShown != null) {
            onRewardVideoPresented = videoShown;
        }
        getADUnityWrapper().CallStatic("showRewardVideo");

    }
/****************RewardVideo 结束***********/

    //创建委托对象
    private static void CreateDelegateObj() {
        // Only one callback object may exist; a second Init throws here, after the plugin init has
        // already been called again.
        if (GameObject.Find(ObJ_NAME) == null) {
            GameObject go = new GameObject(ObJ_NAME);
            go.AddComponent<Mediation>();
            // Keeps the callback object alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(go);

        }else {
            throw new System.Exception("Already have Mediation Gameobject");
        }
    }

    private void SetupDelegates() {
    }

    private void RemoveDelegates() {
    }

/*****************Delegate Methods****************/

    private void interstitialLoadSuccess(string slotID) {
        GetMethodInfo();
        // Unlike the handlers below, this keeps onInterstitialLoaded subscribed, so it fires on
        // every load.
        if (onInterstitialLoaded != null) {
            onInterstitialLoaded();
        }
    }

    private void interstitialADClick(string slotID) {
        GetMethodInfo();
        // InvokeDelegate removes handlers only from its own parameter copy, so the field is set to
        // null here to make the callback one-shot.
        InvokeDelegate(onInterstitialClicked);
        onInterstitialClicked = null;
    }
    private void interstitialLoadFailed(string slotID, string reason) {
        GetMethodInfo();
        InvokeDelegate(onInterstitialLoadFailed);
        onInterstitialLoadFailed = null;
    }
    private void interstitialADPresent(string slotID) {
        GetMethodInfo();
        InvokeDelegate(onInterstitialPresented);
        onInterstitialPresented = null;
    }
    //广告任免播放回调
    private void interstitialADNonRewarded(string slotID) {
        GetMethodInfo();
        if (onInterstitialCompleteEvent != null) {
            onInterstitialCompleteEvent(false);
        }
        // Reports false, meaning the ad gave no reward, and then removes every subscriber.
        clear_event(ref onInterstitialCompleteEvent);
    }
    //广告播放完成回调
    private void interstitialADDismiss(string slotID) {
        GetMethodInfo();
        if (onInterstitialCompleteEvent != null) {
            onInterstitialCompleteEvent(true);
        }
        clear_event(ref onInterstitialCompleteEvent);
    }

    private void splashADClick(string slotID) {
        GetMethodInfo();
        if (onSplashAdClicked != null) {
            onSplashAdClicked();
            System.Delegate.RemoveAll(onSplashAdClicked,onSplashAdClicked);
        }
    }
    //开屏广告关闭
    private void splashDismiss(string slotID) {
        GetMethodInfo();
        // The splash close and failure callbacks stay subscribed after they fire.
        if (onSplashAdClosed != null) {
            onSplashAdClosed();
        }
    }
    //开屏加载失败
    private void splashPresentFail(string slotID, string reason) {
        GetMethodInfo();
        if (onSplashPresentFailed != null) {
            onSplashPresentFailed();
        }
    }
    //开屏展示成功
    private void splashPresentSuccess(string slotID) {
        GetMethodInfo();
    }

    //视频播放完成回调
    private void rewardVideoPresentComplete() {
        GetMethodInfo();
        if (onCompleteEvent != null) {
            onCompleteEvent(true);
        }
        clear_event(ref onCompleteEvent);
        
    }
    //视频播放失败回调
    private void rewardVideoADPresentFail(string reason) {
        // Failure and skip both report false, so the result alone does not tell them apart.
        GetMethodInfo();
        if (onCompleteEvent != null) {
            onCompleteEvent(false);
        }
        clear_event(ref onCompleteEvent);
    }
    //视频播放跳过回调
    private void rewardVideoADPresentSkip() {
        GetMethodInfo();
        if (onCompleteEvent != null) {
            onCompleteEvent(false);
        }
        clear_event(ref onCompleteEvent);
    }
    //视频开始播放回调
    private void rewardVideoADPresentSuccess() {
        GetMethodInfo();
        // Not cleared after firing, but ShowRewardVideo replaces it whenever videoShown is given.
        if (onRewardVideoPresented != null) {
            onRewardVideoPresented();
        }
    }

    //banner
    private void bannerBeClicked(string slotID) {
        GetMethodInfo();
    }

    private void bannerLoadFailed(string slotID, string reason) {
        GetMethodInfo();
    }

    private void bannerLoadComplete(string slotID) {
        GetMethodInfo();
    }

    private void bannerPresentScreenDismissed(string slotID) {
        GetMethodInfo();
    }

    /*
    *方法作用：根据设置的配置文件路径，读取配置资源数据
    *assetPath 资源文件路径
     */
    public static void GetProjectConfig(string assetPath) {
        // Resources.Load returns null for a missing asset or one of another type; that becomes an
        // exception, which stops Init before the plugin call.
        config = Resources.Load<MediationConfiguration>(assetPath);
        if (config == null) {
            throw new System.SystemException("Failed to load project config file:" + assetPath);
        }
    }
    /*
    *获取委托时间
     */
    public static event RewardVideoComplete onCompleteEvent;
    public static event RewardVideoComplete onInterstitialCompleteEvent;
    private static void InvokeDelegate(System.Action action) {
        if (action != null) {
            action();
            //移除事件方法
            foreach (var singleEvent in action.GetInvocationList()) {
                action -= singleEvent as System.Action;
            }
        }
    }

    /// <summary>
    /// Takes the event by ref, so the removals empty the real field; with two subscribers, the
    /// field is null after two removals.
    /// </summary>
    private static void clear_event(ref RewardVideoComplete clearEvent) {
        if (clearEvent != null) {
            foreach (var singleEvent in clearEvent.GetInvocationList()) {
                var method = singleEvent.GetType().GetProperty("Method").GetValue(singleEvent, null);
                var methodName = method.GetType().GetProperty("Name").GetValue(method, null);

                clearEvent -= singleEvent as RewardVideoComplete;
            }
        }
    }

    /**
    *获取当前调用方法信息
     */
    public static string GetMethodInfo() {
        // Frame 1 of the stack trace is the caller, giving results such as "Method
        // Called:Mediation->LoadInterstitial".
        string methodInfo = "Method Called:";
        MethodBase method = new StackTrace(true).GetFrame(1).GetMethod();
        return methodInfo + method.DeclaringType.FullName + "->" + method.Name;
    }
}

/// <summary>
/// A Resources asset read by both Mediation and Payment: Mediation uses the Mediation and Position
/// IDs, and Payment uses the Pay IDs.
/// </summary>
[CreateAssetMenu(menuName = "Create Config/MediationConfig")]
public class MediationConfiguration : ScriptableObject
{
    public string KA_ID = "";
    public string KA_CHANNEL = "";
    public string Slot_ID_Interstitial_1 = "";
    public string Slot_ID_Interstitial_2 = "";
    public string Slot_ID_Interstitial_3 = "";
    public string Slot_ID_Splash = "";
    public string Slot_ID_RewardVideo = "";
    public string Slot_ID_Banner = "";
    //Mediation
    public string Mediation_App_Id = "";
    public string Mediation_Session_Id = "";
    //Payment
    public string Pay_App_Id = "";
    public string Pay_Session_Id = "";

    /// <summary>
    /// These position IDs are the values sent with the ad plugin's init, load and show calls.
    /// </summary>
    public string Position_ID_Interstitial = "";
    public string Position_ID_Splash = "";
    public string Position_ID_RewardVideo = "";
    public string Position_ID_Banner = "";

    public string TD_AppID = "";
    public string TD_Channel = "";
}
