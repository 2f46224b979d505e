// Stand-in for the Unity engine: Application (data folders under a settable data root, platform facts, quit, log event) and its enums.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

	public static class Application
	{
		static string s_DataRoot;
		static string s_ProductName;
		static string s_Version;
		static string s_Identifier;
		internal static bool quitRequested;
		internal static bool quitDelivered;

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;

		/// <summary>
		/// Stand-in setting: the folder that holds persistentDataPath, temporaryCachePath and the PlayerPrefs file.
		/// Default: a folder ".data" beside the program.
		/// </summary>
		public static string dataRoot
		{
			get
			{
				if (s_DataRoot == null)
					s_DataRoot = Path.Combine(AppContext.BaseDirectory, ".data");
				return s_DataRoot;
			}
			set { s_DataRoot = value; }
		}

		public static string persistentDataPath
		{
			// Unity gives a folder chosen per platform; in this stub it is a subfolder of
			// dataRoot, created on each read if it is missing.
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		static string Folder(string name)
		{
			string path = Path.Combine(dataRoot, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static RuntimePlatform platform
		{
			// Fixed at Android in this stub, whatever machine runs the code; Unity reports the
			// platform the player is actually running on.
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return LanguageOf(CultureInfo.CurrentUICulture); }
		}

		internal static SystemLanguage LanguageOf(CultureInfo culture)
		{
			if (culture == null || culture.Equals(CultureInfo.InvariantCulture))
				return SystemLanguage.English;
			string two = culture.TwoLetterISOLanguageName;
			switch (two)
			{
				case "af": return SystemLanguage.Afrikaans;
				case "ar": return SystemLanguage.Arabic;
				case "eu": return SystemLanguage.Basque;
				case "be": return SystemLanguage.Belarusian;
				case "bg": return SystemLanguage.Bulgarian;
				case "ca": return SystemLanguage.Catalan;
				case "cs": return SystemLanguage.Czech;
				case "da": return SystemLanguage.Danish;
				case "nl": return SystemLanguage.Dutch;
				case "en": return SystemLanguage.English;
				case "et": return SystemLanguage.Estonian;
				case "fo": return SystemLanguage.Faroese;
				case "fi": return SystemLanguage.Finnish;
				case "fr": return SystemLanguage.French;
				case "de": return SystemLanguage.German;
				case "el": return SystemLanguage.Greek;
				case "he": return SystemLanguage.Hebrew;
				case "hu": return SystemLanguage.Hungarian;
				case "is": return SystemLanguage.Icelandic;
				case "id": return SystemLanguage.Indonesian;
				case "it": return SystemLanguage.Italian;
				case "ja": return SystemLanguage.Japanese;
				case "ko": return SystemLanguage.Korean;
				case "lv": return SystemLanguage.Latvian;
				case "lt": return SystemLanguage.Lithuanian;
				case "nb":
				case "nn":
				case "no": return SystemLanguage.Norwegian;
				case "pl": return SystemLanguage.Polish;
				case "pt": return SystemLanguage.Portuguese;
				case "ro": return SystemLanguage.Romanian;
				case "ru": return SystemLanguage.Russian;
				case "sr":
				case "hr":
				case "bs": return SystemLanguage.SerboCroatian;
				case "sk": return SystemLanguage.Slovak;
				case "sl": return SystemLanguage.Slovenian;
				case "es": return SystemLanguage.Spanish;
				case "sv": return SystemLanguage.Swedish;
				case "th": return SystemLanguage.Thai;
				case "tr": return SystemLanguage.Turkish;
				case "uk": return SystemLanguage.Ukrainian;
				case "vi": return SystemLanguage.Vietnamese;
				case "zh":
					string n = culture.Name;
					if (n.Contains("Hant") || n.EndsWith("-TW") || n.EndsWith("-HK") || n.EndsWith("-MO"))
						return SystemLanguage.ChineseTraditional;
					return SystemLanguage.ChineseSimplified;
			}
			return SystemLanguage.Unknown;
		}

		static Assembly EntryAssembly
		{
			get { return Assembly.GetEntryAssembly() ?? typeof(Application).Assembly; }
		}

		/// <summary>
		/// The product name (settable by the host; default: the program's product attribute or assembly name).
		/// </summary>
		public static string productName
		{
			get
			{
				if (s_ProductName == null)
				{
					AssemblyProductAttribute attr = EntryAssembly.GetCustomAttribute<AssemblyProductAttribute>();
					s_ProductName = attr != null && !string.IsNullOrEmpty(attr.Product) ? attr.Product : EntryAssembly.GetName().Name;
				}
				return s_ProductName;
			}
			set { s_ProductName = value; }
		}

		public static string companyName
		{
			// A fixed value in this stub; Unity returns the company name set in the player
			// settings, whose default is this same text.
			get { return "DefaultCompany"; }
		}

		/// <summary>
		/// The bundle version (settable by the host; default: the program's assembly version, major.minor.build).
		/// </summary>
		public static string version
		{
			get
			{
				if (s_Version == null)
				{
					Version v = EntryAssembly.GetName().Version ?? new Version(1, 0, 0);
					s_Version = v.Major + "." + v.Minor + "." + Math.Max(v.Build, 0);
				}
				return s_Version;
			}
			set { s_Version = value; }
		}

		/// <summary>
		/// The bundle identifier (settable by the host; default: Unity's default "com.DefaultCompany." + product name).
		/// </summary>
		public static string identifier
		{
			get
			{
				if (s_Identifier == null)
					s_Identifier = "com." + companyName + "." + productName.Replace(" ", "");
				return s_Identifier;
			}
			set { s_Identifier = value; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool genuineCheckAvailable
		{
			get { return false; }
		}

		public static bool genuine
		{
			// Always false in this stub; in Unity it tells whether the build is unchanged since it
			// was made.
			get { return false; }
		}

		public static void OpenURL(string url)
		{
			// Only logs the address in this stub; Unity hands it to the system to open, such as in
			// a browser.
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Quit(0);
		}

		public static void Quit(int exitCode)
		{
			Debug.Log("Application.Quit(" + exitCode + ")");
			// In this stub Quit only logs and raises a flag, and the process keeps running;
			// EngineLoop.Run sees the flag before its next frame, sends OnApplicationQuit and
			// unloads the objects. Unity ends the player, while here the exit code is only logged.
			quitRequested = true;
		}

		// No advertising identifier service is available: answers false and never calls back.
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			return false;
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback threaded = logMessageReceivedThreaded;
			if (threaded != null)
				threaded(condition, stackTrace, type);
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}

		internal static void RaiseQuitting()
		{
			Action handler = quitting;
			if (handler != null)
				handler();
		}
	}
}
