// Coins, keys and pickups: PickupManager spawns pickups through PickupPool, CoinPickup and KeyPickup count what the driver collects, and three keys open chests of the ChestDialog.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Tests of coins, keys, chests and crash effect pickups on a road built from bare scene parts.
	/// </summary>
	public class PickupTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();
		/// <summary>
		/// Saved when the test is built and restored in Dispose, because MakeRoad switches to theme
		/// 1.
		/// </summary>
		readonly int themeIndex = ThemeInfo.currentIndex;
		/// <summary>
		/// The box collider on the driver's head, on the Driver layer, which Collect passes to a
		/// pickup as the object that touched it.
		/// </summary>
		Collider driverCollider;

		/// <summary>
		/// Resets every static these tests fill, among them the private crashEffectInstances array
		/// set by reflection, the replay and percentile hooks, the key flag and the theme.
		/// </summary>
		public override void Dispose()
		{
			log.Dispose();
			GameManager.instance = null;
			CameraManager.instance = null;
			GameScreen.instance = null;
			PickupManager.isKeyGenerated = false;
			ChestDialog.onClose = null;
			GameData.ResetSessionStats();
			typeof(CrashEffect).GetField("crashEffectInstances", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			CrashEffectPickup.onHandleGetReplayCrashEffect = null;
			CrashEffectPickup.onHandleSetReplayCrashEffect = null;
			CrashEffectPickup.onHandleGetSeedForCrashEffectPickup = null;
			PickupManager.onHandlePercentilesBefore = null;
			PickupManager.onHandlePercentilesAfter = null;
			ThemeInfo.SetTheme(themeIndex);
			base.Dispose();
		}

		/// <summary>
		/// The main scene's parts a run's pickups use: the player's car and driver (whose head
		/// collider collects), the camera, the key slots of the game screen, the pickup pool with a
		/// prefab of each pickup type, and the pickup manager.
		/// </summary>
		void MakeRoad()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			// Theme 0, 7 and 8 swap in a themed coin prefab.
			ThemeInfo.SetTheme(1);
			Parts.Managers();
			Parts.Hud();
			// The managers start inactive, so their components never wake; the test only needs
			// them as references.
			GameManager.instance = Parts.Inactive("GameManager").AddComponent<GameManager>();
			Vehicle car = Parts.Inactive("Car").AddComponent<Vehicle>();
			car.rBody = car.gameObject.AddComponent<Rigidbody>();
			car.abilityManager = car.gameObject.AddComponent<VehicleAbilityManager>();
			car.myDriver = Parts.Inactive("Driver").AddComponent<Driver>();
			driverCollider = Parts.Add<BoxCollider>(car.myDriver.transform, "Head");
			driverCollider.gameObject.layer = LayerMask.NameToLayer("Driver");
			GameManager.instance.playerVehicle = car;
			CameraManager.instance = Parts.Inactive("CameraManager").AddComponent<CameraManager>();
			CameraManager.instance.activeCamera = Parts.Add<Camera>(CameraManager.instance.transform, "Camera");
			GameScreen.instance = Parts.Inactive("GameScreen").AddComponent<GameScreen>();
			GameScreen.instance.keys = Parts.Add<Keys>(GameScreen.instance.transform, "Keys");
			GameScreen.instance.keys.keyImages = Parts.Many<Image>(GameScreen.instance.keys.transform, "Key", 3);

			Transform prefabs = Parts.Inactive("PickupPrefabs").transform;
			// One prefab for each PickupType value from 0 to 7. Slot i holds type i, because
			// SpawnPickup is given the type's integer value as its index.
			GameObject[] pickups = new GameObject[8];
			for (int i = 0; i < pickups.Length; i++)
			{
				PickupManager.PickupType type = (PickupManager.PickupType)i;
				Pickup pickup = type == PickupManager.PickupType.CoinPickup ? Parts.Add<CoinPickup>(prefabs, type.ToString())
					: type == PickupManager.PickupType.KeyPickUp ? Parts.Add<KeyPickup>(prefabs, type.ToString())
					: type == PickupManager.PickupType.CrashEffectPickup ? Parts.Add<CrashEffectPickup>(prefabs, type.ToString())
					: Parts.Add<Pickup>(prefabs, type.ToString());
				pickup.abilityType = PickupManager.vehicleAbilityByPickupType[i];
				// The mask holds only the Driver layer, the same layer the head collider was put
				// on.
				pickup.collectLayers = 1 << LayerMask.NameToLayer("Driver");
				pickups[i] = pickup.gameObject;
			}
			// The prefab in slot 1 is used as the crash effect pickup; its pulse curve stays flat
			// at 1.
			CrashEffectPickup crashEffect = pickups[1].GetComponent<CrashEffectPickup>();
			crashEffect.effectPulse = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			// Adds a Base child for each effect value except 0, named after that effect.
			for (int i = 1; i < Enum.GetValues(typeof(CrashEffect.Effect)).Length; i++)
				Parts.Node(crashEffect.transform, "Base/" + (CrashEffect.Effect)i);

			// The pool stays inactive until its prefabs are assigned.
			GameObject pool = Parts.Inactive("PickupPool");
			pool.AddComponent<ObjectPool>();
			pool.AddComponent<PickupPool>().objects = pickups;
			pool.SetActive(true);
			new GameObject("PickupManager").AddComponent<PickupManager>();
			// One frame, so the pool and the manager start before a test spawns anything.
			EngineLoop.Step();
		}

		/// <summary>
		/// Returns the last active T, or null when none is active. The prefabs sit under an
		/// inactive root, so they are never counted; a collected pickup is expected to drop out in
		/// the same way.
		/// </summary>
		static T OnRoad<T>() where T : Pickup
		{
			T found = null;
			foreach (T pickup in UnityEngine.Object.FindObjectsOfType<T>())
				if (pickup.gameObject.activeInHierarchy)
					found = pickup;
			return found;
		}

		/// <summary>
		/// Sends OnTriggerEnter directly with the head collider, in place of a physics contact.
		/// </summary>
		void Collect(Pickup pickup)
		{
			pickup.gameObject.SendMessage("OnTriggerEnter", driverCollider);
		}

		[Fact]
		public void CoinsAndKeysCollectedOnTheRoadAddUp()
		{
			MakeRoad();
			int coinsBefore = GameData.GetTotalCoinCount();
			bool coinEvent = false;
			Action onCoin = () => coinEvent = true;
			CoinPickup.onCoinCollected += onCoin;
			try
			{
				PickupPool.instance.SpawnPickup(new GameObject("Anchor").transform, (int)PickupManager.PickupType.CoinPickup);
				Collect(OnRoad<CoinPickup>());
			}
			finally
			{
				CoinPickup.onCoinCollected -= onCoin;
			}
			Assert.True(coinEvent);
			Assert.Null(OnRoad<CoinPickup>());
			Assert.Equal(1, PickupManager.CoinNum);
			Assert.Equal(coinsBefore + 1, GameData.GetTotalCoinCount());
			// Once the flying coins have landed, the HUD counter shows the saved total.
			Parts.LandCoins();
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), CommonScreen.instance.coinsLabel.text);

			// Far down the road a key outweighs every other pickup, unless three keys are stored.
			UnityEngine.Random.InitState(3);
			GameData.travelledDistance = 1000f;
			PickupManager.KeyNumber = 3;
			PickupManager.RequestSpawn(new GameObject("Anchor").transform, false);
			Assert.Null(OnRoad<KeyPickup>());
			PickupManager.KeyNumber = 2;
			PickupManager.RequestSpawn(new GameObject("Anchor").transform, false);
			Collect(OnRoad<KeyPickup>());
			Assert.Equal(3, PickupManager.KeyNumber);
			Parts.LandCoins();
			// A key adds no coins, so the total is still the one from the single coin.
			Assert.Equal(coinsBefore + 1, GameData.GetTotalCoinCount());
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void RewardOfMoreThanFiftyCoinsReachesTheCounterWhole()
		{
			GameData.Load();
			Parts.Managers();
			Parts.Hud();
			EngineLoop.Step();
			// A run's 75 coins doubled after a video, say: 50 coins fly at most, so each carries
			// more than one.
			GameData.AddCoinsByAd(75);
			CoinBlinger.instance.SpawnBling(Vector3.zero, 75, false);
			Parts.LandCoins();
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), CommonScreen.instance.coinsLabel.text);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ThreeKeysOpenThreeChestsAndTheRevealShowsTheCarWhereItWas()
		{
			GameData.Load();
			// No car is left to win, so the car's chest pays 100 coins.
			GameData.SetVehicleUnlocked(1);
			GameData.SetVehicleUnlocked(2);
			Parts.Managers();
			Parts.Hud();
			EngineLoop.Step();
			int coins = GameData.GetTotalCoinCount();
			// The dialog's first draw picks the car's chest: the same seed tells it here.
			UnityEngine.Random.InitState(7);
			// Resetting the seed to 7 afterwards means the dialog's first draw matches this one,
			// which marks the car's chest.
			int carChest = UnityEngine.Random.Range(0, 9);
			UnityEngine.Random.InitState(7);

			// The dialog's prefab.
			ChestDialog dialog = Parts.Inactive("ChestDialog").AddComponent<ChestDialog>();
			Transform t = dialog.transform;
			Button[] chests = Parts.Many<Button>(t, "Canvas/Chest", 9);
			Image[] keys = Parts.Many<Image>(t, "Canvas/Key", 3);
			Image[] rewards = Parts.Many<Image>(t, "Canvas/Reward", 9);
			Button next = Parts.Add<Button>(t, "Canvas/Continue");
			Parts.Add<Text>(t, "Canvas/Continue/Text");
			Sprite car = Resources.Load<Sprite>("Chest/Car");
			Parts.Set(dialog, "canvas", Parts.Add<Canvas>(t, "Canvas"));
			Parts.Set(dialog, "keyImages", keys);
			Parts.Set(dialog, "btnWatchVideo", Parts.Add<Button>(t, "Canvas/WatchVideo"));
			Parts.Set(dialog, "btnContinue", next);
			Parts.Set(dialog, "chestAnimators", Array.ConvertAll(chests, c => c.gameObject.AddComponent<Animator>()));
			Parts.Set(dialog, "btnChests", chests);
			Parts.Set(dialog, "rewardImages", rewards);
			Parts.Set(dialog, "vehicleSprite", car);
			Parts.Set(dialog, "keySprite", Resources.Load<Sprite>("Chest/Key"));
			dialog.gameObject.SetActive(true);
			// After the dialog is activated three keys are stored and the third key image is
			// filled.
			Assert.Equal(3, PickupManager.KeyNumber);
			Assert.NotNull(keys[2].overrideSprite);

			// An opened chest takes no second key.
			chests[carChest].onClick.Invoke();
			chests[carChest].onClick.Invoke();
			Assert.Equal(2, PickupManager.KeyNumber);
			// The first key spent empties the last key slot.
			Assert.Null(keys[2].overrideSprite);
			chests[(carChest + 1) % 9].onClick.Invoke();
			chests[(carChest + 2) % 9].onClick.Invoke();
			Assert.Equal(0, PickupManager.KeyNumber);
			// Once the keys run out the remaining chests are disabled and Continue is shown.
			Assert.False(chests[(carChest + 3) % 9].enabled);
			Assert.True(next.gameObject.activeSelf);
			EngineLoop.Run(120, null);
			int won = GameData.GetTotalCoinCount() - coins;
			// The car's chest pays 100, and the two other chests pay between 5 and 20 each, so the
			// total is between 110 and 140.
			Assert.InRange(won, 100 + 2 * 5, 100 + 2 * 20);
			Parts.LandCoins();
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), CommonScreen.instance.coinsLabel.text);

			// The reveal puts the car sprite on the chest picked at the start and on no other
			// chest.
			dialog.EnableRewardImages();
			Assert.Same(car, rewards[carChest].sprite);
			Assert.Single(rewards, r => r.sprite == car);

			bool closed = false;
			ChestDialog.onClose = () => closed = true;
			// Continue calls onClose and clears the dialog's Instance.
			next.onClick.Invoke();
			Assert.True(closed);
			Assert.Null(ChestDialog.Instance);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ChallengeRunRecordsEachCrashEffectPickupOnce()
		{
			MakeRoad();
			// The crash effects LoadInstances makes from their prefabs.
			GameObject[] effects = new GameObject[Enum.GetValues(typeof(CrashEffect.Effect)).Length];
			for (int i = 1; i < effects.Length; i++)
				effects[i] = Parts.Inactive(((CrashEffect.Effect)i).ToString()).AddComponent<CrashEffect>().gameObject;
			typeof(CrashEffect).GetField("crashEffectInstances", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, effects);
			// No hooks are set yet, so the pickup's replay hooks come only from the challenge run
			// started below.
			CrashEffectPickup.onHandleGetReplayCrashEffect = null;
			CrashEffectPickup.onHandleSetReplayCrashEffect = null;
			CrashEffectPickup.onHandleGetSeedForCrashEffectPickup = null;
			BrakesReplayManager.Create();

			// The ghost took the third effect. A challenge run records while its hooks answer from
			// the ghost (the ghost's own car would need its prefab).
			BrakesReplayManager.StartRun();
			BrakesReplay ghost = new BrakesReplay();
			ghost.AddCrashEffectPickup(2);
			BrakesReplayManager.ChallengeThisReplayNext(ghost);
			PickupPool.instance.SpawnPickup(new GameObject("Anchor").transform, (int)PickupManager.PickupType.CrashEffectPickup);
			EngineLoop.Step();
			Collect(OnRoad<CrashEffectPickup>());

			Assert.Equal(CrashEffect.Effect.RocketPack, GameManager.instance.playerVehicle.myDriver.crashEffect);
			// The current run records effect 2 once, the effect taken from the ghost.
			Assert.Equal(new[] { 2 }, BrakesReplayManager.currentReplay.crashEffectReplayPickups.ToArray());
			Assert.Empty(log.exceptions);
		}
	}
}
