// Job 11, prizes and gifts: CoinPresentScreen opens the present for its coins and starts the present timer, and GameData names the eligible prizes the prize screen draws from.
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
	}
}
