/*
 * Exposes remote-configured values. Each instance subscribes to RemoteSettings.Updated once, and
 * reads the keys in Start and again on every update, with defaults used when a key is absent.
 */
using UnityEngine;

public class RemoteSettingManager : MonoBehaviour
{
    private bool isInited = false;
    private static RemoteSettingManager instance;
    public static RemoteSettingManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Static, so it is shared across instances; it holds the FINISH_CHAPTER_REWARD value,
    /// defaulting to 0.
    /// </summary>
    public static int testValue = 0;
    public bool isShowGhostAd = false;
    public int reviveStart;
    public int adsFromStart;
    public int adsInterval;
    public int testRS;
    void Awake()
    {
        // The last instance to run Awake becomes the one returned by Instance.
        instance = this;
        if (!isInited)
        {
            RemoteSettings.Updated += HandleRemoteSettings;
            isInited = true;
        }
    }
    void Start()
    {
        this.HandleRemoteSettings();
    }
#pragma warning restore 0618
    void HandleRemoteSettings()
    {
        isShowGhostAd = RemoteSettings.GetBool("IS_SHOW_GHOST_RUN_VIDEO", false);

        // Defaults when the keys are missing: reviveStart 3, adsFromStart 2, adsInterval 0.
        reviveStart = RemoteSettings.GetInt("reviveStart", 3);
        adsFromStart = RemoteSettings.GetInt("adsFromStart", 2);
        adsInterval = RemoteSettings.GetInt("adsInterval", 0);
        
        testRS = RemoteSettings.GetInt("TestRS", 0);
        testValue = RemoteSettings.GetInt("FINISH_CHAPTER_REWARD", 0);
    }
}
