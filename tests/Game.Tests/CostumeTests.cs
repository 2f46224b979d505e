// Buy and try costumes: CostumeScreen sells a costume for coins through the PurchaseDialog, by the price CostumeItemInfo sets.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class CostumeTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();
		const int PHIL_RACER = 2;

		public override void Dispose()
		{
			log.Dispose();
			CostumeScreen.showThisCostume = -1;
			base.Dispose();
		}

		/// <summary>
		/// The costume scene: the two dolls, the effect previews and the canvas with the costume
		/// screen and the purchase dialog, opened on a costume.
		/// </summary>
		static CostumeScreen OpenWardrobe(int costume, out Button coinButton)
		{
			Parts.Managers();
			new GameObject("DollMale").AddComponent<Animator>();
			new GameObject("DollFemale").AddComponent<Animator>();
			new GameObject("CrashEffectsPreview");
			new GameObject("ObjectTrailPreview");
			Transform canvas = Parts.Inactive("Canvas").transform;
			coinButton = VehicleTests.MakePurchaseDialog(canvas);
			Transform s = Parts.Node(canvas, "CostumeScreen").transform;
			foreach (string path in new[] { "CostumeName", "CostumeName/Order", "TransactionStatus/Text", "SpecialWindow/CoinTab/Coins", "Coins/Text", "PackWindow/Text" })
				Parts.Add<Text>(s, path);
			Parts.Add<Image>(s, "Gradient");
			foreach (string path in new[] { "Back", "Use", "BodyNext", "BodyPrevious", "Buy", "PackWindow/Button" })
				Parts.Add<Button>(s, path);
			Parts.Add<Text>(s, "Buy/Price");
			foreach (string path in new[] { "ToMale", "ToFemale", "ToOwned" })
			{
				Parts.Add<Button>(s, path);
				Parts.Add<Image>(s, path);
				Parts.Add<SelectionCategoryContainer>(s, path);
			}
			Parts.Add<CopyTransform>(s, "SelectionHighlight");
			Parts.Add<CostumeSpecialEffectsWindow>(s, "Effects");
			Parts.Node(s, "AvailabilityNote");
			CostumeScreen screen = s.gameObject.AddComponent<CostumeScreen>();
			screen.noIAP_TrialBtn = Parts.Add<Button>(s, "TrialButton");
			screen.noAds = Parts.Node(s, "NoAds");
			screen.hasAds = Parts.Node(s, "HasAds");
			// The costume models are prefabs, which do not ship: the dolls already wear the costume
			// shown, so the screen keeps them.
			Parts.Set(screen, "currentCostume", costume);

			CostumeScreen.showThisCostume = costume;
			canvas.gameObject.SetActive(true);
			EngineLoop.Run(30, null);
			return screen;
		}

		static Button Find(CostumeScreen screen, string path)
		{
			return screen.transform.Find(path).GetComponent<Button>();
		}

		[Fact]
		public void CostumeBoughtWithEnoughCoinsIsUnlockedAndChargedAndSaved()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			GameData.AddPresentCoins(150);
			Button coinButton;
			CostumeScreen screen = OpenWardrobe(PHIL_RACER, out coinButton);
			Button buy = Find(screen, "Buy");
			Assert.True(buy.gameObject.activeSelf);

			buy.onClick.Invoke();
			Assert.True(coinButton.interactable);
			coinButton.onClick.Invoke();
			EngineLoop.Run(200, null);

			Assert.True(GameData.GetCostumeAvailable(PHIL_RACER));
			Assert.Equal(50, GameData.GetTotalCoinCount());
			Assert.True(Find(screen, "Use").gameObject.activeSelf);
			Assert.False(buy.gameObject.activeSelf);
			WaitForSaves();
			Assert.True(GameData.Load());
			Assert.True(GameData.GetCostumeAvailable(PHIL_RACER) && GameData.GetTotalCoinCount() == 50);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ADriverWithEveryCostumeOwnedLeavesTheOtherDriversTabOnItsFirstCostume()
		{
			GameData.Load();
			foreach (int costume in CostumeInfoSet.instance.driverSet[0])
				GameData.SetCostumeUnlocked(costume);
			Button coinButton;
			CostumeScreen screen = OpenWardrobe(0, out coinButton);
			// Anita's racer is her only costume for sale; the doll already wears it.
			Parts.Set(screen, "currentCostume", 3);

			Find(screen, "ToFemale").onClick.Invoke();
			Assert.Equal(CostumeInfoSet.instance.data[3].label, screen.transform.Find("CostumeName").GetComponent<Text>().text);
			Assert.Equal("1/1", screen.transform.Find("CostumeName/Order").GetComponent<Text>().text);
			Find(screen, "Buy").onClick.Invoke();
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void CostumeIsNotSoldForTooFewCoinsNorWithoutACoinPrice()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			GameData.AddPresentCoins(99);
			Button coinButton;
			CostumeScreen screen = OpenWardrobe(PHIL_RACER, out coinButton);
			Find(screen, "Buy").onClick.Invoke();
			Assert.False(coinButton.interactable);
			coinButton.GetComponentInParent<PopupDialog>().Dismiss();

			// Enough at the click, spent before the purchase completes.
			GameData.AddPresentCoins(1);
			Find(screen, "Buy").onClick.Invoke();
			coinButton.onClick.Invoke();
			GameData.SpendCoinsOnPrize(50);
			EngineLoop.Run(200, null);
			Assert.False(GameData.GetCostumeAvailable(PHIL_RACER));
			Assert.Equal(50, GameData.GetTotalCoinCount());
			Assert.Equal("Not enough coins", screen.transform.Find("TransactionStatus/Text").GetComponent<Text>().text);

			// A premium costume costs 400 and, with no override, is not sold for coins.
			CostumeItemInfo knight = CostumeInfoSet.instance.data[4];
			Assert.Equal(400, knight.GetCoinsCost());
			Assert.False(knight.GetCanPurchaseWithCoins());
			Assert.Empty(log.exceptions);
		}
	}
}
