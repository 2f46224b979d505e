/*
 * Static wrapper for an Android payment plugin class. Init first makes sure a persistent
 * PAYMENT_UNDESTROY_GAMEOBJECT with a Payment component exists, then loads the
 * MediationConfiguration asset and, on Android, initializes the plugin with the current activity
 * and the Pay IDs. Each lifecycle call is forwarded to the plugin only on Android and does nothing
 * elsewhere.
 */
using UnityEngine;

public class Payment : MonoBehaviour
{
    /// <summary>
    /// This field is kept apart from Mediation.config and is replaced when GetProjectConfig loads
    /// the asset.
    /// </summary>
    private static MediationConfiguration config = new MediationConfiguration();
    private const string ObJ_NAME = "PAYMENT_UNDESTROY_GAMEOBJECT";
    private static AndroidJavaClass payUnityWrapper;
    private static AndroidJavaClass unityPlayer;
    private static AndroidJavaClass getPayUnityWrapper() {
        if (payUnityWrapper == null) {
            payUnityWrapper = new AndroidJavaClass("com.easy.pay.PayUnityWrapper");
        }
        return payUnityWrapper;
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

    //创建委托对象
    private static void CreateDelegateObj() {
        // Unlike Mediation, an existing object is reused without error, so calling Init more than
        // once is allowed.
        if (GameObject.Find(ObJ_NAME) == null) {
            GameObject go = new GameObject(ObJ_NAME);
            go.AddComponent<Payment>();
            UnityEngine.Object.DontDestroyOnLoad(go);

        }
    }

    private static void GetProjectConfig(string assetpath)
    {
        config = Resources.Load<MediationConfiguration>(assetpath);
        if (config == null)
        {
            throw new System.SystemException("Failed to load project config file:" + assetpath);
        }
    }

    /*
    *初始化
    *assetpath 资源文件路径
     */
    public static void Init(string assetpath)
    {
        // The object is created before the config loads, so it stays even when the load throws.
        CreateDelegateObj();
        //获取配置资源
        GetProjectConfig(assetpath);

        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject currentActivity = getUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
            getPayUnityWrapper().CallStatic("init", currentActivity, config.Pay_App_Id, config.Pay_Session_Id);
        }
    }

    public static void DoPause()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            getPayUnityWrapper().CallStatic("doPause");
        }
    }

    public static void Pause()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            getPayUnityWrapper().CallStatic("pause");
        }
    }

    public static void Resume()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            getPayUnityWrapper().CallStatic("resume");
        }
    }

    public static bool NeedExit()
    {
        bool needExit = false;
        if (Application.platform == RuntimePlatform.Android)
        {
            // Outside Android, the default false is returned without using the plugin.
            needExit = getPayUnityWrapper().CallStatic<bool>("needExit");
        }
        return needExit;
    }

    public static void Exit()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            getPayUnityWrapper().CallStatic("exit");
        }
    }
}
