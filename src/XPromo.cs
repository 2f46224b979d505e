/*
 * Holds the cross-promotion text, link and image, starting from built-in defaults that saved
 * settings in the temporary cache directory override. The singleton's constructor creates that
 * directory, sets the defaults and replays any saved settings through Set. Set applies a settings
 * dictionary and gets the image either from the cache or through a download coroutine.
 * onUpdatedInfo fires after the text changes and again once a sprite loads. SaveToCache writes the
 * dictionary so that a later construction restores it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class XPromo
{
	static XPromo _instance = null;

    public static XPromo instance
    {
        get
        {
            if(_instance == null) {
                _instance = new XPromo();
            }

            return _instance;
        }
    }

    public string xPromotionURL;
    public static string xPromotionURLDefault = "https://play.google.com/store/apps/details?id=com.spungegames.failybikes";

    public string xPromoGame;
    public static string xPromoGameDefault = "FAILY RIDER";

    public string xPromoStudio;
    public static string xPromoStudioDefault = "Draranor Games";

    public string xPromoButtonName;
    public static string xPromoButtonNameDefault = "XPromotionButtonBrakes";

    public string xPromoAnalyticsStr;
    public static string xPromoAnalyticsStrDefault = "FailyBikes";

    public string xPromoCustomMessage;
    public static string xPromoCustomMessageDefault = "Check out our other game\nFAILY RIDER!";

    public Sprite xPromoSprite;

    public System.Action onUpdatedInfo;

    XPromo()
    {
        if (!Directory.Exists(GetPath()))
            Directory.CreateDirectory(GetPath());

        xPromotionURL = xPromotionURLDefault;
        xPromoGame = xPromoGameDefault;
        xPromoStudio = xPromoStudioDefault;
        xPromoButtonName = xPromoButtonNameDefault;
        xPromoAnalyticsStr = xPromoAnalyticsStrDefault;
        xPromoCustomMessage = xPromoCustomMessageDefault;

        LoadFromCache();
    }

    public void Set(Dictionary<string, object> dict)
    {
        // Missing keys clear the fields instead of keeping the defaults: the URL and message
        // become null and the others become empty; xPromoButtonName is never changed here.
        xPromotionURL = dict.ContainsKey("xPromotionURL") ? dict["xPromotionURL"] as string : null;
        xPromoGame = dict.ContainsKey("xPromoGame") ? dict["xPromoGame"] as string : "";
        xPromoStudio = dict.ContainsKey("xPromoStudio") ? dict["xPromoStudio"] as string : "";
        xPromoAnalyticsStr = dict.ContainsKey("xPromoAnalyticsStr") ? dict["xPromoAnalyticsStr"] as string : "";
        xPromoCustomMessage = dict.ContainsKey("xPromoCustomMessage") ? dict["xPromoCustomMessage"] as string : null;
        // xPromoImageURL is read with the indexer, so the dictionary must contain that key.
        DownloadImage(dict["xPromoImageURL"] as string);

        if(onUpdatedInfo != null)
            onUpdatedInfo();
    }

    public static string GetParentCacheDir()
    {
        return Application.temporaryCachePath;
    }

    public string GetPath()
    {
        return GetParentCacheDir() + "/xpromo/";
    }

    public void ClearCache()
    {
        string filePathNonImage = GetPath() + "file";
        if (File.Exists(filePathNonImage))
            File.Delete(filePathNonImage);

        string filePathImage = GetPath() + "image";
        if (File.Exists(filePathImage))
            File.Delete(filePathImage);
    }

    void LoadFromCache()
    {
        string filePathNonImage = GetPath() + "file";
        if (!File.Exists(filePathNonImage))
            return;

        // A file that does not hold a JSON object yields null, and the defaults stay.
        Dictionary<string, object> dict = MiniJSON.Json.Deserialize(File.ReadAllText(filePathNonImage)) as Dictionary<string, object>;
        if (dict == null)
            return;
        Set(dict);
    }

    public void SaveToCache(Dictionary<string, object> dict)
    {
        string filePathNonImage = GetPath() + "file";
        if (File.Exists(filePathNonImage))
            File.Delete(filePathNonImage);

        File.WriteAllText(filePathNonImage, MiniJSON.Json.Serialize(dict));
    }

    IEnumerator DownloadImageBackground(string url)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);

        yield return www.Send();

        // On a network error nothing is saved, and the sprite stays as it was.
        if (!www.isNetworkError) {
            string filePathImage = GetPath() + "image";
            if (File.Exists(filePathImage))
                File.Delete(filePathImage);
            // The bytes are written before loading, so a later DownloadImage reuses them without a
            // network request.
            File.WriteAllBytes(filePathImage, www.downloadHandler.data);

            LoadImage(www.downloadHandler.data);
        }
    }

    public void DownloadImage(string url)
    {
        string filePathImage = GetPath() + "image";
        // A cached image is reused until ClearCache removes it, as a new promotion does.
        if (File.Exists(filePathImage)) {
            LoadImage(File.ReadAllBytes(filePathImage));
        } else {
            // Started on Global.instance because this class is not a MonoBehaviour and cannot run
            // coroutines itself.
            Global.instance.StartCoroutine(DownloadImageBackground(url));
        }
    }

    public void LoadImage(byte[] bytes)
    {
        // Replaces the sprite with the one DownloadCache.LoadSprite builds from the bytes, then
        // notifies listeners again.
        xPromoSprite = DownloadCache.LoadSprite(bytes);

        if (onUpdatedInfo != null)
            onUpdatedInfo();
    }
}
