// Intro and cutscene: GameManager.onStartCutScene starts the Cutscene, which shows its shots one after another, moves and launches the player's car at a shot's time, and ends (or, once seen, is skipped) with onCutSceneEnded.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class CutsceneTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();
		int ended;
		Vehicle car;
		Cutscene cutscene;

		public override void Dispose()
		{
			Cutscene.onCutSceneEnded -= OnEnded;
			log.Dispose();
			base.Dispose();
		}

		void OnEnded()
		{
			ended++;
		}

		// The Main scene as the intro needs it: the fader, the audio manager, the game manager with the
		// player's car and driver (their prefabs do not ship: they are left as their Awake leaves
		// them), and the intro's cutscene of two shots, the second of which launches the car.
		void MakeScene()
		{
			Parts.Child(null, "Fader").AddComponent<Image>().gameObject.AddComponent<Fader>();
			GameObject audio = Parts.Child(null, "AudioManager", false);
			Parts.Child(audio.transform, "Music").AddComponent<AudioSource>();
			Parts.Child(audio.transform, "Ambience").AddComponent<AudioSource>();
			AudioManager audioManager = audio.AddComponent<AudioManager>();
			audioManager.mainScene = false;
			audioManager.loadAmbient = false;
			audioManager.soundEffects = new[] { new SoundEffect { type = AudioManager.SoundType.Crash, clips = new AudioClip[0] } };
			audio.SetActive(true);

			car = Parts.Child(null, "Car", false).AddComponent<Vehicle>();
			Transform body = Parts.Child(car.transform, "Body").transform;
			Parts.Child(body, "DriverPosition");
			car.rBody = body.gameObject.AddComponent<Rigidbody>();
			car.engineSoundSource = Parts.Child(body, "EngineSoundSource").AddComponent<AudioSource>();
			Parts.Set(car, "rBodyXform", body);
			Driver driver = Parts.Child(null, "Driver", false).AddComponent<Driver>();
			driver.gameObject.AddComponent<Animator>();
			foreach (string face in new[] { "happyFace", "shockFace", "winceFace", "reliefFace" })
				Parts.Set(driver, face, Parts.Child(driver.transform, face, false));
			Parts.Set(driver, "lastFace", driver.transform.Find("happyFace").gameObject);
			car.myDriver = driver;
			GameManager.instance = Parts.Child(null, "GameManager", false).AddComponent<GameManager>();
			GameManager.instance.playerVehicle = car;

			GameObject intro = Parts.Child(null, "Intro");
			cutscene = intro.AddComponent<Cutscene>();
			cutscene.frontendCamera = Parts.Child(intro.transform, "FrontendCamera");
			cutscene.shots = new CutsceneShot[2];
			for (int i = 0; i < 2; i++)
			{
				cutscene.shots[i] = new CutsceneShot { duration = 0.5f, set = Parts.Child(intro.transform, "Set" + i, false),
					sounds = new CutsceneShotSoundFX[0], effects = new CutsceneShotParticleFX[0] };
				cutscene.shots[i].cameraXForm = Parts.Child(cutscene.shots[i].set.transform, "Camera").transform;
			}
			cutscene.shots[1].moveVehicle = true;
			cutscene.shots[1].startMoveTime = 0.2f;
			cutscene.shots[1].moveVehicleXForm = Parts.Child(intro.transform, "LaunchPoint").transform;
			cutscene.shots[1].moveVehicleXForm.position = new Vector3(0f, 5f, 40f);
			cutscene.shots[1].movedStartVelocity = 30f;
			Cutscene.onCutSceneEnded += OnEnded;
		}

		// What GameManager.StartGameIntro does when there is an intro to show.
		static void StartCutScene()
		{
			((Action)typeof(GameManager).GetField("onStartCutScene", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))();
		}

		[Fact]
		public void TheCutsceneShowsItsShotsLaunchesTheCarAndEnds()
		{
			MakeScene();
			StartCutScene();
			Assert.False(cutscene.frontendCamera.activeSelf);
			Assert.True(cutscene.shots[0].set.activeSelf);
			Assert.Same(cutscene.shots[0].cameraXForm, Cutscene.activeCameraXForm);

			EngineLoop.Run(35, null);
			Assert.False(cutscene.shots[0].set.activeSelf);
			Assert.True(cutscene.shots[1].set.activeSelf);
			Assert.Same(cutscene.shots[1].cameraXForm, Cutscene.activeCameraXForm);
			Assert.True(car.attractMode);

			EngineLoop.Run(100, () => ended > 0);
			Assert.Equal(1, ended);
			Assert.False(cutscene.shots[1].set.activeSelf);
			Assert.Equal(new Vector3(0f, 5f, 40f), car.transform.position);
			Assert.False(car.attractMode);
			Assert.Equal(new Vector3(0f, 0f, 30f), car.rBody.velocity);
			Assert.True(car.myDriver.transform.Find("shockFace").gameObject.activeSelf);
			Assert.Equal(1, PlayerPrefs.GetInt("CutsceneSkippable"));
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void OnlyACutsceneSeenBeforeCanBeSkippedAndASkipEndsItOnce()
		{
			MakeScene();
			StartCutScene();
			EngineLoop.Step();
			Input.SetMouseButton(0, true);
			EngineLoop.Step();
			Input.SetMouseButton(0, false);
			Assert.Equal(0, ended);
			Assert.True(cutscene.shots[0].set.activeSelf);

			EngineLoop.Run(100, () => ended > 0);
			StartCutScene();
			EngineLoop.Step();
			Input.SetMouseButton(0, true);
			EngineLoop.Step();
			Assert.Equal(2, ended);
			Assert.False(cutscene.shots[0].set.activeSelf);

			// The skipped sequence shows no later shot and does not end again, not even on a second tap.
			Input.SetMouseButton(0, false);
			EngineLoop.Run(35, null);
			Assert.False(cutscene.shots[1].set.activeSelf);
			EngineLoop.Run(35, null);
			InputTests.Press(KeyCode.Mouse0);
			Assert.Equal(2, ended);
			Assert.Empty(log.exceptions);
		}
	}
}
