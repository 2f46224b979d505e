/*
 * A persistent relay for Unity Remote Settings: after Start it listens to RemoteSettings.Updated
 * and raises its own static OnRemoteSettingsUpdated one frame later from a coroutine. The static
 * getters read typed values and return the given default when a key is absent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoteSettingHandler : MonoBehaviour
{
    public delegate void OnUpdated();
    public static event OnUpdated OnRemoteSettingsUpdated;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // The handler is added in Start, so updates that arrive before Start are not relayed.
        RemoteSettings.Updated += new RemoteSettings.UpdatedEventHandler(HandleRemoteSettings);
    }

    void HandleRemoteSettings()
    {
        StartCoroutine(ExcuteUpdate());
    }

    IEnumerator ExcuteUpdate()
    {
        // Listeners are notified one frame after the update; if there are none, nothing happens.
        yield return null;
        if (OnRemoteSettingsUpdated != null)
        {
            OnRemoteSettingsUpdated();
        }
    }

    public static int GetRemoteSettingINT(string key, int defult)
    {
        return RemoteSettings.GetInt(key, defult);
    }

    public static float GetRemoteSettingFLOAT(string key, float defult)
    {
        return RemoteSettings.GetFloat(key, defult);
    }

    public static string GetRemoteSettingSTRING(string key, string defult)
    {
        return RemoteSettings.GetString(key, defult);
    }

    public static bool GetRemoteSettingBOOL(string key, bool defult)
    {
        return RemoteSettings.GetBool(key, defult);
    }
}
