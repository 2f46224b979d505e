// Translate the game: Translation builds the table of the device language from the Common and Game resource tables and a newer downloaded table; TranslationText and WelraRia.TranslationText show it; other languages fall back to English.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test gets a new Global. The fields capture the culture and app version before the test,
	/// and Dispose restores them.
	/// </summary>
	public class TranslationTests : EngineTest
	{
		readonly CultureInfo culture = CultureInfo.CurrentUICulture;
		readonly string version = Application.version;

		public TranslationTests()
		{
			new GameObject("Global").AddComponent<Global>();
		}

		public override void Dispose()
		{
			CultureInfo.CurrentUICulture = culture;
			Application.version = version;
			// Passing null keeps the restored culture and only clears the cached table.
			Device(null);
			base.Dispose();
		}

		// The device language; the table is built anew on the next use.
		static void Device(string language)
		{
			if (language != null)
				CultureInfo.CurrentUICulture = new CultureInfo(language);
			// Clearing the cached instance makes the next Translation call build a table for the
			// current culture. bEnglish goes back to false as well.
			typeof(Translation).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Translation.bEnglish = false;
		}

		[Fact]
		public void AGermanDeviceGetsGermanTextAndOtherLanguagesFallBackToEnglish()
		{
			Device("de-DE");
			Text label = new GameObject("Label").AddComponent<Text>();
			label.gameObject.AddComponent<TranslationText>().key = "prizescreen.pickacar";
			// One frame runs so TranslationText can fill in the label.
			EngineLoop.Step();
			Assert.Equal("Wähle ein Auto", label.text);
			Assert.Equal("Musik", Translation.Get("settings.music"));
			// The "t9n:" prefix resolves the key after it, the same as Get does.
			Assert.Equal("Musik", Translation.Str("t9n:settings.music"));
			// A key missing from the German table gives an empty string, not the English text.
			Assert.Equal("", Translation.Get("onlinereplays.verifying"));
			Assert.False(Translation.bEnglish);

			Device("pl-PL");
			// There is no Polish table, so the language reports as "en" and English text is used.
			Assert.Equal("en", Translation.Language);
			Assert.Equal("Pick a car", Translation.Get("prizescreen.pickacar"));
			Assert.Equal("Music", Translation.Get("settings.music"));
		}

		[Fact]
		public void ADownloadedTableNewerThanTheAppWinsAndAnOlderOneIsDeleted()
		{
			// The app at 1.2.0 is older than the 1.3.0 downloaded file. The download wins for its
			// own keys, and other keys such as popup.cancel still come from the resource tables.
			Application.version = "1.2.0";
			// Downloaded tables live under dataRoot/files/translations/<language>/<version>.json.
			string folder = Path.Combine(dataRoot, "files", "translations", "de");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "1.3.0.json"), "{\"settings.music\": \"Musikstücke\"}");
			Device("de-DE");
			Assert.Equal("Musikstücke", Translation.Get("settings.music"));
			Assert.Equal("Abbrechen", Translation.Get("popup.cancel"));

			// Once the app reaches 1.3.0 the download is no longer newer, so the resource text
			// returns and the file is deleted.
			Application.version = "1.3.0";
			Device("de-DE");
			Assert.Equal("Musik", Translation.Get("settings.music"));
			Assert.Empty(Directory.GetFiles(folder));
		}

		[Fact]
		public void ASimplifiedChineseDeviceGetsTheChineseTable()
		{
			Device("zh-CN");
			// The code keeps the region in the language name here, as "zh-CN".
			Assert.Equal("zh-CN", Translation.Language);
			Assert.Equal("音乐", Translation.Get("settings.music"));
		}

		[Fact]
		public void TheWelraRiaTableShowsTheDeviceLanguageOrEnglish()
		{
			GameObject holder = new GameObject("Translation");
			// The holder stays inactive until languages and tables are set. Each languages entry
			// pairs with the rawLanguageTable entry at the same index.
			holder.SetActive(false);
			WelraRia.Translation table = holder.AddComponent<WelraRia.Translation>();
			table.languages = new[] { SystemLanguage.English, SystemLanguage.German };
			table.rawLanguageTable = new[]
			{
				new WelraRia.LanguageInfo { dic = new Dictionary<string, string> { { "play", "Play" } } },
				new WelraRia.LanguageInfo { dic = new Dictionary<string, string> { { "play", "Spielen" } } }
			};
			holder.SetActive(true);

			Device("de-DE");
			Text label = new GameObject("Label").AddComponent<Text>();
			// The label gets its text when it activates with translationId already set.
			label.gameObject.SetActive(false);
			label.gameObject.AddComponent<WelraRia.TranslationText>().translationId = "play";
			label.gameObject.SetActive(true);
			Assert.Equal("Spielen", label.text);

			Device("pl-PL");
			// Changing the culture does not update the label. UpdateText reads it again, and
			// Polish, which is not listed, shows English.
			label.GetComponent<WelraRia.TranslationText>().UpdateText();
			Assert.Equal("Play", label.text);
		}
	}
}
