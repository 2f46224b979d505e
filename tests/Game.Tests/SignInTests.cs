// Daily sign-in rewards: the HUD opens the sign board a day after the last sign-in, and SignBoardManager pays the reward of the streak day and carries the streak on.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class SignInTests : EngineTest
	{
		/// <summary>
		/// Set by each MakeHud call, so after a second call they refer to the newest board.
		/// </summary>
		Button signButton;
		GameObject[] items;
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			base.Dispose();
		}

		// The HUD as the Main scene holds it: the start screen and the sign board (seven day slots, the
		// sign button), and the coin blinger the reward coins fly from.
		HUDManager MakeHud()
		{
			GameData.Load();
			GameObject blinger = new GameObject("CoinBlinger");
			blinger.AddComponent<RectTransform>();
			blinger.AddComponent<Canvas>();
			// A prefab is no scene object: the coin template waits under an inactive holder.
			GameObject coin = Parts.Child(Parts.Child(null, "Prefabs", false).transform, "BlingCoin", true);
			coin.AddComponent<BlingCoin>();
			CoinBlinger coinBlinger = blinger.AddComponent<CoinBlinger>();
			coinBlinger.blingCoin = coin;
			coinBlinger.textAddedCoin = Parts.Child(blinger.transform, "AddedCoins", true).AddComponent<Text>();
			CommonScreen common = new GameObject("CommonScreen").AddComponent<CommonScreen>();
			common.coinsObject = Parts.Child(common.transform, "Coins", true);
			common.coinsLabel = common.coinsObject.AddComponent<Text>();
			common.distanceLabel = Parts.Child(common.transform, "Distance", true).AddComponent<Text>();
			common.feedbackText = Parts.Child(common.transform, "Feedback", true).AddComponent<Text>();
			common.crashEffectIcon = Parts.Child(common.transform, "CrashEffect", true).AddComponent<Image>();
			common.crashEffectTimer = Parts.Child(common.transform, "CrashEffectTimer", true).AddComponent<Image>();

			// The HUD is built inactive, so HUDManager and SignBoardManager do not wake until
			// everything under them is in place and the HUD is switched on below.
			GameObject hud = new GameObject("HUD");
			hud.SetActive(false);
			Parts.Child(hud.transform, "StartScreen", false);
			GameObject screen = Parts.Child(hud.transform, "SignBoardScreen", false);
			SignBoardManager board = screen.AddComponent<SignBoardManager>();
			SignBoardConfig config = new SignBoardConfig();
			config.signBoardItems = new SignBoardItem[7];
			// Day slot i pays 10 * (i + 1) gold, so a streak of 2 signs in on slot 2 for 30 coins.
			for (int i = 0; i < 7; i++)
				config.signBoardItems[i] = new SignBoardItem { index = i, type = SignBoardRewardType.Gold, quantity = 10 * (i + 1) };
			items = new GameObject[7];
			for (int i = 0; i < 7; i++)
			{
				// Each slot holds a hidden Check, a Bg with a hidden Mask, and a hidden Light; the
				// board turns these on to show signed days and today's slot.
				items[i] = Parts.Child(screen.transform, "Day" + i, true);
				Parts.Child(items[i].transform, "Check", false);
				Parts.Child(Parts.Child(items[i].transform, "Bg", true).transform, "Mask", false);
				Parts.Child(items[i].transform, "Light", false);
			}
			signButton = Parts.Child(screen.transform, "Sign", true).AddComponent<Button>();
			// The board gets its config, slots, sign button and animator before the HUD is
			// switched on.
			Parts.Set(board, "configs", config);
			Parts.Set(board, "allItems", items);
			Parts.Set(board, "btnSign", signButton);
			Parts.Set(board, "animator", screen.AddComponent<Animator>());
			HUDManager manager = hud.AddComponent<HUDManager>();
			hud.SetActive(true);
			return manager;
		}

		/// <summary>
		/// activeSelf ignores the parents, so a part counts as shown even when its slot or screen
		/// is inactive.
		/// </summary>
		static bool Shown(GameObject item, string part)
		{
			return item.transform.Find(part).gameObject.activeSelf;
		}

		[Fact]
		public void SigningInTheDayAfterPaysTheStreakDayAndCarriesTheStreakOn()
		{
			AppsflyerManager.GamePlayed = 4;
			// Last signed yesterday with a streak of 2: slots 0 and 1 show their check, slot 2 is
			// lit, and signing pays 30 and raises the streak to 3.
			SignBoardManager.LastSignDay = DateTime.Today.AddDays(-1);
			SignBoardManager.ConsecutiveSignDay = 2;
			HUDManager hud = MakeHud();
			EngineLoop.Step();

			Assert.Equal(HUDManager.Screen.SignBoard, hud.GetCurrentScreen());
			Assert.True(Shown(items[0], "Check") && Shown(items[1], "Check") && !Shown(items[2], "Check"));
			Assert.True(Shown(items[2], "Light"));

			int coins = GameData.GetTotalCoinCount();
			signButton.onClick.Invoke();
			Assert.Equal(coins + 30, GameData.GetTotalCoinCount());
			Assert.Equal(3, SignBoardManager.ConsecutiveSignDay);
			Assert.Equal(DateTime.Today, SignBoardManager.LastSignDay);
			// After paying, the button stays off for the rest of the day.
			Assert.False(signButton.interactable);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void AMissedDayRestartsTheStreakAndTheSeventhDayWraps()
		{
			AppsflyerManager.GamePlayed = 4;
			// Two days since the last sign-in breaks the streak: 5 drops to 0 and slot 0 is lit.
			SignBoardManager.LastSignDay = DateTime.Today.AddDays(-2);
			SignBoardManager.ConsecutiveSignDay = 5;
			MakeHud();
			EngineLoop.Step();
			Assert.Equal(0, SignBoardManager.ConsecutiveSignDay);
			Assert.True(Shown(items[0], "Light"));

			// Signed in today already: the HUD opens the start screen instead.
			SignBoardManager.ConsecutiveSignDay = 6;
			signButton.onClick.Invoke();
			Assert.Equal(0, SignBoardManager.ConsecutiveSignDay);
			EngineLoop.Reset();
			// The sign above set LastSignDay to today, so a fresh HUD skips the sign board.
			HUDManager hud = MakeHud();
			EngineLoop.Step();
			Assert.Equal(HUDManager.Screen.Start, hud.GetCurrentScreen());
		}
	}
}
