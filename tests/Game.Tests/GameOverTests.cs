// Game over and revive: with no rewarded video the game over screen shows the first round's mission, offers no revive and folds the run into the saved best distance; a revive goes on from the run's distance, counts down 3, 2, 1 and resumes from the furthest respawn point.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class GameOverTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			GameManager.instance = null;
			GameManager.reviving = false;
			StartScreen.quickRestart = false;
			GameOverScreen.cachedDistance = 0;
			RespawnPoint.ResetRespawn();
			// The banner groups are static and carry over between banner systems.
			foreach (string group in new[] { "earnBannerGroup", "spendBannerGroup", "promoBannerGroup" })
			{
				FieldInfo field = typeof(BannerSystem).GetField(group, BindingFlags.NonPublic | BindingFlags.Static);
				field.SetValue(null, System.Activator.CreateInstance(field.FieldType, true));
			}
			base.Dispose();
		}

		static GameManager MakeGame()
		{
			GameManager.instance = Parts.Inactive("GameManager").AddComponent<GameManager>();
			Vehicle car = Parts.Inactive("Car").AddComponent<Vehicle>();
			car.rBody = Parts.Add<Rigidbody>(car.transform, "Body");
			GameManager.instance.playerVehicle = car;
			return GameManager.instance;
		}

		// A popup as DynamicDialog reads it.
		internal static void MakeDialog(Transform parent, string name)
		{
			Transform dialog = Parts.Add<PopupDialog>(parent, name).transform;
			dialog.gameObject.SetActive(false);
			Parts.Add<Text>(dialog, "Dialog/Header/Text");
			Parts.Add<Text>(dialog, "Dialog/Content/Text");
			Parts.Add<Image>(dialog, "Dialog/Content/ImageField/Image");
			Parts.Add<Image>(dialog, "Dialog/Content/ImageField/SDF");
			Parts.Add<Text>(dialog, "Dialog/Options/Ok/Text");
		}

		static T Ui<T>(Transform root, string path) where T : Component
		{
			Parts.Add<RectTransform>(root, path);
			return Parts.Add<T>(root, path);
		}

		/// <summary>
		/// The HUD with the game over screen as the Main scene holds it: its labels and buttons at
		/// the paths it looks up, the revive dialog and the end-of-round panel.
		/// </summary>
		static GameOverScreen MakeGameOverScreen(Transform hud)
		{
			MakeDialog(hud, "DynamicDialog");
			GameObject screenObject = Parts.Node(hud, "GameOverScreen");
			screenObject.SetActive(false);
			Transform t = screenObject.transform;
			screenObject.AddComponent<Animator>();
			screenObject.AddComponent<CanvasGroup>();
			foreach (string path in new[] { "Distances/Last", "Distances/Best", "Present/Text" })
				Ui<Text>(t, path);
			Parts.Node(t, "Distances/BestDistanceReward");
			Parts.Node(t, "Fader");
			float x = 0f;
			foreach (string path in new[] { "Settings", "Compass", "Home", "Replay", "Leaderboard", "BottomRowButtons/Vehicle", "BottomRowButtons/Costume",
				"BottomRowButtons/Share", "BottomRowButtons/GhostChallenge", "BottomRowButtons/Restart", "ShareMenu/Dialog/Options/ReplayKit",
				"ShareMenu/Dialog/Options/ToLeaderboards", "ShareMenu/Dialog/Options/ShareReplay" })
				// Side by side, as the rows lay them out for the gamepad's left and right.
				Ui<Button>(t, path).transform.position = new Vector3(x++, 0f, 0f);
			MakeDialog(t, "MissionCompletePopup");
			// The share menu and its feedback, for a recorded run.
			Parts.Add<PopupDialog>(t, "ShareMenu");
			Parts.Add<PopupDialog>(t, "ShareFeedback");

			NewReviveDialog revive = Parts.Add<NewReviveDialog>(t, "NewReviveDialog");
			revive.gameObject.SetActive(false);
			RectTransform canvas = Parts.Add<RectTransform>(hud, "Canvas");
			NativeContainer native = Ui<Image>(t, "Native").gameObject.AddComponent<NativeContainer>();
			native.canvas = canvas;
			native.rectTransform = native.GetComponent<RectTransform>();
			NewGameOverMain main = Parts.Add<NewGameOverMain>(t, "NewGameOverMain");
			main.gameObject.SetActive(false);
			main.gameObject.AddComponent<Animator>();
			Parts.Set(main, "btnDouble", Ui<Button>(main.transform, "Double"));
			Parts.Set(main, "btnContinue", Ui<Button>(main.transform, "Continue"));
			Parts.Set(main, "textCurrentDistance", Ui<Text>(main.transform, "Distance"));
			Parts.Set(main, "textHighScore", Ui<Text>(main.transform, "Best"));
			Parts.Set(main, "textCoinNum", Ui<Text>(main.transform, "Coins/Text"));
			Parts.Set(main, "native", native);
			Parts.Set(main, "buttonAnimator", Parts.Add<Animator>(main.transform, "Buttons"));

			GameOverScreen screen = screenObject.AddComponent<GameOverScreen>();
			screen.newReviveDialog = revive;
			screen.newMainDialog = main;
			screen.gBtn = Ui<Button>(t, "Ghost");
			screen.prizeBtn = Ui<Button>(t, "Prize");
			return screen;
		}

		// A run of the given length (and throw) ends in a crash and the HUD goes on to the game over
		// screen; the first round completes the mission first_round, whose popup the player closes.
		static GameOverScreen RunToGameOver(float distance, float thrown = 0f)
		{
			GameData.ResetSessionStats();
			MakeGame();
			Parts.Managers();
			// The game services of the start (BrakesGlobal.Create).
			DraranorCompassWrapper.Setup();
			Parts.Hud();
			GameObject hudObject = Parts.Inactive("HUD");
			foreach (string name in new[] { "StartScreen", "GameScreen", "CrashScreen" })
				Parts.Node(hudObject.transform, name).SetActive(false);
			GameOverScreen screen = MakeGameOverScreen(hudObject.transform);
			HUDManager hud = hudObject.AddComponent<HUDManager>();
			hudObject.SetActive(true);
			EngineLoop.Step();

			hud.GoToScreen(HUDManager.Screen.Game);
			// GameManager.StartGame starts the missions' round.
			DraranorCompass.StartRound();
			GameData.travelledDistance = distance;
			GameData.thrownDistance = thrown;
			hud.GoToScreen(HUDManager.Screen.Crashed);
			hud.GoToScreen(HUDManager.Screen.GameOver);
			EngineLoop.Run(10, null);
			// The mission's coins are saved before the player closes its popup.
			WaitForSaves();
			screen.transform.Find("MissionCompletePopup").GetComponent<PopupDialog>().Dismiss();
			EngineLoop.Run(10, null);
			return screen;
		}

		[Fact]
		public void WithNoRewardVideoGameOverOffersNoReviveAndSavesTheBestDistance()
		{
			GameData.Load();
			// A 250 m run: long enough for a revive, were a video ready.
			GameOverScreen screen = RunToGameOver(250f);

			Assert.Equal(Translation.Get("missions.missioncomplete"), screen.transform.Find("MissionCompletePopup/Dialog/Header/Text").GetComponent<Text>().text);
			Assert.False(screen.newReviveDialog.gameObject.activeSelf);
			Assert.True(screen.newMainDialog.gameObject.activeSelf);
			Assert.Equal(250f, GameData.GetTravelledDistanceMax());
			WaitForSaves();
			GameData.Load();
			Assert.Equal(250f, GameData.GetTravelledDistanceMax());
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void PresentTwoHoursAwayIsNotShownReady()
		{
			// The last present was opened 3 h 59 m 30 s ago, as the save holds it: 2 h 00 m are left.
			GameData.Load();
			GameData.SetPresentCollected();
			GameData.Save();
			WaitForSaves();
			string saveFile = Path.Combine(GameData.androidSavePath, "savegame.dat");
			byte[] save = Persist.ReadAllBytes(saveFile, true);
			System.BitConverter.GetBytes(System.DateTime.UtcNow.AddSeconds(-(4 * 3600 - 30)).Ticks).CopyTo(save, 20);
			Persist.WriteAllBytes(saveFile, save, true);
			GameData.Load();

			GameOverScreen screen = RunToGameOver(250f);

			Text present = screen.transform.Find("Present/Text").GetComponent<Text>();
			Assert.Equal(Translation.Format("gameoverscreen.tillnextpresent", 2, 0), present.text);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ARevivePicksUpAtTheRunsTravelledAndThrownDistance()
		{
			// The run is recorded, as GameManager.StartGameIntro sets it up.
			ChallengeTests.MakeReplay();
			BrakesReplayManager.SetupRecordMode();
			GameOverScreen screen = RunToGameOver(250f, 12f);
			// The rewarded video's reward, which the ad stand-in never pays.
			typeof(GameOverScreen).GetMethod("OnReviveAdShowResult", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { "Revive", 1 });

			Assert.True(GameManager.reviving);
			Assert.Equal(262f, GameData.travelledDistance);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ReviveCountsDownThreeTwoOneThenResumes()
		{
			Parts.Managers();
			TimeScaleController time = new GameObject("TimeScaleController").AddComponent<TimeScaleController>();
			GameObject hudObject = Parts.Inactive("HUD");
			foreach (string name in new[] { "StartScreen", "GameScreen" })
				Parts.Node(hudObject.transform, name).SetActive(false);
			ReviveStartScreen countdown = Parts.Add<ReviveStartScreen>(hudObject.transform, "ReviveStartScreen");
			countdown.gameObject.SetActive(false);
			countdown.text = Parts.Add<Text>(countdown.transform, "Text");
			HUDManager hud = hudObject.AddComponent<HUDManager>();
			hudObject.SetActive(true);
			EngineLoop.Step();

			int completed = 0;
			System.Action onCompleted = () => completed++;
			ReviveStartScreen.onCompleted += onCompleted;
			List<string> shown = new List<string>();
			try
			{
				// GameManager.StartGame on a revive.
				hud.GoToScreen(HUDManager.Screen.ReviveStart);
				EngineLoop.Run(300, () =>
				{
					if (shown.Count == 0 || shown[shown.Count - 1] != countdown.text.text)
						shown.Add(countdown.text.text);
					return completed > 0;
				});
			}
			finally
			{
				ReviveStartScreen.onCompleted -= onCompleted;
			}

			Assert.Equal(new[] { "", "3", "2", "1" }, shown.ToArray());
			Assert.Equal(1, completed);
			Assert.Equal(HUDManager.Screen.Game, hud.GetCurrentScreen());
			Assert.False(time.isPaused());
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void RespawnPointIsTheFurthestOnePassed()
		{
			GameManager game = MakeGame();
			Transform car = game.playerVehicle.rBody.transform;
			new GameObject("Respawn100").AddComponent<RespawnPoint>().transform.position = new Vector3(0f, 0f, 100f);
			new GameObject("Respawn200").AddComponent<RespawnPoint>().transform.position = new Vector3(0f, 0f, 200f);

			car.position = new Vector3(0f, 0f, 150f);
			EngineLoop.Step();
			Assert.Equal(100f, RespawnPoint.GetLastPosition().z);
			car.position = new Vector3(0f, 0f, 250f);
			EngineLoop.Step();
			Assert.Equal(200f, RespawnPoint.GetLastPosition().z);
			// Thrown back behind it, the car keeps the furthest point.
			car.position = new Vector3(0f, 0f, 150f);
			EngineLoop.Step();
			Assert.Equal(200f, RespawnPoint.GetLastPosition().z);
		}

		[Fact]
		public void TwoRespawnPointsPassedInOneFrameKeepTheFurther()
		{
			GameManager game = MakeGame();
			// The further point updates first.
			new GameObject("Respawn200").AddComponent<RespawnPoint>().transform.position = new Vector3(0f, 0f, 200f);
			new GameObject("Respawn100").AddComponent<RespawnPoint>().transform.position = new Vector3(0f, 0f, 100f);

			game.playerVehicle.rBody.transform.position = new Vector3(0f, 0f, 250f);
			EngineLoop.Step();
			Assert.Equal(200f, RespawnPoint.GetLastPosition().z);
		}

		// A banner system of the game over screen: its three slots, then "Banners" with a spend, a
		// promo and the given number of earn banners, all eligible, added and filled as SetupBanners does.
		static BannerSystem FillBanners(string name, int earn)
		{
			GameObject root = Parts.Inactive(name);
			for (int i = 0; i < 3; i++)
				Parts.Node(root.transform, "Slot" + i);
			List<string> ids = new List<string> { "Spend", "Promo" };
			for (int i = 0; i < earn; i++)
				ids.Add("Earn" + i);
			foreach (string id in ids)
			{
				Parts.Add<Button>(root.transform, "Banners/" + id);
				Parts.Add<Text>(root.transform, "Banners/" + id + "/OnAppear/Text");
			}
			BannerSystem banners = root.AddComponent<BannerSystem>();
			root.SetActive(true);
			banners.AddBanner(BannerSystem.BannerType.Spend, "Spend", null, null);
			banners.AddBanner(BannerSystem.BannerType.Promo, "Promo", null, null);
			for (int i = 0; i < earn; i++)
				banners.AddBanner(BannerSystem.BannerType.Earn, "Earn" + i, null, null);
			banners.FillComplete();
			return banners;
		}

		[Fact]
		public void ASecondBannerSystemWithFewerEarnBannersFillsItsSlots()
		{
			Parts.Managers();
			// The first fill leaves the static earn group at its second banner.
			FillBanners("FirstBanners", 2);
			BannerSystem second = FillBanners("SecondBanners", 1);

			EngineLoop.Run(30, null);
			Assert.Equal("Earn0", second.transform.Find("Slot0").GetChild(0).name);
			Assert.Equal("Spend", second.transform.Find("Slot1").GetChild(0).name);
			Assert.Equal("Promo", second.transform.Find("Slot2").GetChild(0).name);
			Assert.Empty(log.exceptions);
		}
	}
}
