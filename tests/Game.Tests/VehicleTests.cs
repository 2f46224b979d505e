// Buy and try vehicles: VehicleScreen sells a vehicle for coins through the PurchaseDialog, and VehicleTrialScreen picks a vehicle to try.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Runs vehicle purchase and trial scenarios against the garage canvas built in code; each test
	/// ends by asserting that the shared exception log stayed empty.
	/// </summary>
	public class VehicleTests : EngineTest
	{
		/// <summary>
		/// Collects exceptions raised while a test runs; each test asserts it is empty, and Dispose
		/// releases it before the engine teardown.
		/// </summary>
		readonly ExceptionLog log = new ExceptionLog();
		/// <summary>
		/// The vehicle index bought in these tests; the purchase test's balance going from 2500 to
		/// 500 shows its price is 2000 coins.
		/// </summary>
		const int PIG = 3;

		public override void Dispose()
		{
			log.Dispose();
			// Resets the static that OpenGarage sets, so a later test cannot open the garage on
			// this test's vehicle.
			VehicleScreen.showThisVehicle = -1;
			base.Dispose();
		}

		/// <summary>
		/// The purchase dialog of the garage and costume scenes; its coin button answers 1, as the
		/// scene wires it.
		/// </summary>
		internal static Button MakePurchaseDialog(Transform canvas)
		{
			Transform dialog = Parts.Node(canvas, "PurchaseDialog").transform;
			PopupDialog popup = dialog.gameObject.AddComponent<PopupDialog>();
			dialog.gameObject.AddComponent<PurchaseDialog>();
			Parts.Add<Text>(dialog, "Dialog/Header/ItemName");
			Button coinButton = Parts.Add<Button>(dialog, "Dialog/CoinPurchase/Button");
			coinButton.onClick.AddListener(() => popup.DismissWithResult(1));
			Parts.Add<Text>(dialog, "Dialog/CoinPurchase/Button/Text");
			Parts.Add<Text>(dialog, "Dialog/CoinPurchase/YourCoins/Coins/Text");
			Parts.Node(dialog, "Dialog/Or");
			Parts.Add<Text>(dialog, "Dialog/CashPurchase/Button/Text");
			// Hidden at build time, so the dialog is not showing when OpenGarage activates the
			// canvas.
			dialog.gameObject.SetActive(false);
			// Built inactive and parented with worldPositionStays false, so it keeps its local
			// layout under the canvas.
			Parts.Inactive("PackScreen").AddComponent<PackScreen>().transform.SetParent(canvas, false);
			Parts.Add<AllPacksScreen>(canvas, "AllPacksScreen");
			return coinButton;
		}

		/// <summary>
		/// The garage scene's canvas: the vehicle screen with the children it looks up, opened on a
		/// vehicle and faded in.
		/// </summary>
		static VehicleScreen OpenGarage(int vehicle, out Button coinButton)
		{
			Parts.Managers();
			// The canvas stays inactive while it is filled, so Awake on its components runs only
			// at activation, after every looked-up child exists.
			Transform canvas = Parts.Inactive("Canvas").transform;
			coinButton = MakePurchaseDialog(canvas);
			Transform s = Parts.Node(canvas, "VehicleScreen").transform;
			foreach (string path in new[] { "ThemeNote/BG/Text", "SpecialWindow/Coins/Text", "CarName", "Order", "TransactionStatus/Text", "PackWindow/Text" })
				Parts.Add<Text>(s, path);
			Parts.Add<Image>(s, "ThemeNote/BG/Icon");
			Parts.Add<Image>(s, "CarNameBG");
			Parts.Add<CopyTransform>(s, "SelectionHighlight");
			foreach (string path in new[] { "Back", "Next", "Previous", "Use", "Buy", "TrialBanner/Button", "PackWindow/Button" })
				Parts.Add<Button>(s, path);
			Parts.Add<Text>(s, "Buy/Price");
			foreach (string path in new[] { "StandardButton", "PremiumButton", "SpecialButton", "MycarsButton" })
			{
				Parts.Add<Button>(s, path);
				Parts.Add<Image>(s, path);
				Parts.Add<SelectionCategoryContainer>(s, path);
			}
			Parts.Node(s, "TrialNote");
			Parts.Node(s, "AvailabilityNote");
			VehicleScreen screen = s.gameObject.AddComponent<VehicleScreen>();
			screen.noIAP_TrialBtn = Parts.Add<Button>(s, "TrialButton");
			screen.noAds = Parts.Node(s, "NoAds");
			screen.hasAds = Parts.Node(s, "HasAds");
			screen.forcedCostumeManager = Parts.Add<VehicleForcedCostumePreview>(canvas, "DriverPreview");
			foreach (string doll in new[] { "DollMale", "DollFemale" })
				Parts.Add<PlayerCostume>(screen.forcedCostumeManager.transform, doll).gameObject.SetActive(false);

			// Must be set before activation, because the screen reads it when it starts.
			VehicleScreen.showThisVehicle = vehicle;
			canvas.gameObject.SetActive(true);
			// Thirty frames let the screen start and finish fading in before the test clicks
			// anything.
			EngineLoop.Run(30, null);
			return screen;
		}

		static Button Find(VehicleScreen screen, string path)
		{
			// Throws a NullReferenceException if the path is missing, because Transform.Find
			// returns null.
			return screen.transform.Find(path).GetComponent<Button>();
		}

		[Fact]
		public void VehicleBoughtWithEnoughCoinsIsUnlockedAndChargedAndSaved()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			GameData.AddPresentCoins(2500);
			Button coinButton;
			VehicleScreen screen = OpenGarage(PIG, out coinButton);
			Button buy = Find(screen, "Buy");
			Assert.True(buy.gameObject.activeSelf);
			Assert.True(buy.interactable);

			buy.onClick.Invoke();
			Assert.True(coinButton.interactable);
			coinButton.onClick.Invoke();
			// Buy is disabled as soon as the coin button is clicked, before any frames run.
			Assert.False(buy.interactable);
			// The purchase completes over the following frames; 200 is enough for the result text
			// and the Use button to appear.
			EngineLoop.Run(200, null);

			Assert.True(GameData.GetVehicleAvailable(PIG));
			Assert.Equal(500, GameData.GetTotalCoinCount());
			Assert.Equal(Translation.Get("iap.purchasesuccessful"), screen.transform.Find("TransactionStatus/Text").GetComponent<Text>().text);
			Assert.True(Find(screen, "Use").gameObject.activeSelf);
			// Reloading after the saves finish shows that the unlock and the new balance were
			// written, not just held in memory.
			WaitForSaves();
			Assert.True(GameData.Load());
			Assert.True(GameData.GetVehicleAvailable(PIG) && GameData.GetTotalCoinCount() == 500);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void VehicleIsNotSoldForTooFewCoins()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			// One coin short of the 2000 price, so the dialog's coin button opens disabled.
			GameData.AddPresentCoins(1999);
			Button coinButton;
			VehicleScreen screen = OpenGarage(PIG, out coinButton);
			Find(screen, "Buy").onClick.Invoke();
			Assert.False(coinButton.interactable);
			// Dismissed without a result, so no purchase is attempted.
			coinButton.GetComponentInParent<PopupDialog>().Dismiss();

			// The balance when the purchase completes decides: enough at the click, then spent.
			GameData.AddPresentCoins(1);
			Find(screen, "Buy").onClick.Invoke();
			coinButton.onClick.Invoke();
			// Spent after the click but before any frames run: 2000 - 500 leaves 1500, below the
			// price when the purchase completes, so it is refused and the 1500 remains.
			GameData.SpendCoinsOnPrize(500);
			EngineLoop.Run(200, null);
			Assert.False(GameData.GetVehicleAvailable(PIG));
			Assert.Equal(1500, GameData.GetTotalCoinCount());
			Assert.Equal(Translation.Get("coinsforcars.notenough"), screen.transform.Find("TransactionStatus/Text").GetComponent<Text>().text);
			Assert.True(Find(screen, "Buy").interactable);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void TrialIsOfferedForALockedEverydayVehicleOnly()
		{
			GameData.Load();
			// Locked: 1 and 2; 3 is special.
			Assert.True(VehicleTrialScreen.SetupTrialOffer());
			GameData.SetVehicleUnlocked(1);
			Assert.True(VehicleTrialScreen.SetupTrialOffer());
			GameData.SetVehicleUnlocked(2);
			// With 1 and 2 unlocked, no locked vehicle is left that a trial could be offered for.
			Assert.False(VehicleTrialScreen.SetupTrialOffer());

			// The trial's runs are used up; the garage opens on the trial vehicle, and a remote's
			// navigation starts on Buy since it is not owned.
			GameData.ActivateTrial(PIG);
			GameData.ApplySessionStats();
			GameData.ApplySessionStats();
			BrakesGlobal.Create();
			Button coinButton;
			// Index 0 is passed, yet the assertion shows the screen on the trial vehicle.
			VehicleScreen screen = OpenGarage(0, out coinButton);
			UnityEngine.EventSystems.EventSystem.current.gameObject.AddComponent<DraranorStandaloneInputModule>();
			// The remote's joystick name and a Menu key press are what make the screen pick a
			// starting selection for the assertion.
			Input.SetJoystickNames("Android TV Remote");
			InputTests.Press(KeyCode.Menu);
			Assert.Same(Find(screen, "Buy").gameObject, Gamepad.GetCurrentlySelected());
			Assert.Empty(log.exceptions);
		}
	}
}
