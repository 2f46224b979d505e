/*
 * Keeps one player's saved progress in a single private instance reached only through static
 * accessors, alongside static per-run counters and purchase state that are not written to the save
 * file. Unlocked and purchased costumes and vehicles are bitsets in which index >> 3 picks the
 * byte and index & 7 picks the bit. Load must run before any accessor that reads the instance. At
 * the end of a run, ApplySessionStats folds the static counters into the saved totals and moves
 * the trial countdowns on. Save and Load go through Persist, and Load_v_0_X also reads older save
 * layouts by their minor version.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class GameData {
	/// <summary>
	/// GetFlag(None) is always true, because x &amp; 0 == 0 for any flags value.
	/// </summary>
	[Flags()] public enum GameFlag : uint {
		None = 0b00000000_00000000_00000000_00000000,
	}

	/// <summary>
	/// Stays null until Load runs, so any accessor that reads it before then throws
	/// NullReferenceException.
	/// </summary>
	private static GameData current = null;

	public const int DEFAULT_DRIVER = 0;
	public const int DRIVER_COUNT = 2;

	public const int DEFAULT_COSTUME_PHIL = 0;
	public const int DEFAULT_COSTUME_ANITA = 1;

	/// <summary>
	/// Filled only by ApplyNonConsumable and never saved, so it holds only the purchases applied
	/// since startup. Using COSTUME_BYTES before its declaration is fine because a const is a
	/// compile-time value.
	/// </summary>
	private static byte[] costumesIAP = new byte[COSTUME_BYTES];

	/// <summary>
	/// 16 bytes give 128 bits, so costume indices 0..127 fit.
	/// </summary>
	private const int COSTUME_BYTES = 2 * 8;

	public const int DEFAULT_VEHICLE = 0;

	private static byte[] vehiclesIAP = new byte[VEHICLE_BYTES];

	/// <summary>
	/// 16 bytes give 128 bits; for example, vehicle 125 is byte 15, bit 5.
	/// </summary>
	private const int VEHICLE_BYTES = 16;

	private static bool adsRemoved = false;

	private uint flags;

	private int prizesCollected;
	private int presentsCollected;
	/// <summary>
	/// Overwritten by every load; it keeps the construction time only in a fresh save.
	/// </summary>
	private DateTime presentLastAwardedTime = DateTime.UtcNow;
	private const double PRESENT_INTERVAL_HOURS = 6;

	private int presentsForSeasonCollected;
	/// <summary>
	/// Saves older than minor 11 do not store this, so it keeps the construction time and a count
	/// of 0.
	/// </summary>
	private DateTime presentForSeasonLastAwardedTime = DateTime.UtcNow;

	private int trialsUsed;
    /// <summary>
    /// ApplySessionStats lowers this by one after each non-trial run. IsTrialAvailable needs it to
    /// be 0 or less.
    /// </summary>
    private int trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL_INITIAL;
    private const int TRIAL_OFFER_INTERVAL_INITIAL = 5;
	private const int TRIAL_OFFER_INTERVAL = 5;
	private const int TRIAL_RUNS = 2;
	private const int INITIAL_TRIAL_GAME_INTERVAL = 3;
	private const int TRIAL_TIME_INTERVAL = 5 * 60; //5 minutes



	private int trialRunsRemaining;
	/// <summary>
	/// -1 means there is no trial vehicle. IsTrialComplete tests for &gt;= 0.
	/// </summary>
	private int trialVehicleIndex = -1;

	private int coinsSpentPrizes;
	private int coinsSpentProducts;

	private int coinsCollectedTotal;
	private int coinsByAd;
	private int coinsByPresent;
	private int coinsByMission;
	private int coinsfromcarsforcoins;

	private int driverIndex;
	private int vehicleIndex;
	private byte[] vehiclesUnlocked;
	private int[] costumeIndex;
	private byte[] costumesUnlocked;

	private float travelledDistanceMax;
	private float travelledDistanceTotal;
	private float thrownDistanceMax;
	private float thrownDistanceTotal;
	private float thrownHeightMax;
	private int carFlipsMax;
	private int carFlipsTotal;
	private int treesHitTotal;

	/// <summary>
	/// Counters for the current run only. They are not saved; ResetSessionStats zeroes them, and
	/// ApplySessionStats zeroes coinsCollected.
	/// </summary>
	public static float travelledDistance;
	public static float thrownDistance;
	public static float thrownHeight;
	public static int carFlips;
	public static int treesHit;
	public static int coinsCollected;

	/// <summary>
	/// Set only when the matching vehicle purchase is applied, and never saved, so it must be
	/// re-derived from purchases after each startup.
	/// </summary>
	public static bool piggybankOwned = false;
	public const int PIGGYBANK_VEHICLE = 51;
	private const int SKYLINE_MOD_VEHICLE = 76;
	private const int PEWDIEPIE_COSTUME = 45;
	private const int DAN_TDM_COSTUME = 66;
	private const int SEPTIC_COSTUME = 77;
	public const int HEARSE_VEHICLE = 90;
	public const int CHRISTMAS_VEHICLE = 95;
	public const int PACECAR_VEHICLE = 110; //NASCAR Celebration
	public const int CHINA_VEHICLE = 125; //LunarNewYear
	public const int CHINA_PHIL = 98; //LunarNewYear
	public const int CHINA_ANITA = 97; //LunarNewYear
	public const int JAPAN_VEHICLE = 116;

	public const int PUMPKIN_HEAD_COSTUME = 81;
	public const int DRAGULA_VEHICLE = 90;

	public const int HALLOWEEN_2_COSTUME = 81;
	public const int SANTA_COSTUME_M = 84;
	public const int SANTA_COSTUME_F = 85;
	public const int PIT_CREW_COSTUME = 92;
	public const int SKATER_COSTUME = 96;
	public const int SKATER_VEHICLE = 121;
	public const int JAPAN_COSTUME = 95;

	public const string UNLOCK_ADS_PRODUCT_ID = "brakes.removeads";

	/// <summary>
	/// A fresh save has only vehicle 0 unlocked, and costumes 0 and 1 selected and unlocked. Index
	/// 0 maps to byte 0 bit 0 and index 1 to byte 0 bit 1, so costumesUnlocked[0] ends as 0b11.
	/// </summary>
	private GameData() {
		vehiclesUnlocked = new byte[VEHICLE_BYTES];
		for (int i = 0; i < VEHICLE_BYTES; ++i) vehiclesUnlocked[i] = 0b0000_0000;
		vehiclesUnlocked[0] |= 0b0000_0001;

		costumeIndex = new int[] { DEFAULT_COSTUME_PHIL, DEFAULT_COSTUME_ANITA };

		costumesUnlocked = new byte[COSTUME_BYTES];
		for (int i = 0; i < COSTUME_BYTES; ++i) costumesUnlocked[i] = 0b0000_0000;
		for (int i = 0; i < DRIVER_COUNT; ++i) {
			int index = costumeIndex[i];
			costumesUnlocked[index >> 3] |= (byte)(1 << (index & 0b111));
		}
	}

	/// <summary>
	/// True only when every bit of flag is set, not when just one of them is.
	/// </summary>
	public static bool GetFlag(GameFlag flag)
	{
		return (current.flags & (uint)flag) == (uint)flag;
	}

	public static void SetFlag(GameFlag flag)
	{
		current.flags |= (uint)flag;
	}
	public static void ClearFlag(GameFlag flag)
	{
		current.flags &= ~(uint)flag;
	}
	public static void SetFlag(GameFlag flag, bool state)
	{
		if (state) SetFlag(flag);
		else ClearFlag(flag);
	}

	public static bool HasPaidToRemoveAds()
	{
		return adsRemoved;
	}

	public static void SetDriver(int index) {
		current.driverIndex = index;
	}

	public static int GetDriver() {
		return current.driverIndex;
	}

	/// <summary>
	/// For example, index 19 gives byte 2 and mask 1 &lt;&lt; 3. An index of 128 or more, or a
	/// negative one, throws IndexOutOfRangeException.
	/// </summary>
	public static void SetCostumeUnlocked(int index) {
		current.costumesUnlocked[index >> 3] |= (byte)(1 << (index & 0b111));
	}

	public static bool GetCostumeUnlocked(int index) {
		// The shift binds tighter than &, so this reads (byte >> bit) & 1.
		return (current.costumesUnlocked[index >> 3] >> (index & 0b111) & 0b1) != 0;
	}

	public static bool GetCostumePurchased(int index) {
		return (costumesIAP[index >> 3] >> (index & 0b111) & 0b1) != 0;
	}

	public static void SetCostumePromo(int index) {
		costumePromo = index;
	}

	public static int GetCostumePromo() {
		return costumePromo;
	}

	private static bool IsCostumeFree(int index) {
		return false;
	}

	/// <summary>
	/// IsCostumeFree returns false for every index, so a costume counts as available only through
	/// its unlock or purchase bit.
	/// </summary>
	public static bool GetCostumeAvailable(int index) {
		return GetCostumeUnlocked(index) || GetCostumePurchased(index) || IsCostumeFree(index);
	}

	public static void SetCostume(int driver, int index) {
		current.costumeIndex[driver] = index;
	}

	public static int GetCostume(int driver) {
		// Repairs a selection that is no longer available by falling back to the default for that
		// driver: driver 0 gets costume 0, and any other driver gets costume 1. The change is held
		// in memory and is not saved here.
		if (!GetCostumeAvailable(current.costumeIndex[driver])) SetCostume(driver, driver == 0 ? DEFAULT_COSTUME_PHIL : DEFAULT_COSTUME_ANITA);
		return current.costumeIndex[driver];
	}

	/// <summary>
	/// ORs all bytes together, so the result is nonzero as soon as any bit is set.
	/// </summary>
	public static bool HasInAppPurchasedAnyCostume() {
		byte sum = 0;
		foreach (byte b in costumesIAP) sum |= b;
		return sum != 0;
	}

	public static void SetVehicleUnlocked(int index) {
		current.vehiclesUnlocked[index >> 3] |= (byte)(1 << (index & 0b111));
	}

	public static bool GetVehicleUnlocked(int index) {
		return (current.vehiclesUnlocked[index >> 3] >> (index & 0b111) & 0b1) != 0;
	}

	public static bool GetVehiclePurchased(int index) {
		return (vehiclesIAP[index >> 3] >> (index & 0b111) & 0b1) != 0;
	}

	public static void SetVehiclePromo(int index) {
		vehiclePromo = index;
	}

	public static int GetVehiclePromo() {
		return vehiclePromo;
	}

	private static bool IsVehicleFree(int index) {
		// The promo vehicle is available to everyone. With the promo at -1, no valid index
		// matches.
		return index == vehiclePromo;
	}

	public static bool GetVehicleAvailable(int index) {
		return GetVehicleUnlocked(index) || GetVehiclePurchased(index) || IsVehicleFree(index);
	}

	public static void SetVehicle(int index) {
		current.vehicleIndex = index;
	}

	public static int GetPrimaryVehicle() {
		// Falls back to vehicle 0 when the selection is unavailable, for example a promo vehicle
		// after the promo has changed.
		if (!GetVehicleAvailable(current.vehicleIndex)) SetVehicle(DEFAULT_VEHICLE);
		return current.vehicleIndex;
	}

	public static int GetVehicle() {
		// During a trial, returns the trial vehicle without checking its availability.
		return (!IsTrial()) ? GetPrimaryVehicle() : current.trialVehicleIndex;
	}

	public static bool HasInAppPurchasedAnyVehicle() {
		byte sum = 0;
		foreach (byte b in vehiclesIAP) sum |= b;
		return sum != 0;
	}

	public static void UnlockAllCostumes() {
		// Sets all 128 bits, including indices beyond the catalogue, then saves straight away.
		for (int i = 0; i < COSTUME_BYTES; ++i) current.costumesUnlocked[i] = 0b1111_1111;
		Save();
	}

	public static void UnlockAllVehicles() {
		for (int i = 0; i < VEHICLE_BYTES; ++i) current.vehiclesUnlocked[i] = 0b1111_1111;
		Save();
	}

	public static bool HasInAppPurchasedAnything() {
		return false;
	}

	public static void AddPrizeCollected() {
		current.prizesCollected++;
	}

	public static void SetPresentCollected() {
		current.presentLastAwardedTime = DateTime.UtcNow;
		current.presentsCollected += 1;
	}

	public static TimeSpan TimeToNextPresent() {
		// The first present is available at once. After that, the result is the last award time
		// plus 6 hours minus now. For example, an award at 10:00 UTC checked at 14:30 UTC leaves
		// 1:30; the value turns negative once that time has passed.
		if (current.presentsCollected == 0) return TimeSpan.Zero;
		return current.presentLastAwardedTime.AddHours(PRESENT_INTERVAL_HOURS).Subtract(DateTime.UtcNow);
	}

	public static int GetPresentsCollected() {
		return current.presentsCollected;
	}

	public static void SetPresentForSeasonCollected() {
		current.presentForSeasonLastAwardedTime = DateTime.UtcNow;
		current.presentsForSeasonCollected += 1;
	}

	public static bool EligibleForPresentForSeason() {
		if (current.presentsForSeasonCollected == 0) return true;
		// DateTime.Today is local midnight, converted here to UTC. At UTC+2 the cut-off is 22:00
		// UTC on the previous day, so a present becomes eligible again once a new local day
		// starts.
		return current.presentForSeasonLastAwardedTime < DateTime.Today.ToUniversalTime();
	}

	public static int GetPresentsForSeasonCollected() {
		return current.presentsForSeasonCollected;
	}

	private static bool ownSkylineModHack = false;

    public static bool IsTrialAvailable() {
		// Needs the countdown to be used up and TimeManager.gamePlayed to be at least 3.
		return current.trialOfferRunsTilNext <= 0 && !(TimeManager.gamePlayed < INITIAL_TRIAL_GAME_INTERVAL);
	}

	/// <summary>
	/// Grants two trial runs with the given vehicle and restarts the offer countdown at 5.
	/// </summary>
	public static void ActivateTrial(int index) {
		current.trialsUsed += 1;
		current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
		current.trialRunsRemaining = TRIAL_RUNS;
		current.trialVehicleIndex = index;
	}

	public static void RejectTrial() {
		current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
	}

	public static void CancelTrial() {
		// Clearing the vehicle keeps IsTrialComplete false. A trial that runs out on its own keeps
		// its vehicle index, so IsTrialComplete stays true until ClearTrialVehicle is called.
		ClearTrialVehicle();
		current.trialRunsRemaining = 0;
	}

	public static bool IsTrial() {
		return current.trialRunsRemaining > 0;
	}

	public static bool IsTrialComplete() {
		return !IsTrial() && current.trialVehicleIndex >= 0;
	}

	public static int GetTrialVehicle() {
		return current.trialVehicleIndex;
	}

	public static void ClearTrialVehicle() {
		current.trialVehicleIndex = -1;
	}

	public static void SpendCoinsOnPrize(int count) {
		current.coinsSpentPrizes += count;
	}

	public static void SpendCoinsOnProduct(int count) {
		current.coinsSpentProducts += count;
	}

	public static int GetCoinValue() {
		// Owning the piggybank vehicle makes each collected coin worth 2 instead of 1.
		if (!piggybankOwned) return 1;
		else return 2;
	}

	public static void AddCollectedCoin() {
		coinsCollected += GetCoinValue();
	}

	//stats
	public static void AddCoinsByAd(int count) {
		current.coinsByAd = current.coinsByAd + count;
	}

	public static void AddPresentCoins(int count) {
		current.coinsByPresent = current.coinsByPresent + count;
	}

	public static void AddMissionCoins(int count) {
		current.coinsByMission = current.coinsByMission + count;
	}

	public static void AddCoinsByCoinsForCars(int count) {
		current.coinsfromcarsforcoins = current.coinsfromcarsforcoins + count;
	}

	public static int GetTotalCoinCount() {
		// The balance is every coin source minus spending. Unsaved session coins are included, and
		// ApplySessionStats moves them into coinsCollectedTotal while zeroing the static, so the
		// balance does not change and nothing is counted twice. coinsFromIAP is static and is
		// rebuilt only as purchases are applied.
		return -current.coinsSpentPrizes - current.coinsSpentProducts + coinsCollected + current.coinsCollectedTotal + current.coinsByAd + current.coinsByPresent + current.coinsByMission + coinsFromIAP + current.coinsfromcarsforcoins;
	}

	private static int coinsFromIAP = 0;
	private static int vehiclePromo = -1;
	private static int costumePromo = -1;

	public static int GetCoinEarnTotal()
	{
		// Leaves out session coins, purchase bonuses and coinsfromcarsforcoins. ApplyAchievements
		// uses this for the coin achievements.
		return current.coinsCollectedTotal + current.coinsByAd + current.coinsByPresent + current.coinsByMission;
	}

	/// <summary>
	/// Skips the default vehicle, vehicles outside the prize pool or marked special, purchased or
	/// unlocked vehicles, and the vehicle in use, which during a trial is the trial vehicle.
	/// </summary>
	public static VehicleInfo[] GetEligiblePrizeCars()
	{
		VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
		List<VehicleInfo> eligible = new System.Collections.Generic.List<VehicleInfo>(vehicles.Length);
		for(int i = 0; i < vehicles.Length; i++)
			if(i != DEFAULT_VEHICLE && vehicles[i].available_prizepool && !vehicles[i].special && !GetVehiclePurchased(i) && i != GetVehicle() && !GetVehicleUnlocked(i))
				eligible.Add(vehicles[i]);
		return eligible.ToArray();
	}

	/// <summary>
	/// Skips both default costumes, costumes with a special ability or outside the prize pool,
	/// purchased or unlocked costumes, and the current driver's costume. Calling GetCostume here
	/// can reset that selection as a side effect.
	/// </summary>
	public static  CostumeItemInfo[] GetEligiblePrizeCostumes()
	{
		CostumeItemInfo[] costumes = CostumeInfoSet.instance.data;
		List<CostumeItemInfo> eligible = new System.Collections.Generic.List<CostumeItemInfo>(costumes.Length);
		for(int i = 0; i < costumes.Length; i++)
			if(i != DEFAULT_COSTUME_PHIL && i != DEFAULT_COSTUME_ANITA && !GetCostumePurchased(i) && GetCostume(GetDriver()) != i
				&& CostumeInfoSet.instance.GetCostume(i).specialAbility == CrashEffect.Effect.None && CostumeInfoSet.instance.GetCostume(i).available_prizepool && !GetCostumeUnlocked(i))
				eligible.Add(costumes[i]);
		return eligible.ToArray();
	}

	/// <summary>
	/// Maximums use Mathf.Max and totals add the run's values. Of the session statics, only
	/// coinsCollected is zeroed here, and that happens after it is added into coinsCollectedTotal.
	/// </summary>
	public static void ApplySessionStats() {
		current.travelledDistanceMax = Mathf.Max(GameData.travelledDistance, current.travelledDistanceMax);
		current.travelledDistanceTotal = current.travelledDistanceTotal + GameData.travelledDistance;
		current.thrownDistanceMax = Mathf.Max(GameData.thrownDistance, current.thrownDistanceMax);
		current.thrownDistanceTotal = current.thrownDistanceTotal + GameData.thrownDistance;
		current.thrownHeightMax = Mathf.Max(GameData.thrownHeight, current.thrownHeightMax);
		current.carFlipsMax = Mathf.Max(GameData.carFlips, current.carFlipsMax);
		current.carFlipsTotal = current.carFlipsTotal + GameData.carFlips;
		current.treesHitTotal = current.treesHitTotal + GameData.treesHit;
		current.coinsCollectedTotal = current.coinsCollectedTotal + coinsCollected;

		// A trial run uses up one of the trial runs; any other run moves the offer countdown one
		// step closer.
		if (IsTrial()) {
			current.trialRunsRemaining -= 1;
		} else {
			current.trialOfferRunsTilNext -= 1;
		}
		GameData.coinsCollected = 0;
        // Uses up one costume trial turn if any are left, otherwise calls
        // CostumeTrialManager.Reset.
        if (CostumeTrialManager.CurrentTrialTurn > 0)
        {
            CostumeTrialManager.CurrentTrialTurn--;
        }
        else
        {
            CostumeTrialManager.Reset();
        }
	}

	/// <summary>
	/// Leaves the saved totals and the trial counters unchanged.
	/// </summary>
	public static void ResetSessionStats() { //Use only in the event that the run is abandoned
		GameData.travelledDistance = 0;
		GameData.thrownDistance = 0;
		GameData.thrownHeight = 0;
		GameData.carFlips = 0;
		GameData.treesHit = 0;
		GameData.coinsCollected = 0;
	}

	public static float GetTravelledDistanceMax() {
		return current.travelledDistanceMax;
	}

	public static float GetTravelledDistanceTotal() {
		return current.travelledDistanceTotal;
	}

	public static float GetThrownDistanceMax() {
		return current.thrownDistanceMax;
	}

	public static float GetThrownDistanceTotal() {
		return current.thrownDistanceTotal;
	}

	public static float GetThrownHeightMax() {
		return current.thrownHeightMax;
	}

	public static int GetCarFlipsMax() {
		return current.carFlipsMax;
	}

	public static int GetCarFlipsTotal() {
		return current.carFlipsTotal;
	}

	public static int GetTreesHitTotal() {
		return current.treesHitTotal;
	}

	/// <summary>
	/// Removes the distance already added to the total, so the next ApplySessionStats can add the
	/// whole run once. For example, 300 is applied, a revive subtracts 300, and the run then ends
	/// at 450, for a net gain of 450. The maximum needs no undo because Max can be applied again
	/// safely.
	/// </summary>
	public static void Revive(float previousTravelledDistance) {
		GameData.travelledDistance = previousTravelledDistance;
		current.travelledDistanceTotal -= previousTravelledDistance;
	}
	public static void ApplyAchievements() {
		// Each ratio is clamped to [0,1]. For example, a best run of 750 gives bronze 1.0, silver
		// 0.5 and gold 0.25.
		Achievements.SetProgress("runbronze", Mathf.Clamp01(current.travelledDistanceMax / 500f));
		Achievements.SetProgress("runsilver", Mathf.Clamp01(current.travelledDistanceMax / 1500f));
		Achievements.SetProgress("rungold", Mathf.Clamp01(current.travelledDistanceMax / 3000f));
		Achievements.SetProgress("distancebronze", Mathf.Clamp01(current.travelledDistanceTotal / 500f));
		Achievements.SetProgress("distancesilver", Mathf.Clamp01(current.travelledDistanceTotal / 5000f));
		Achievements.SetProgress("distancegold", Mathf.Clamp01(current.travelledDistanceTotal / 50000f));
		Achievements.SetProgress("flybronze", Mathf.Clamp01(current.thrownDistanceTotal / 100f));
		Achievements.SetProgress("flysilver", Mathf.Clamp01(current.thrownDistanceTotal / 1000f));
		Achievements.SetProgress("flygold", Mathf.Clamp01(current.thrownDistanceTotal / 10000f));

		int coinsTotal = GetCoinEarnTotal();
		// This overload takes the raw count and a target instead of a ratio.
		Achievements.SetProgress("coinbronze", coinsTotal, 500);
		Achievements.SetProgress("coinsilver", coinsTotal, 1500);
		Achievements.SetProgress("coingold", coinsTotal, 5000);
		Achievements.SetProgress("treebronze", current.treesHitTotal, 10);
		Achievements.SetProgress("treesilver", current.treesHitTotal, 100);
		Achievements.SetProgress("treegold", current.treesHitTotal, 1000);
		Achievements.SetProgress("flipbronze", current.carFlipsTotal, 1);
		Achievements.SetProgress("flipsilver", current.carFlipsTotal, 10);
		Achievements.SetProgress("flipgold", current.carFlipsTotal, 100);
		Achievements.ReportAll();
	}

	public static bool IsConsumable(string product_id) {
		return false;
	}

	public static void ApplyConsumable(string product_id, long quantity) {

	}

	/// <summary>
	/// One product id is checked in turn as a vehicle, a costume, the ad-removal id and a pack. An
	/// already-purchased vehicle or costume returns from the whole method, so any later checks are
	/// skipped and bonus coins are added only once per id. A pack applies each id it contains by
	/// recursion.
	/// </summary>
	public static void ApplyNonConsumable(string product_id) {
		
		int index = VehicleInfoSet.instance.GetIndex(product_id);
		// Only indices that fit the 128-bit vehicle set are recorded.
		if (index >= 0 && index < VEHICLE_BYTES * 8) {
			if (GetVehiclePurchased(index)) return;

			vehiclesIAP[index >> 3] |= (byte)(1 << (index & 0b111));

			if (VehicleInfoSet.instance.GetVehicle(product_id).id == "car.pig") {
				piggybankOwned = true;
			}
			VehicleInfo vehicle = VehicleInfoSet.instance.data[index];
			if(vehicle.bonusCoins > 0)
				coinsFromIAP += vehicle.bonusCoins;
		}
		int indexCostume = CostumeInfoSet.instance.GetIndex(product_id);
		if (indexCostume >= 0 && indexCostume < COSTUME_BYTES * 8)
		{
			if (GetCostumePurchased(indexCostume))
				return;
			costumesIAP [indexCostume >> 3] |= (byte)(1 << (indexCostume & 0b111));
			CostumeItemInfo costume = CostumeInfoSet.instance.data[indexCostume];
			if (costume.bonusCoins > 0)
				coinsFromIAP += costume.bonusCoins;
		}
		// The ad-removal id is never looked up as a pack.
		if (product_id == UNLOCK_ADS_PRODUCT_ID) {
			adsRemoved = true;
        } else {
			PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(product_id);
			if (pack != null) {
				foreach (string contents in pack.productIDs) {
					ApplyNonConsumable(contents);
				}
			}
		}
	}

	internal static string androidSavePath;

	/// <summary>
	/// Asks Android through JNI for the app's files directory on the first call and caches the path
	/// for later calls.
	/// </summary>
	static string GetSaveGamePath() {
		if(androidSavePath == null)
		using(AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using(AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
		using(AndroidJavaObject filesDir = activity.Call<AndroidJavaObject>("getFilesDir")) {
			androidSavePath = filesDir.Call<string>("getAbsolutePath");
		}

		return androidSavePath;
	}

	/// <summary>
	/// Raised after every Load, whether it succeeded or not.
	/// </summary>
	public static event Action gameLoaded;

	public static bool Save()
	{
		string path = GetSaveGamePath() + "/savegame";
		// Needs a prior Load, because it passes current.SaveData as the writer.
		return Persist.SaveDataWithBackup(path+".dat", path+".tmp", path+".old", current.SaveData, true);
	}

	/// <summary>
	/// current is null while loading, so IsLoaded is false during that time. A load that fails may
	/// have left data half filled, so a fresh GameData replaces it, and the game is marked as a new
	/// save. The handler is copied to a local before the null check so it cannot change between the
	/// check and the call.
	/// </summary>
	public static bool Load()
	{
		string path = GetSaveGamePath() + "/savegame";
		current = null;
		GameData data = new GameData();
		bool success = Persist.LoadDataOrBackup(path+".dat", path+".tmp", path+".old", data.LoadData, true);
		current = success ? data : new GameData();
		newSaveGame = !success;
		var h = gameLoaded;
		if(h != null) h();
		return success;
	}

	public static bool IsLoaded()
	{
		return current != null;
	}

	private static bool newSaveGame = false;

	public static bool IsNewSaveGame() {
		return newSaveGame;
	}

	/// <summary>
	/// Written at both ends of the file. The version written is 0.12.
	/// </summary>
	const uint MAGIC_NONCE = 0xD0D0FA17;
	const ushort VERSION_MAJOR = 0;
	const ushort VERSION_MINOR = 12;

	/// <summary>
	/// The field order must match what Load_v_0_X reads for minor 12. The bitsets are written raw
	/// with no length, and the reader takes their sizes from the version.
	/// </summary>
	void SaveData(System.IO.Stream output) {
		var s = new BinaryWriter(output);
		s.Write(MAGIC_NONCE);
		s.Write(VERSION_MAJOR);
		s.Write(VERSION_MINOR);
		s.Write(flags);
		s.Write(prizesCollected);
		s.Write(presentsCollected);
		s.Write(presentLastAwardedTime.Ticks);
		s.Write(presentsForSeasonCollected);
		s.Write(presentForSeasonLastAwardedTime.Ticks);
		s.Write(trialsUsed);
		s.Write(trialOfferRunsTilNext);
		s.Write(trialRunsRemaining);
		s.Write(trialVehicleIndex);
		s.Write(coinsSpentPrizes);
		s.Write(coinsSpentProducts);
		s.Write(coinsCollectedTotal);
		s.Write(coinsByAd);
		s.Write(coinsByPresent);
		s.Write(coinsByMission);
		s.Write(coinsfromcarsforcoins);
		s.Write(driverIndex);
		s.Write(costumeIndex[0]);
		s.Write(costumeIndex[1]);
		s.Write(costumesUnlocked);
		s.Write(vehicleIndex);
		s.Write(vehiclesUnlocked);
		s.Write(travelledDistanceMax);
		s.Write(travelledDistanceTotal);
		s.Write(thrownDistanceMax);
		s.Write(thrownDistanceTotal);
		s.Write(thrownHeightMax);
		s.Write(carFlipsMax);
		s.Write(carFlipsTotal);
		s.Write(treesHitTotal);
		// A matching trailing marker confirms that the whole record was read in step.
		s.Write(MAGIC_NONCE);
	}

	bool LoadData(System.IO.Stream input) {
		var reader = new BinaryReader(input);
		if(reader.ReadUInt32() != MAGIC_NONCE) return false;
		ushort major = reader.ReadUInt16();
		ushort minor = reader.ReadUInt16();
		// Accepts only major 0 with minor 12 or lower; newer files are rejected.
		if(major != 0 || minor > VERSION_MINOR) return false;
		return Load_v_0_X(reader, major, minor);
	}

	/// <summary>
	/// One Stream.Read may return fewer bytes than asked for (the save's CryptoStream stops at a
	/// block), so ReadBytes reads on. A bitset cut short by the end of the file is treated as a
	/// corrupt file rather than left partly filled.
	/// </summary>
	void BufferRead(BinaryReader bin, byte[] buffer, int count) {
		byte[] bytes = bin.ReadBytes(count);
		if(bytes.Length < count) throw new System.IO.IOException();
		bytes.CopyTo(buffer, 0);
	}

	bool Load_v_0_X(BinaryReader bin, ushort versionMajor, ushort versionMinor) {
		const int COSTUME_BYTES_v89 = 8;
		const int COSTUME_BYTES_vat56 = 12;
		const int COSTUME_BYTES_vat7 = COSTUME_BYTES;
		// Costume bytes read by version: 16 from minor 9 on, 12 at minor 8, and 8 below that. For
		// example, minor 7 reads 8 bytes and leaves bytes 8..15 as the constructor set them.
		int COSTUME_BYTES_src = versionMinor >= 9 ? COSTUME_BYTES_vat7 : versionMinor >= 8 ? COSTUME_BYTES_vat56 : COSTUME_BYTES_v89;

		const int VEHICLE_BYTES_v1 = 8;
		const int VEHICLE_BYTES_v2 = 12;
		const int VEHICLE_BYTES_v3 = VEHICLE_BYTES;
		// Vehicle bytes read by version: 16 from minor 9 on, 12 from minor 5 to 8, and 8 below
		// minor 5.
		int VEHICLE_BYTES_src = versionMinor >= 9 ? VEHICLE_BYTES_v3 : versionMinor >= 5 ? VEHICLE_BYTES_v2 : VEHICLE_BYTES_v1;

		flags = bin.ReadUInt32();
		prizesCollected = bin.ReadInt32();
		presentsCollected = bin.ReadInt32();
		// Stored as raw ticks and read back as UTC.
		presentLastAwardedTime = new System.DateTime(bin.ReadInt64(), DateTimeKind.Utc);
		if (versionMinor >= 11)
		{
			presentsForSeasonCollected = bin.ReadInt32();
			presentForSeasonLastAwardedTime = new System.DateTime(bin.ReadInt64(), DateTimeKind.Utc);
		}
		// Fields missing from older versions keep their constructor values, such as a countdown of
		// 5 and a trial vehicle of -1.
		if(versionMinor >= 2) {
			trialsUsed = bin.ReadInt32();
			trialOfferRunsTilNext = bin.ReadInt32();
			trialRunsRemaining = bin.ReadInt32();
		}
        if(versionMinor >= 6) {
			trialVehicleIndex = bin.ReadInt32();
		}

		coinsSpentPrizes = bin.ReadInt32();
		if (versionMinor >= 10)
		{
			coinsSpentProducts = bin.ReadInt32();
		}
		coinsCollectedTotal = bin.ReadInt32();
		coinsByAd = bin.ReadInt32();
		coinsByPresent = bin.ReadInt32();
        if(versionMinor >= 7) {
			coinsByMission = bin.ReadInt32();
		}
		if(versionMinor >= 12)
        {
			coinsfromcarsforcoins = bin.ReadInt32();
        }


		if(versionMinor >= 3) {
			driverIndex = bin.ReadInt32();
		}

		// Before minor 4, the costume selection stays 0 and 1, with only those two costumes
		// unlocked.
		if(versionMinor >= 4) {
			costumeIndex[0] = bin.ReadInt32();
			costumeIndex[1] = bin.ReadInt32();
			BufferRead(bin, costumesUnlocked, COSTUME_BYTES_src);
		}

		vehicleIndex = bin.ReadInt32();
		BufferRead(bin, vehiclesUnlocked, VEHICLE_BYTES_src);

		travelledDistanceMax = bin.ReadSingle();
		travelledDistanceTotal = bin.ReadSingle();
		thrownDistanceMax = bin.ReadSingle();
		thrownDistanceTotal = bin.ReadSingle();
		thrownHeightMax = bin.ReadSingle();
		carFlipsMax = bin.ReadInt32();
		carFlipsTotal = bin.ReadInt32();
		treesHitTotal = bin.ReadInt32();

		// Up to minor 5, an active trial's vehicle sat in vehicleIndex. It is moved to the trial
		// slot, and the primary selection goes back to vehicle 0.
		if(versionMinor <= 5 && trialRunsRemaining > 0) {
			trialVehicleIndex = vehicleIndex;
			vehicleIndex = DEFAULT_VEHICLE;
		}
		// A minor 8 save can have trial runs left with no trial vehicle, and such a trial is
		// ended.
		if(versionMinor == 8 && trialRunsRemaining > 0 && trialVehicleIndex < 0) {
			trialRunsRemaining = 0;
		}

		// When set, unlocks vehicle 76, which is byte 9, bit 4.
		if(ownSkylineModHack) {
			vehiclesUnlocked[SKYLINE_MOD_VEHICLE >> 3] |= (byte)(1 << (SKYLINE_MOD_VEHICLE & 0b111));
		}

		// A mismatched trailing marker fails the load. A short bitset throws from BufferRead
		// instead.
		return bin.ReadUInt32() == MAGIC_NONCE;
	}
}
