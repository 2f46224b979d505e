/*
 * Sends app-install and app-launch events to the Graph API activities endpoint and loads avatar
 * images into UI images, through one lazily created instance. OnLaunch checks the "Installed" key
 * in PlayerPrefs, waits for the advertising identifier callback, then starts a coroutine on
 * Global.instance. The coroutine posts the install event first, but only on a new install, and
 * then always posts a launch event. Both posts share the tracking fields filled by one helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Facebook
{
    static private Facebook _instance = null;
        
    private Facebook()
    {
    }

    static public Facebook instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Facebook();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The advertising id is added only when tracking is enabled, while the tracking flag itself is
    /// always sent as 1 or 0.
    /// </summary>
    void FillFacebookTrackingData(WWWForm data, string advertisingId, bool trackingEnabled) {
        if (trackingEnabled)
            data.AddField("advertiser_id", advertisingId);
        data.AddField("advertiser_tracking_enabled", trackingEnabled ? 1 : 0);
        data.AddField("application_tracking_enabled", 1);
        data.AddField("bundle_id", Application.identifier);
        data.AddField("bundle_version", Application.version);
        data.AddField("bundle_short_version", Application.version);
    }
    

    IEnumerator OnLaunchReportToFacebook(string appid, bool newInstall, string advertisingId, bool trackingEnabled)
    {
        if (newInstall)
        {
            WWWForm installForm = new WWWForm();
            
            FillFacebookTrackingData(installForm, advertisingId, trackingEnabled);
            
            installForm.AddField("event", "MOBILE_APP_INSTALL");

            // The request is built around the app id, so the same id must be passed to both posts.
            UnityWebRequest installWww = UnityWebRequest.Post(String.Format("https://graph.facebook.com/{0}/activities", appid), installForm);
            yield return installWww.Send();
            // A network error leaves the key unset, so the next launch reports the install again;
            // any completed response sets it, whatever its status.
            if (!installWww.isNetworkError)
            {
                PlayerPrefs.SetInt("Installed", 1);
            }
        }

        WWWForm launchForm = new WWWForm();
        
        FillFacebookTrackingData(launchForm, advertisingId, trackingEnabled);

        launchForm.AddField("event", "CUSTOM_APP_EVENTS");

        List<object> events = new List<object>();
        Dictionary<string, object> eventDict = new Dictionary<string, object>();
        eventDict.Add("_eventName", "fb_mobile_activate_app");
        DateTime utc1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Whole seconds since the Unix epoch in UTC, truncated by the int cast.
        int unix = (int)((DateTime.UtcNow - utc1970).TotalSeconds);
        eventDict.Add("_logTime", unix);
        events.Add(eventDict);

        launchForm.AddField("custom_events", MiniJSON.Json.Serialize(events));

        UnityWebRequest launchWww = UnityWebRequest.Post(String.Format("https://graph.facebook.com/{0}/activities", appid), launchForm);
        yield return launchWww.Send();
    }

    static public void OnLaunch(string appId)
    {
        // Read before the asynchronous callback and captured, so the value reflects the state at
        // launch.
        bool newInstall = !PlayerPrefs.HasKey("Installed");

        Application.RequestAdvertisingIdentifierAsync(
        (string advertisingId, bool trackingEnabled, string errorMsg) => {

            Global.instance.StartCoroutine(instance.OnLaunchReportToFacebook(appId, newInstall, advertisingId, trackingEnabled));
        }
        );
        
    }

    static public void RegisterDeeplinkHandlers()
    {
    }

    IEnumerator BackgroundLoadFacebookAvatar(string url, UnityEngine.UI.Image destinationImage)
    {
        var www = new WWW(url);

        yield return www;
        Texture2D tex = new Texture2D(50, 50, TextureFormat.RGB24, false);
        www.LoadImageIntoTexture(tex);

        // The sprite always uses a fixed 50 by 50 rect from the origin, and a zero pivot places it
        // at the bottom-left corner.
        Rect rect = new Rect(0.0f, 0.0f, 50, 50);
        Vector2 pivot = Vector2.zero;
        Sprite sprite = Sprite.Create(tex, rect, pivot);
        destinationImage.sprite = sprite;
        destinationImage.gameObject.SetActive(true);
    }
    public void LoadFacebookAvatar(string url, Image destinationImage)
    {
        Global.instance.StartCoroutine(BackgroundLoadFacebookAvatar(url, destinationImage));
    }
}
