// Prizes and gifts: CoinPresentScreen opens the present for its coins and starts the present timer, GameData names the eligible prizes the prize screen draws from, and with nothing left to win GiftScreen counts the season's present as given.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class PrizeTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();
		public override void Dispose()
		{
			log.Dispose();
			GameManager.instance = null;
			Seasons.usingPresents = false;
			base.Dispose();
		}

		[Fact]
		public void FirstPresentPaysHundredCoinsAndStartsTheTimer()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			Assert.Equal(TimeSpan.Zero, GameData.TimeToNextPresent());
			Parts.Managers();
			Parts.Hud();
			GameManager.instance = Parts.Inactive("GameManager").AddComponent<GameManager>();
			GameManager.instance.playerVehicle = Parts.Inactive("Car").AddComponent<Vehicle>();
			EngineLoop.Step();

			// The present's prefab: its opening animation calls OpenPresent on the screen.
			GameObject present = Parts.Node(Parts.Inactive("Prefabs").transform, "Present");
			present.AddComponent<Animator>();
			Parts.Add<AE_SendMessage>(present.transform, "Lid").message = "OpenPresent";
			CoinPresentScreen screen = Parts.Inactive("CoinPresentScreen").AddComponent<CoinPresentScreen>();
			Transform t = screen.transform;
			screen.coinPresentObj = present;
			screen.backButton = Parts.Add<Button>(t, "Collect");
			screen.btnWatchVideo = Parts.Add<Button>(t, "WatchVideo");
			screen.fullScreenSizeButton = Parts.Add<Button>(t, "FullScreen");
			screen.fullScreenSizeButton.onClick.AddListener(screen.OnButtonFullScreenClicked);
			Parts.Node(t, "RewardBanner");
			Parts.Add<Button>(t, "PrizeBanner/Root/Button");
			Parts.Node(t, "BlingPoint");
			Parts.Add<OscillatingMover>(t, "Coin");
			Text amount = Parts.Add<Text>(t, "Coin/Text");
			screen.gameObject.SetActive(true);

			screen.fullScreenSizeButton.onClick.Invoke();
			Assert.False(screen.fullScreenSizeButton.gameObject.activeSelf);
			GameObject.Find("Present(Clone)/Lid").GetComponent<AE_SendMessage>().Send();
			Assert.Equal("100", amount.text);
			// No video to double it: the present is collected as it is.
			Assert.False(screen.btnWatchVideo.gameObject.activeSelf);
			screen.backButton.onClick.Invoke();

			Assert.Equal(100, GameData.GetTotalCoinCount());
			Assert.Equal(1, GameData.GetPresentsCollected());
			Assert.InRange(GameData.TimeToNextPresent(), TimeSpan.FromHours(6) - TimeSpan.FromMinutes(1), TimeSpan.FromHours(6));
			Parts.LandCoins();
			Assert.True(screen.fullScreenSizeButton.gameObject.activeSelf);
			Assert.Equal("100", CommonScreen.instance.coinsLabel.text);
			WaitForSaves();
			Assert.True(GameData.Load());
			Assert.True(GameData.GetPresentsCollected() == 1 && GameData.GetTotalCoinCount() == 100);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void EligiblePrizesLeaveOutDefaultSpecialOwnedAndChosenOnes()
		{
			GameData.Load();
			// Vehicle 0 is the default and 3 is special; costumes 0 and 1 are the defaults.
			Assert.Equal(new[] { 1, 2 }, Array.ConvertAll(GameData.GetEligiblePrizeCars(), v => v.index));
			Assert.Equal(new[] { 2, 3, 4 }, Array.ConvertAll(GameData.GetEligiblePrizeCostumes(), c => c.index));

			GameData.SetVehicleUnlocked(1);
			GameData.ActivateTrial(2);
			GameData.SetCostumeUnlocked(3);
			GameData.SetCostumeUnlocked(2);
			GameData.SetCostume(0, 2);
			Assert.Empty(GameData.GetEligiblePrizeCars());
			Assert.Equal(new[] { 4 }, Array.ConvertAll(GameData.GetEligiblePrizeCostumes(), c => c.index));
		}

		[Fact]
		public void WithEveryPrizeWonTheSeasonsGiftIsCountedAndTheGameOverFollows()
		{
			// Every vehicle and costume but the defaults already won.
			GameData.Load();
			for (int i = 1; i < VehicleInfoSet.instance.data.Length; i++)
				GameData.SetVehicleUnlocked(i);
			for (int i = 2; i < CostumeInfoSet.instance.data.Length; i++)
				GameData.SetCostumeUnlocked(i);
			Parts.Managers();
			Parts.Hud();
			GameObject hudObject = Parts.Inactive("HUD");
			foreach (string name in new[] { "StartScreen", "GameOverScreen" })
				Parts.Node(hudObject.transform, name).SetActive(false);
			// The gift screen and the gift scene it spawns.
			GiftScreen gift = Parts.Add<GiftScreen>(hudObject.transform, "GiftCollectScreen");
			gift.gameObject.SetActive(false);
			Parts.Add<Text>(gift.transform, "ResultBanner/Text");
			foreach (string name in new[] { "Accept", "Back", "OpenGift" })
				Parts.Add<Button>(gift.transform, name);
			Parts.Node(gift.transform, "GreetingsBanner");
			Transform prefabs = Parts.Inactive("Prefabs").transform;
			Parts.Add<AE_SendMessage>(prefabs, "Gift/Present").gameObject.AddComponent<Animator>();
			Parts.Add<Camera>(prefabs, "Gift/Camera");
			gift.giftUIObj = Parts.Node(prefabs, "Gift");
			HUDManager hud = hudObject.AddComponent<HUDManager>();
			hudObject.SetActive(true);
			EngineLoop.Step();

			// The season's present comes after the run; with nothing left to win it counts as given.
			Seasons.usingPresents = true;
			hud.GoToEndScreen();
			EngineLoop.Run(30, null);
			Assert.Equal(HUDManager.Screen.GameOver, hud.GetCurrentScreen());
			Assert.Equal(1, GameData.GetPresentsForSeasonCollected());
			Assert.Empty(log.exceptions);
		}
	}
}
