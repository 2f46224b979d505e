/*
 * Describes one costume asset: its store and prize-pool availability, price tier, driver, model
 * and animation names, crash effect, object trail and jetpack fit. index exists only at runtime
 * and is filled in by CostumeInfoSet. LoadPrefab finds the model under a folder named after the
 * driver's first name, and ApplyCostume copies that model's meshes onto a doll. GetCoinsCost and
 * GetCanPurchaseWithCoins work out coin pricing from the override fields and the premium flag.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewCostumeItemInfo")]
public class CostumeItemInfo : ScriptableObject, ISerializationCallbackReceiver {

    /// <summary>
    /// Not saved with the asset; CostumeInfoSet.OnEnable sets it to this item's position in its
    /// data array.
    /// </summary>
    [System.NonSerialized]
    public int index;
	
	[Tooltip("The product_id, as used by the App Store and Google Play.")]
	[SerializeField]
	public string id;

	[Tooltip("Should this be available in the store?")]
	public bool available_store = true;
	
	[Tooltip("Should this be available in the prize pool?")]
	public bool available_prizepool = true;

	[Tooltip("The tier of product pricing")]
	public bool premium;
	
	[Tooltip("Which driver this costume is for (0=Phil, 1=Anita).")]
	public int driver;
	
	[Tooltip("The name of the FBX it's referring to")]
	public string fbxName;
	
	[Tooltip("The name of the animation controller to use")]
	public string animName;

	[Tooltip("Set this to be greater than -1 to override the coin cost set by the category to be unique for this costume")]
	public int overrideCoinCost = -1;

	[Tooltip("Set this to be greater than -1 to override if you can purchase this costume with coins (0=false, 1=true)")]
	public int overrideCanPurchaseCoins = -1;

	[Tooltip("The bonus coins the player gets when purchasing this costume")]
	public int bonusCoins;
	
	[Tooltip("The type of special effect system to spawn in on crash, if any.")]
	public CrashEffect.Effect specialAbility;
	
	[Tooltip("The type of object trail to spawn in on crash, if any.")]
	public ObjectTrail.Trail objectTrail;
	
	[Tooltip("If any of the suits have irregular backs, these values need to be tuned to make the jetpack sit nicely on them.")]
	public float jetpackYOffset;
	
	public float jetpackXRotation;

	[SerializeField]
	private bool isCockup;

	/// <summary>
	/// The display name is the translation keyed by the product id.
	/// </summary>
	public string label {
		get {
			return Translation.Get(id);
		}
	}

	public string GetId() {
		return id;
	}

	public void OnBeforeSerialize() {
		CheckCockup();
	}

	public void OnAfterDeserialize() {
		CheckCockup();
	}

	public void CheckCockup() {
	}

	public GameObject LoadPrefab() {
		string driverFirstName = DriverInfoSet.instance.data[driver].driverFirstName;
		// Tries ResourceRoot/Costumes/<first name>/<fbxName> first, then the same path under
		// Common; returns null if neither exists.
		GameObject costumePrefab = Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/" + driverFirstName + "/" + fbxName);

		if(costumePrefab == null) {
			costumePrefab = Resources.Load<GameObject>("Common/Costumes/" + driverFirstName + "/" + fbxName);
		}
		return costumePrefab;
	}

	/// <summary>
	/// Instantiates the costume model, copies its meshes onto the doll's non-head mesh filters,
	/// then destroys the temporary instance and returns the same doll.
	/// </summary>
	public GameObject ApplyCostume(GameObject doll) {
		MeshFilter[] dollMeshFilters = doll.GetComponentsInChildren<MeshFilter>();

        // create new costume
        GameObject costumeObject = GameObject.Instantiate(LoadPrefab()) as GameObject;
        MeshFilter[] costumeMeshFilters = costumeObject.GetComponentsInChildren<MeshFilter>();

        // filter out the head in the doll.
        List<MeshFilter> dollFiltered = new List<MeshFilter>();
		for (int i=0; i<dollMeshFilters.Length; i++) {
			// Filters whose parent is named Head are skipped, so the doll keeps its own head
			// meshes; every filter must have a parent.
			if (dollMeshFilters[i].transform.parent.name != "Head") {
				dollFiltered.Add(dollMeshFilters[i]);
			}
		}
		
		for(int i=0; i<costumeMeshFilters.Length; i++) {
			// Meshes are paired by child order: the i-th costume filter feeds the i-th non-head
			// doll filter. The doll therefore needs at least as many non-head filters as the
			// costume has.
			dollFiltered[i].sharedMesh = costumeMeshFilters[i].mesh;
		}

		GameObject.Destroy(costumeObject);

		return doll;
	}

	public string GetAnimationPath() {
		return "Common/Costumes/Animations/" + animName;
	}

	public string GetDollPath() {
		// Driver 0 maps to DollMale; any other value maps to DollFemale.
		return "Common/Costumes/Doll" + ((driver == 0) ? "Male" : "Female");
	}

	/// <summary>
	/// An override of 0 or more wins, for example 250. Otherwise a premium costume costs 400 and
	/// any other costs 100.
	/// </summary>
	public int GetCoinsCost() {
		if (overrideCoinCost > -1) {
			return overrideCoinCost;
		}
		else if (premium) {
			return 400;
		}

		return 100;
	}

	/// <summary>
	/// Coin purchase is allowed only when the override is exactly 1; the default of -1 and every
	/// other value mean no.
	/// </summary>
	public bool GetCanPurchaseWithCoins() {
		if (overrideCanPurchaseCoins == -1) {
			return false;
		}
		else {
			return overrideCanPurchaseCoins == 1;
		}
	}
}
