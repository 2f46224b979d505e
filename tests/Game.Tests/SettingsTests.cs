// Settings and pause: the settings screen switches sound, music and the cockpit view through AudioManager and PlayerPrefs, and the next start (settings and pause screens) shows them as kept.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test builds its own scene with MakeScene, so no state is shared between tests. Every
	/// test ends by checking that the exception log stayed empty.
	/// </summary>
	public class SettingsTests : EngineTest
	{
		/// <summary>
		/// These are four separate one-pixel sprites, so Assert.Same can tell which icon a screen
		/// picked. Both screens get the cockpit and chase pair in that order.
		/// </summary>
		readonly Sprite cockpitIcon = Icon(), chaseIcon = Icon(), soundOnIcon = Icon(), soundOffIcon = Icon();

		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Each call makes a new texture and sprite, so each field holds its own object for
		/// reference checks.
		/// </summary>
		static Sprite Icon()
		{
			return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		}

		// The Global object Splash makes, and the Main scene's audio manager and HUD with its start, settings and pause screens.
		void MakeScene()
		{
			new GameObject("Global").AddComponent<Global>();
			GameObject audio = new GameObject("AudioManager");
			// In Unity, components added to an inactive object wait until it is activated before
			// they wake. Keeping the object inactive lets AudioManager wake with its children and
			// fields already set.
			audio.SetActive(false);
			Parts.Add<AudioSource>(audio.transform, "Music");
			Parts.Add<AudioSource>(audio.transform, "Ambience");
			AudioManager manager = audio.AddComponent<AudioManager>();
			manager.mainScene = false;
			manager.loadAmbient = false;
			// There is one Crash effect with no clips. The second test plays Crash.
			manager.soundEffects = new SoundEffect[] { new SoundEffect { type = AudioManager.SoundType.Crash, clips = new AudioClip[0] } };
			audio.SetActive(true);

			GameObject hud = new GameObject("HUD");
			// The HUD stays inactive until the whole tree is built, so HUDManager and the screens
			// wake together when it is switched on.
			hud.SetActive(false);
			Parts.Node(hud.transform, "StartScreen").SetActive(false);
			Transform settings = Parts.Node(hud.transform, "SettingsScreen").transform;
			// The test reads these child paths with Find: Camera/Image for the perspective icon,
			// and On and Off under Sound and Music.
			settings.gameObject.SetActive(false);
			Parts.Add<Image>(settings, "Camera/Image");
			foreach (string button in new[] { "Camera", "Sound", "Music", "RestorePurchases", "Credits", "Back", "DraranorButton" })
				Parts.Add<Button>(settings, button);
			foreach (string button in new[] { "Sound", "Music" })
			{
				Parts.Node(settings, button + "/Off");
				Parts.Node(settings, button + "/On");
			}
			Parts.Node(settings, "PurchasesRestoredNote");
			Parts.Add<Text>(settings, "Version/Text");
			// The first sprite is the cockpit icon and the second is the chase icon. A fresh start
			// shows chase, and one Camera click shows cockpit.
			settings.gameObject.AddComponent<SettingsScreen>().cameraPerspectiveBrakes = new[] { cockpitIcon, chaseIcon };

			Transform pause = Parts.Node(hud.transform, "PauseScreen").transform;
			pause.gameObject.SetActive(false);
			// Sound/Image starts with the on icon. After sound is switched off, showing the pause
			// screen must swap it to the off icon.
			Parts.Add<Image>(pause, "Sound/Image").sprite = soundOnIcon;
			Parts.Add<Image>(pause, "Camera/Image");
			foreach (string button in new[] { "Resume", "Restart", "Camera", "Sound", "Button_Coin", "Button_Debug", "Button_God" })
				Parts.Add<Button>(pause, button);
			PauseScreen pauseScreen = pause.gameObject.AddComponent<PauseScreen>();
			pauseScreen.soundOn = soundOnIcon;
			pauseScreen.soundOff = soundOffIcon;
			pauseScreen.cameraPerspectiveBrakes = new[] { cockpitIcon, chaseIcon };

			hud.AddComponent<HUDManager>();
			hud.SetActive(true);
			// One frame runs so the scene's start-up is done before the test reads it.
			EngineLoop.Step();
		}

		/// <summary>
		/// This looks under HUDManager.instance, so MakeScene must run first.
		/// </summary>
		static Transform Screen(string name)
		{
			return HUDManager.instance.transform.Find(name);
		}

		/// <summary>
		/// It reads the object's own active flag, which does not depend on whether its screen is
		/// shown.
		/// </summary>
		static bool Active(string screen, string path)
		{
			return Screen(screen).Find(path).gameObject.activeSelf;
		}

		static void Click(string screen, string button)
		{
			// It calls the button's listeners directly, with no input events.
			Screen(screen).Find(button).GetComponent<Button>().onClick.Invoke();
		}

		[Fact]
		public void SoundMusicAndCockpitSettingsAreKeptForTheNextStart()
		{
			MakeScene();
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
			Assert.True(Active("SettingsScreen", "Sound/On") && !Active("SettingsScreen", "Sound/Off"));
			Assert.Same(chaseIcon, Screen("SettingsScreen").Find("Camera/Image").GetComponent<Image>().sprite);

			// Each click flips its setting once: sound goes off, music goes off, and the view goes
			// from chase to cockpit.
			Click("SettingsScreen", "Sound");
			Click("SettingsScreen", "Music");
			Click("SettingsScreen", "Camera");
			Assert.False(AudioManager.instance.IsSoundEnabled());
			// With sound off, the listener volume is exactly 0.
			Assert.Equal(0f, AudioListener.volume);
			Assert.True(Active("SettingsScreen", "Sound/Off") && !Active("SettingsScreen", "Sound/On"));
			Assert.True(Active("SettingsScreen", "Music/Off"));
			Assert.Same(cockpitIcon, Screen("SettingsScreen").Find("Camera/Image").GetComponent<Image>().sprite);

			// The next start reads the settings back.
			EngineLoop.Reset();
			// After EngineLoop.Reset the scene is rebuilt from nothing. Any setting still off here
			// must have been read back from PlayerPrefs.
			MakeScene();
			Assert.False(AudioManager.instance.IsSoundEnabled());
			Assert.False(AudioManager.instance.IsMusicEnabled());
			// With music off, the music object starts inactive.
			Assert.False(AudioManager.instance.music.activeSelf);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
			Assert.True(Active("SettingsScreen", "Sound/Off") && Active("SettingsScreen", "Music/Off"));
			Assert.Same(cockpitIcon, Screen("SettingsScreen").Find("Camera/Image").GetComponent<Image>().sprite);

			// The pause screen shows the kept sound setting, and its button switches it back on.
			HUDManager.instance.GoToScreen(HUDManager.Screen.Pause);
			// One frame runs after showing the pause screen, before its icons are read.
			EngineLoop.Step();
			Assert.Same(soundOffIcon, Screen("PauseScreen").Find("Sound/Image").GetComponent<Image>().sprite);
			Assert.Same(cockpitIcon, Screen("PauseScreen").Find("Camera/Image").GetComponent<Image>().sprite);
			Click("PauseScreen", "Sound");
			Assert.True(AudioManager.instance.IsSoundEnabled());
			Assert.Same(soundOnIcon, Screen("PauseScreen").Find("Sound/Image").GetComponent<Image>().sprite);
			// Switching sound back on removes the sound_off key rather than storing a new value.
			Assert.False(PlayerPrefs.HasKey("sound_off"));
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ASoundAttachedToADestroyedObjectGetsANewPooledSource()
		{
			MakeScene();
			// A pool of one source, so every sound takes the same slot.
			AudioSourcePool pool = Parts.Inactive("AudioSourcePool").AddComponent<AudioSourcePool>();
			// With a single source, the second sound has to reuse the slot the destroyed head
			// held.
			pool.numSources = 1;
			pool.gameObject.SetActive(true);
			// A 3D sound attached to the driver's head, as the driver's screams are; then the head is
			// destroyed, and the pooled source under it.
			GameObject head = new GameObject("Head");
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash, true, true, head.transform);
			// Unity's Object.Destroy takes effect at the end of the frame, so the Step below
			// applies it.
			Object.Destroy(head);
			EngineLoop.Step();
			Assert.True(pool.sources[0].source != null);
			// The source survived the head and is back under the pool.
			Assert.Same(pool.transform, pool.sources[0].source.transform.parent);

			// The second play reuses that slot. The test only checks that nothing throws.
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash);
			EngineLoop.Step();
			Assert.Empty(log.exceptions);
		}
	}
}
