// Play a run: the start screen's Start button starts the run's intro, the HUD shows the run's distance, a cliff fall brings the crash screen and the game over follows once the driver rests; with the run's camera, props, head look and pick-up rules.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class RunTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			GameManager.instance = null;
			GameManager.gameStarted = false;
			CameraManager.instance = null;
			TrafficSpawner.onGetSeed = null;
			base.Dispose();
		}

		/// <summary>
		/// GameManager with the player's car and driver as the Main scene holds them once the run
		/// is set up. Their own Awake instantiates the vehicle and costume prefabs, which do not
		/// ship, so they stay unawoken and hold what that set-up leaves.
		/// </summary>
		static GameManager MakeRun()
		{
			GameManager.instance = Parts.Inactive("GameManager").AddComponent<GameManager>();
			Vehicle car = Parts.Inactive("Car").AddComponent<Vehicle>();
			car.rBody = car.gameObject.AddComponent<Rigidbody>();
			car.myDriver = Parts.Inactive("Driver").AddComponent<Driver>();
			car.myDriver.driversHead = Parts.Add<MeshRenderer>(car.myDriver.transform, "Pelvis/MiddleSpine/Head");
			GameManager.instance.playerVehicle = car;
			return GameManager.instance;
		}

		internal static HUDManager MakeScreens()
		{
			GameObject hud = Parts.Inactive("HUD");
			foreach (string screen in new[] { "StartScreen", "GameScreen", "CrashScreen", "GameOverScreen" })
				Parts.Node(hud.transform, screen).SetActive(false);
			HUDManager manager = hud.AddComponent<HUDManager>();
			hud.SetActive(true);
			return manager;
		}

		[Fact]
		public void RunShowsDistanceThenCliffFallLeadsToGameOver()
		{
			GameData.Load();
			GameManager game = MakeRun();
			Parts.Managers();
			new GameObject("TimeScaleController").AddComponent<TimeScaleController>();
			CommonScreen hud = Parts.Hud();
			HUDManager screens = MakeScreens();
			EngineLoop.Step();
			Assert.Equal(HUDManager.Screen.Start, screens.GetCurrentScreen());

			screens.GoToScreen(HUDManager.Screen.Game);
			GameManager.gameStarted = true;
			GameData.travelledDistance = 321.4f;
			EngineLoop.Step();
			Assert.Equal("321", hud.distanceLabel.text);

			game.playerVehicle.Cliffed();
			Assert.Equal(HUDManager.Screen.Crashed, screens.GetCurrentScreen());

			// The driver at rest asks for the game over screen, which follows 3 s later (out of
			// the present season, which shows the gift screen first).
			Seasons.usingPresents = false;
			screens.ShowDelayedGameOverScreen();
			EngineLoop.Run(170, null);
			Assert.Equal(HUDManager.Screen.Crashed, screens.GetCurrentScreen());
			EngineLoop.Run(20, null);
			Assert.Equal(HUDManager.Screen.GameOver, screens.GetCurrentScreen());
			Assert.Empty(log.exceptions);
		}

		/// <summary>
		/// The start screen under hud as the Main scene holds it: the splash, and the main menu with
		/// its buttons, theme menu (a slot a theme and one for a random theme), notification area
		/// and dialog, and ad banners; the pack screens beside it.
		/// </summary>
		static StartScreen MakeStartScreen(Transform hud)
		{
			Parts.Add<PackScreen>(hud, "PackScreen").gameObject.SetActive(false);
			Parts.Node(hud, "AllPacksScreen");
			GameObject screenObject = Parts.Node(hud, "StartScreen");
			screenObject.SetActive(false);
			screenObject.AddComponent<Animator>();
			Transform t = screenObject.transform;
			Parts.Add<Button>(t, "Splash/TapIcon/ControllerButton");
			Parts.Add<Text>(t, "Splash/Present/Text");
			Transform main = Parts.Node(t, "Main").transform;
			Parts.Node(main, "NotificationArea/Root");
			Parts.Add<NotificationArea>(main, "NotificationArea");
			Parts.Add<Text>(main, "StartGameInfo");
			Parts.Node(main, "AutoRecordButton");
			Parts.Add<Animator>(main, "ThemeName");
			Parts.Add<Text>(main, "ThemeName/Text");
			Parts.Add<SdfImage>(main, "ThemeButton/Icon");
			foreach (string name in new[] { "SettingsButton", "ThemeButton", "VehicleButton", "StartButton", "CostumeButton", "CompassButton",
				"BannerSlot/Root/ShieldAdBanner", "BannerSlot/Root/MissileAdBanner", "BannerSlot/Root/LMGAdBanner" })
				Parts.Add<Button>(main, name);
			for (int i = 0; i <= ThemeInfoSet.instance.data.Length; i++)
			{
				Parts.Add<Image>(main, "ThemeMenu/Slot" + i);
				Parts.Add<SdfImage>(main, "ThemeMenu/Slot" + i + "/Button").gameObject.AddComponent<Button>();
			}
			GameOverTests.MakeDialog(main, "NotificationDialog");
			StartScreen screen = screenObject.AddComponent<StartScreen>();
			NativeContainer native = Parts.Inactive("Native").AddComponent<NativeContainer>();
			native.canvas = native.rectTransform = native.gameObject.AddComponent<RectTransform>();
			screen.nativeRevive = screen.nativeEnd = native;
			return screen;
		}

		[Fact]
		public void TheStartButtonStartsTheRunsIntro()
		{
			GameData.Load();
			ThemeInfo.SetTheme(0);
			GameManager game = MakeRun();
			Vehicle car = game.playerVehicle;
			car.abilityManager = car.gameObject.AddComponent<VehicleAbilityManager>();
			car.myDriver.mainBody = Parts.Add<Rigidbody>(car.myDriver.transform, "Pelvis");
			game.worldBuilder = new GameObject("WorldBuilder", typeof(WorldBuilder));
			Parts.Managers();
			// The game services of the start (BrakesGlobal.Create).
			DraranorCompassWrapper.Setup();
			Parts.Hud();
			GameObject hud = Parts.Inactive("HUD");
			StartScreen start = MakeStartScreen(hud.transform);
			Parts.Node(hud.transform, "GameScreen").SetActive(false);
			HUDManager screens = hud.AddComponent<HUDManager>();
			hud.SetActive(true);
			EngineLoop.Step();

			int intros = 0;
			System.Action onIntro = () => intros++;
			GameManager.onStartCutScene += onIntro;
			try
			{
				start.transform.Find("Main/StartButton").GetComponent<Button>().onClick.Invoke();
				EngineLoop.Run(30, null);
			}
			finally
			{
				GameManager.onStartCutScene -= onIntro;
			}
			Assert.Equal(HUDManager.Screen.Game, screens.GetCurrentScreen());
			Assert.Equal(1, intros);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void LandscapeScreenShowsTheLandscapeObjects()
		{
			GameManager game = MakeRun();
			AspectObjectHandler handler = Parts.Inactive("Panel").AddComponent<AspectObjectHandler>();
			handler.portraitObject = Parts.Node(handler.transform, "Portrait");
			handler.ladscapeObject = Parts.Node(handler.transform, "Landscape");
			handler.gameObject.SetActive(true);
			// GameManager checks the screen in Awake and each Update; it stays unawoken here.
			MethodInfo checkOrientation = typeof(GameManager).GetMethod("CheckOrientation", BindingFlags.Instance | BindingFlags.NonPublic);
			Screen.SetResolution(1000, 2000, true);
			checkOrientation.Invoke(game, new object[] { true });
			Assert.False(handler.ladscapeObject.activeSelf);

			Screen.SetResolution(2000, 1000, true);
			checkOrientation.Invoke(game, new object[] { false });
			Assert.True(handler.ladscapeObject.activeSelf);
			Assert.False(handler.portraitObject.activeSelf);
		}

		[Fact]
		public void CrashCamTurnsToARestedDriverAtTheRestedLookAtRate()
		{
			GameManager game = MakeRun();
			new GameObject("Global").AddComponent<Global>();
			Transform head = game.playerVehicle.myDriver.driversHead.transform;
			// Over the cliff: the camera stays where it is and only turns after the driver.
			game.playerVehicle.cliffed = true;
			game.playerVehicle.myDriver.starsCreated = true;
			CrashCam cam = new GameObject("CrashCam", typeof(Camera)).AddComponent<CrashCam>();
			cam.myManager = Parts.Inactive("CameraManager").AddComponent<CameraManager>();
			cam.myManager.myVehicle = game.playerVehicle;
			cam.gameObject.SetActive(true);

			Vector3 from = head.position;
			head.position = from + new Vector3(10f, 0f, 0f);
			EngineLoop.Step();
			Vector3 aim = Vector3.Lerp(from, head.position, Time.deltaTime * cam.restedLookAtRate);
			Quaternion expected = Quaternion.LookRotation(aim - cam.transform.position);
			Assert.True(Quaternion.Angle(expected, cam.transform.rotation) < 0.01f);
		}

		[Fact]
		public void ShotPropsParticlesTakeTheEffectsRotationWhenAsked()
		{
			GameObject template = Parts.Add<ParticleSystemRenderer>(Parts.Inactive("Prefabs").transform, "Effect").gameObject;
			template.AddComponent<ParticleSystem>();
			FXManager fx = Parts.Inactive("FXManager").AddComponent<FXManager>();
			foreach (FieldInfo f in typeof(FXManager).GetFields())
			{
				if (f.FieldType == typeof(GameObject))
					f.SetValue(fx, template);
				else if (f.FieldType == typeof(int))
					f.SetValue(fx, 1);
			}
			fx.gameObject.SetActive(true);

			DestructibleProp fence = Parts.Inactive("Fence").AddComponent<DestructibleProp>();
			Transform spot = Parts.Node(fence.transform, "EffectSpot").transform;
			spot.rotation = Quaternion.Euler(0f, 90f, 0f);
			fence.effects = new EffectsSet[] { new EffectsSet { effect = FXManager.FXType.Fence, location = spot, useTransformRotation = true } };
			fence.gameObject.SetActive(true);
			fence.GetComponent<DestructibleRoot>().OnShot(Vector3.forward, 10f);

			// The pool holds one effect of each type in FXType order; Fence is the fifth.
			Transform particle = GameObject.Find("FX_Pool").transform.GetChild(4);
			Assert.True(Quaternion.Angle(spot.rotation, particle.rotation) < 0.01f);
		}

		[Fact]
		public void DriverHeadStopsLookingWhenTheGameStarts()
		{
			Transform target = new GameObject("StartLight").transform;
			target.position = new Vector3(10f, 0f, 0f);
			DriverHeadLook look = new GameObject("Head").AddComponent<DriverHeadLook>();
			look.targetName = "StartLight";
			EngineLoop.Step();
			Assert.NotEqual(Quaternion.identity, look.transform.localRotation);

			GameManager.gameStarted = true;
			EngineLoop.Step();
			Assert.Equal(Quaternion.identity, look.transform.localRotation);
			Assert.False(look.enabled);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void BikeRiderLeansFullyEitherWay()
		{
			GameManager game = MakeRun();
			Driver rider = game.playerVehicle.myDriver;
			rider.myVehicle = game.playerVehicle;
			rider.myVehicle.isBike = true;
			rider.mainBody = Parts.Add<Rigidbody>(rider.transform, "Pelvis/MiddleSpine");
			Parts.Set(rider, "myAnimator", rider.gameObject.AddComponent<Animator>());
			CameraManager.instance = Parts.Inactive("CameraManager").AddComponent<CameraManager>();
			EngineLoop.Step();

			// The driver's LateUpdate, each frame of a second of steering (its Awake needs the costume prefab).
			MethodInfo lateUpdate = typeof(Driver).GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
			FieldInfo lean = typeof(Driver).GetField("currentRiderBlendValue", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (float input in new[] { 1f, -1f })
			{
				rider.myVehicle.lastInputvalue = input;
				for (int i = 0; i < 60; i++)
					lateUpdate.Invoke(rider, null);
				Assert.InRange((float)lean.GetValue(rider) * input, 0.99f, 1f);
			}
		}

		// A traffic car prefab: body, mesh, collision, engine sound and look-ahead point.
		static GameObject MakeTrafficCar(Transform prefabs, string name)
		{
			GameObject car = Parts.Node(prefabs, name);
			car.AddComponent<VehicleTraffic>();
			car.AddComponent<VehicleTrafficPathController>().pathNodes = new PathNode[0];
			Parts.Add<Rigidbody>(car.transform, "Body");
			Parts.Add<AudioSource>(car.transform, "Body");
			foreach (string part in new[] { "Body/COM", "Body/Collision", "Body/Mesh", "Body/LookAhead" })
				Parts.Node(car.transform, part);
			return car;
		}

		[Fact]
		public void TrafficAfterTheFirstCarsStartsAtItsPathsStart()
		{
			ThemeInfo.SetTheme(0);
			// A replay's traffic seed; with it the second car to spawn is the other pooled car.
			TrafficSpawner.onGetSeed = () => 1;
			TrafficSpawner spawner = Parts.Inactive("Traffic").AddComponent<TrafficSpawner>();
			Transform t = spawner.transform;
			Parts.Node(t, "LeftSideStartPosition/EndPoint");
			Parts.Node(t, "RightSideStartPosition/EndPoint");
			Parts.Node(t, "Vehicles");
			foreach (string path in new[] { "PathA", "PathB" })
			{
				Parts.Add<TrafficNodePath>(t, "Paths/" + path);
				for (int i = 0; i < 5; i++)
				{
					PathNode node = Parts.Add<PathNode>(t, "Paths/" + path + "/Node" + i);
					node.transform.position = new Vector3(path == "PathA" ? -10f : 10f, 0f, i * 20f);
					// A node's target speed names it here.
					node.targetVelocity = i;
					node.disableSpawn = i == 0;
				}
			}
			Transform prefabs = Parts.Inactive("Prefabs").transform;
			spawner.themeVehiclePrefabPools = new ThemeSelectObject.ThemeSelectGameObjectArray();
			spawner.themeVehiclePrefabPools.failyFields = new[] { MakeTrafficCar(prefabs, "CarA"), MakeTrafficCar(prefabs, "CarB") };
			spawner.minSpawnDelay = spawner.maxSpawnDelay = 0.1f;
			spawner.gameObject.SetActive(true);
			EngineLoop.Run(3, null);
			VehicleTraffic first = spawner.GetComponentInChildren<VehicleTraffic>();

			// The first car leaves the road; the next one starts where its path starts.
			spawner.EndTriggerReached(first.rBody.gameObject);
			EngineLoop.Run(20, null);
			VehicleTraffic next = spawner.GetComponentInChildren<VehicleTraffic>();
			Assert.NotSame(first, next);
			Assert.Equal(0f, next.startVelocity);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void TrafficBeforeTheStartDrivesUntilItPassesItsEndPoint()
		{
			ThemeInfo.SetTheme(0);
			// The traffic of a road stretch 100 along; each side's end marker lies 40 past its start.
			TrafficSpawner spawner = Parts.Inactive("Traffic").AddComponent<TrafficSpawner>();
			Transform t = spawner.transform;
			t.position = new Vector3(0f, 0f, 100f);
			Parts.Node(t, "LeftSideStartPosition/EndPoint").transform.localPosition = new Vector3(0f, 0f, 40f);
			Parts.Node(t, "RightSideStartPosition/EndPoint").transform.localPosition = new Vector3(0f, 0f, 40f);
			Parts.Node(t, "Vehicles");
			spawner.themeVehiclePrefabPools = new ThemeSelectObject.ThemeSelectGameObjectArray();
			spawner.themeVehiclePrefabPools.failyFields = new[] { MakeTrafficCar(Parts.Inactive("Prefabs").transform, "Car") };
			spawner.gameObject.SetActive(true);
			EngineLoop.Run(5, null);
			// Spawned at its side's start, the car is on its way.
			VehicleTraffic car = spawner.GetComponentInChildren<VehicleTraffic>(true);
			Assert.True(car.gameObject.activeSelf);

			car.rBody.transform.position = new Vector3(0f, 0f, 130f);
			EngineLoop.Step();
			Assert.True(car.gameObject.activeSelf);
			car.rBody.transform.position = new Vector3(0f, 0f, 145f);
			EngineLoop.Step();
			Assert.False(car.gameObject.activeSelf);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void DoubledPickupKeepsItsLengthAfterItsFirstUse()
		{
			VehicleAbilityManager.VehicleAbility missiles = new VehicleAbilityManager.VehicleAbility(Vehicle.Ability.Missiles, 15f);
			missiles.DoublePower();
			missiles.Activate();
			missiles.Deactivate();
			missiles.Activate();
			Assert.Equal(30f, missiles.duration);
		}
	}
}
