/*
 * Holds one vehicle's store data. It derives the coin price, whether the vehicle can be bought
 * with coins, its resource paths, its locked driver prefab and its display name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewVehicleInfo")]
public class VehicleInfo : ScriptableObject
{
    /// <summary>
    /// Filled in by VehicleInfoSet when it loads, using the vehicle's position in its data array.
    /// </summary>
    [System.NonSerialized]
    public int index;

    [Tooltip("The product_id, as used by the App Store and Google Play.")]
    public string id;

    [Tooltip("Vehicles of the same basic type should have the same group id.")]
    public string groupId;

    public bool premium;

    [Tooltip("Special vehicles will not be made available as trials or prizes.")]
    public bool special;

    [Tooltip("Bonus coins received for puchasing the vehicle with real money.")]
    public int bonusCoins;

    [Tooltip("Special vehicles Ability")]
    public Vehicle.Ability specialAbility = Vehicle.Ability.None;

    [Tooltip("Display name (in english) shown to the user.")]
    public string label;

    [Tooltip("related to an i18n vehicle's name. If not set, the label will be used as the vehicle's name")]
    public string labelKey;

    [Tooltip("Should this be enabled")]
    public bool available_store = true;

    [Tooltip("Should this be available in the prize pool?")]
    public bool available_prizepool = true;


    public string prefabName;
    public string prefabNameGhost = "GhostCar";

    public RuntimeAnimatorController characterAnimController;

    [Tooltip("Set this to be greater than -1 to override the coin cost set by the category to be unique for this vehicle")]
    public int overrideCoinCost = -1;

    [Tooltip("Set this to be greater than -1 to override if you can purchase this vehicle with coins (0=false, 1=true)")]
    public int overrideCanPurchaseCoins = -1;

    [Tooltip("Enter the name of the driver to override classic phil with (null means no override)")]
    public string lockedDriverPrefab = "";

    public string GetPrefabPath() => Global.ResourceRoot + "/Vehicles/" + prefabName;


    public string GetPrefabGhostPath() =>  Global.ResourceRoot + "/Ghosts/" + prefabNameGhost;
    public int GetCoinsCost()
    {
        // The override wins whenever it is 0 or more, so 0 makes the vehicle free. Otherwise a
        // special vehicle costs 2000, a premium one 1000 and any other 500. Special is checked
        // before premium.
        if (overrideCoinCost > -1)
        {
            return overrideCoinCost;
        }
        else if (special)
        {
            return 2000;
        }
        else if (premium)
        {
            return 1000;
        }
        else
        {
            return 500;
        }
    }

    public bool GetCanPurchaseWithCoins()
    {
        // Any override other than -1 applies, and only the value 1 means true.
        if (overrideCanPurchaseCoins != -1)
        {
            return overrideCanPurchaseCoins == 1;
        }
        else if (special)
        {
            return true;
        }
        else if (premium)
        {
            return false;
        }
        else
        {
            return false;
        }
    }

    public bool HasLockedDriver() => lockedDriverPrefab != "";
    public GameObject LoadLockedDriverPrefab()
    {
        // The costume folder is named after the first driver's first name. The project resource
        // root is tried first, then the Common folder.
        var lockedDriverPath = DriverInfoSet.instance.data[0].driverFirstName;

        var prefGO = Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/" + lockedDriverPath + "/" + lockedDriverPrefab);
        if (prefGO != null)
        {
            return prefGO;
        }
        return Resources.Load<GameObject>($"Common/Costumes/{lockedDriverPath}/{lockedDriverPrefab}");
    }

    public string getVehicleName()
    {
        // The label serves as the translation key, and the raw label is used when the lookup gives
        // null or empty.
        if (!string.IsNullOrEmpty(Translation.Get(label)))
        {
            return Translation.Get(label);
        }
        return label;
    }
}
