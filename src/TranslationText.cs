/*
 * Maps keys to localized strings for the system language and shows them in UI Text. The
 * Translation singleton is built on first access. Its constructor picks a language code and
 * culture, and BuildTranslationTable then clears the table and merges JSON resources in layers,
 * where each later layer overwrites earlier keys. Last, it merges a cached file from the app's
 * files directory if that file's version is newer than the app's. Get, Str and Format read the
 * table and return an empty string for unknown keys, and TranslationText fills its sibling Text
 * from one key at Start.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Translation
{
    Dictionary<string, string> lookupTable = null;

    static Translation _instance = null;

    public static Translation instance
    {
        get
        {
            // _instance is assigned before BuildTranslationTable because that method reads
            // Language through this getter; otherwise the getter would construct another instance
            // recursively.
            if (_instance == null) {
                _instance = new Translation();
                _instance.BuildTranslationTable();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Set true only when GetLanguage matches English; a language that falls back to "en" leaves it
    /// false.
    /// </summary>
    public static bool bEnglish = false;

    public static string Get(string key)
    {
        if (instance == null) {
            return "";
        }
        if (instance.lookupTable == null) {
            return "";
        }

        string result = "";
        if (instance.lookupTable.TryGetValue(key, out result)) {
            return result;
        }

        return "";
    }

    public static string Str(string input)
    {
        if (input == null) {
            return string.Empty;
        }
        // Strings without the prefix pass through unchanged, so one field can hold either plain
        // text or a key: "t9n:title" looks up "title", while "Title" returns "Title".
        if (!input.StartsWith("t9n:")) {
            return input;
        }

        string key = input.Substring("t9n:".Length);
        return Get(key);
    }

    Dictionary<string, string> TextAssetToTable(string filepath)
    {
        TextAsset tmpAsset = Resources.Load<TextAsset>(filepath);
        if (tmpAsset != null) {
            return JsonToTable(tmpAsset.ToString());
        }

        return null;
    }

    Dictionary<string, string> JsonToTable(string js)
    {
        var dict = MiniJSON.Json.Deserialize(js) as Dictionary<string, object>;
        var newDict = new Dictionary<string, string>(dict.Count);
        foreach (var current in dict) {
            // Values that are not strings are stored as null entries through the as-cast.
            var currentValue = current.Value as string;
            var key = current.Key;
            newDict.Add(key, currentValue);
        }
        return newDict;
    }

    void LoadTranslationTable(string language)
    {
        // Layer order sets precedence: the common base, then the game table, then additional
        // common files, then additional game files, and later layers win on duplicate keys.
        lookupTable = TextAssetToTable("Common/Translation/" + language);

        // With no common table the game table becomes the base; if that is also missing,
        // lookupTable stays null until a merge below creates it.
        if (lookupTable == null) {
            lookupTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + language);
        } else {
            //If there is a game-specific translation
            var tmpTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + language);
            if (tmpTable != null) {
                UpdateTranslationTable(tmpTable);
            }
        }

        //Update with additional translations
        var commonTranslations = Global.instance.GetAdditionalCommonTranslationFiles();
        if (commonTranslations != null) {
            for (int i = 0; i < commonTranslations.Length; ++i) {
                var tmpTable = TextAssetToTable("Common/Translation/" + commonTranslations[i] + "/" + language);
                if (tmpTable != null) {
                    UpdateTranslationTable(tmpTable);
                }
            }
        }

        //Update with game specific translations
        var gameTranslations = Global.instance.GetAdditionalTranslationFiles();
        if (gameTranslations != null) {
            for (int i = 0; i < gameTranslations.Length; ++i) {
                var tmpTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + gameTranslations[i] + "/" + language);
                if (tmpTable != null) {
                    UpdateTranslationTable(tmpTable);
                }
            }
        }
    }

    void ClearTranslationTable()
    {
        if (lookupTable != null) {
            lookupTable.Clear();
        }
    }

    //This replaces existing pairs
    void UpdateTranslationTable(Dictionary<string, string> newValues)
    {
        if (lookupTable == null) {
            lookupTable = new Dictionary<string, string>();
        }
        foreach (var current in newValues) {
            var newValue = current.Value;
            var key = current.Key;
            lookupTable[key] = newValue;
        }
    }

    internal static string androidSavePath = null;
    static string GetParentCacheDir()
    {
        if (androidSavePath == null) {
            // The files directory is read from the current activity through JNI only once, then
            // reused from androidSavePath.
            using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using (AndroidJavaObject aja = ajc.GetStatic<AndroidJavaObject>("currentActivity")) {
                    using (AndroidJavaObject getFilesDir = aja.Call<AndroidJavaObject>("getFilesDir")) {
                        androidSavePath = getFilesDir.Call<string>("getAbsolutePath");
                    }
                }
            }
        }

        return Translation.androidSavePath;
    }

    public void BuildTranslationTable()
    {
        ClearTranslationTable();
        LoadTranslationTable(Language);
        //Load a cached version

        var version = new System.Version(Application.version);
        // Any exception in this block, including a cached file name that does not parse as a
        // version, is ignored and leaves the loaded table as it is.
        try {
            string path = GetParentCacheDir() + "/translations/" + Language + "/";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            string[] files = Directory.GetFiles(path);
            if(files.Length > 0) {
                // Only the first file in the folder is examined, and its name is parsed as a
                // version: with app version 1.2, a file named 1.3.json is merged over the table
                // and one named 1.2.json is deleted.
                if (new System.Version(Path.GetFileNameWithoutExtension(files[0])).CompareTo(version) > 0) {
                    UpdateTranslationTable(JsonToTable(File.ReadAllText(files[0])));
                } else {
                    File.Delete(files[0]);
                }
            }
        } catch {
        }
    }
    //Current System langauge mapped to a string
    readonly string _Language;
    public static string Language
    {
        get { return instance._Language; }
    }

    string GetLanguage()
    {
        // These codes match ValidLanguages and the resource paths; Chinese and ChineseSimplified
        // both map to zh-CN, and any unlisted language falls back to "en".
        switch (Application.systemLanguage) {
            case SystemLanguage.English: {
                    bEnglish = true;
                    return "en";
                }
            case SystemLanguage.Czech: { return "cs"; }
            case SystemLanguage.Chinese: { return "zh-CN"; }
            case SystemLanguage.ChineseSimplified: { return "zh-CN"; }
            case SystemLanguage.Japanese: { return "ja"; }
            case SystemLanguage.French: { return "fr"; }
            case SystemLanguage.German: { return "de"; }
            case SystemLanguage.Korean: { return "ko"; }
            case SystemLanguage.Italian: { return "it"; }
            case SystemLanguage.Russian: { return "ru"; }
            case SystemLanguage.ChineseTraditional: { return "zh-TW"; }
            case SystemLanguage.Swedish: { return "sv"; }
            case SystemLanguage.Danish: { return "da"; }
            case SystemLanguage.Vietnamese: { return "vi"; }
            case SystemLanguage.Indonesian: { return "id"; }
            case SystemLanguage.Thai: { return "th"; }
            case SystemLanguage.Spanish: { return "es"; }
            case SystemLanguage.Norwegian: { return "no"; }
            case SystemLanguage.Portuguese: { return "pt-PT"; }
        }

        return "en";    //Default to english
    }

    //List of possible supported languages
    public static string[] ValidLanguages = 
    {
        "en",
        "cs",
        "zh-CN",
        "ja",
        "fr",
        "de",
        "ko",
        "it",
        "ru",
        "zh-TW",
        "sv",
        "da",
        "vi",
        "id",
        "th",
        "es",
        "no",
        "pt-PT",
    };

    readonly System.Globalization.CultureInfo _CultureInfo;

    public static System.Globalization.CultureInfo CultureInfo
    {
        get { return instance._CultureInfo; }
    }

    public static string Format(string key, params object[] args)
    {
        // Formats the looked-up pattern with the language's culture, so numbers and dates follow
        // it; a missing key formats an empty string.
        return string.Format(instance._CultureInfo, Get(key), args);
    }

    /// <summary>
    /// Private, so the only instance comes from the instance getter; the culture is created from
    /// the same code, such as "pt-PT".
    /// </summary>
    Translation()
    {
        _Language = GetLanguage();
        _CultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture(_Language);
    }
}

public class TranslationText : MonoBehaviour
{
    Text targetText;
    public string key;

    void Awake()
    {
        // Requires a Text on the same object; the text is set once at Start and does not follow
        // later rebuilds of the table.
        targetText = gameObject.GetComponent<Text>();
    }

    void Start()
    {
        UpdateText();
    }

    void UpdateText()
    {
        if (key == null) {
            return;
        }

        // Uses Get, not Str, so key must be the bare key without the t9n: prefix.
        targetText.text = Translation.Get(key);
    }
}
