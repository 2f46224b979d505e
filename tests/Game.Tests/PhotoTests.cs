// Photo mode: ScreenshotScreen takes a 1024x1024 shot into a JPEG file and shares it through the Java bridge; ScreenShotCameraController turns the view by touch.
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Two tests of photo mode: a shot written to a JPEG, shared and then removed when the screen
	/// closes, and a touch drag across the preview that turns the camera rig.
	/// </summary>
	public class PhotoTests : EngineTest
	{
		/// <summary>
		/// Collects exceptions raised while a test runs; PhotoIsWrittenToAFileAndShared asserts
		/// that the list is empty, and Dispose disposes the log.
		/// </summary>
		readonly ExceptionLog log = new ExceptionLog();

		/// <summary>
		/// Clears the statics that MakeScreen or the screen set, so a later test never finds this
		/// test's instances, its share state or its audio manager.
		/// </summary>
		public override void Dispose()
		{
			log.Dispose();
			ScreenshotScreen.instance = null;
			ScreenshotScreen.shareState = false;
			GameManager.instance = null;
			AudioManager.instance = null;
			base.Dispose();
		}

		/// <summary>
		/// Makes a new object named name under parent, keeping its local transform, and returns the
		/// component T added to it.
		/// </summary>
		static T Child<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// The four buttons the screen finds by child name, under one group; MakeScreen builds the
		/// group twice, once for landscape and once for portrait.
		/// </summary>
		static void Buttons(Transform screen, string name)
		{
			Transform root = Child<RectTransform>(screen, name);
			foreach (string button in new[] { "Camera", "Share", "Advance", "Discard" })
				Child<Button>(root, button);
		}

		/// <summary>
		/// The photo screen under its canvas, with the game's player and audio manager it follows; it starts
		/// inactive as in the HUD.
		/// </summary>
		static ScreenshotScreen MakeScreen()
		{
			// This root is never activated, so the GameManager, vehicle and driver under it are
			// only referenced and never awakened.
			GameObject managers = new GameObject("Managers");
			managers.SetActive(false);
			GameManager.instance = Child<GameManager>(managers.transform, "GameManager");
			GameObject audio = new GameObject("AudioManager");
			// The audio object stays inactive until its fields are set, so AudioManager wakes with
			// one sound effect and no ambient load.
			audio.SetActive(false);
			Child<AudioSource>(audio.transform, "Music");
			Child<AudioSource>(audio.transform, "Ambience");
			Child<AudioSource>(audio.transform, "HeartBeat");
			AudioManager audioManager = audio.AddComponent<AudioManager>();
			audioManager.soundEffects = new[] { new SoundEffect() };
			audioManager.loadAmbient = false;
			audio.SetActive(true);
			Vehicle vehicle = Child<Vehicle>(managers.transform, "Vehicle");
			vehicle.myDriver = Child<Driver>(managers.transform, "Driver");
			vehicle.myDriver.driversHead = Child<MeshRenderer>(managers.transform, "Head");
			GameManager.instance.playerVehicle = vehicle;

			Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
			GameObject screenObject = new GameObject("ScreenshotScreen");
			// The screen stays inactive while its references are assigned below; the tests
			// activate it only once every field is set.
			screenObject.SetActive(false);
			screenObject.transform.SetParent(canvas.transform, false);
			Child<RectTransform>(screenObject.transform, "Rect").sizeDelta = new Vector2(400f, 300f);
			Child<Button>(screenObject.transform, "Resume");
			Buttons(screenObject.transform, "LandscapeButtons");
			Buttons(screenObject.transform, "PortraitButtons");
			ScreenshotScreen screen = screenObject.AddComponent<ScreenshotScreen>();
			screen.renderCameraRoot = new GameObject("RenderCameraRoot");
			screen.renderCameraCanvas = new GameObject("RenderCameraCanvas");
			screen.flash = new GameObject("Flash");
			screen.capturedImagePreview = Child<RawImage>(screenObject.transform, "Preview");
			screen.mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
			screen.UICamera = new GameObject("UI Camera").AddComponent<Camera>();
			screen.sound = screenObject.AddComponent<AudioSource>();
			return screen;
		}

		[Fact]
		public void PhotoIsWrittenToAFileAndShared()
		{
			ScreenshotScreen screen = MakeScreen();
			screen.gameObject.SetActive(true);
			EngineLoop.Step();
			Transform buttons = screen.transform.Find("PortraitButtons");
			// Pressing Camera starts the shot, and the Share button appears once it is done,
			// within at most 10 frames.
			buttons.Find("Camera").GetComponent<Button>().onClick.Invoke();
			Button share = buttons.Find("Share").GetComponent<Button>();
			EngineLoop.Run(10, () => share.gameObject.activeSelf);

			string file = Path.Combine(dataRoot, "external-cache", "FailyBrakes.jpg");
			// The 2x2 size is only a start, because LoadImage resizes the texture to the decoded
			// JPEG, so the checks below read the shot's own 1024x1024 size.
			Texture2D photo = new Texture2D(2, 2);
			Assert.True(photo.LoadImage(File.ReadAllBytes(file)));
			Assert.Equal(1024, photo.width);
			Assert.Equal(1024, photo.height);
			// The main camera stays off while the shot is on show.
			Assert.False(screen.mainCamera.enabled);

			share.onClick.Invoke();
			// Closing photo mode deletes the shot.
			screen.gameObject.SetActive(false);
			Assert.False(File.Exists(file));
			// Closing the screen turns the main camera back on.
			Assert.True(screen.mainCamera.enabled);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void DragAcrossThePreviewTurnsTheViewHalfAround()
		{
			ScreenshotScreen screen = MakeScreen();
			screen.gameObject.SetActive(true);
			GameObject rig = new GameObject("ScreenShotCamera");
			Transform pivot = Child<Transform>(rig.transform, "Pivot");
			Child<Camera>(pivot, "Camera");
			ScreenShotCameraController controller = rig.AddComponent<ScreenShotCameraController>();
			// An empty array, so the controller has nothing to switch off when it starts.
			controller.disableOnStartObjects = new GameObject[0];
			EngineLoop.Step();
			// Photo mode opens the rig the game started inactive.
			rig.SetActive(true);

			// A touch starts at the centre of the preview and then moves right by the preview's
			// full width; the checks show that a full-width drag turns the pivot 180 degrees in
			// yaw and leaves the pitch at 0, to 2 decimal places.
			Rect preview = screen.GetPreviewRect();
			Vector2 middle = preview.position + preview.size / 2f;
			Input.SetTouches(new Touch { position = middle, phase = TouchPhase.Began });
			EngineLoop.Step();
			Input.SetTouches(new Touch { position = middle + new Vector2(preview.width, 0f), phase = TouchPhase.Moved });
			EngineLoop.Step();

			Assert.Equal(180f, pivot.rotation.eulerAngles.y, 2);
			Assert.Equal(0f, pivot.rotation.eulerAngles.x, 2);
		}
	}
}
