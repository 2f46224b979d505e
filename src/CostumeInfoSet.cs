/*
 * A costume catalogue asset, loaded once from Resources and cached in _instance. When enabled, it
 * gives each CostumeItemInfo its array position as index, builds an id-to-index dictionary, and
 * turns each driver's comma-separated order list into an array of data indices. Lookups then go
 * from id to index to item, or from a driver's order position to item.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CostumeInfoSet")]
public class CostumeInfoSet : ScriptableObject {
	static CostumeInfoSet _instance;
	public static CostumeInfoSet instance {
		get {
			if (_instance == null) {
				_instance = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
			}
			return _instance;

		}
	}

	public TextAsset[] orderLists;

	[Tooltip("The order of this array is important, and defines the corresponding index. (This is used by the saved game.)")]
	public CostumeItemInfo[] data;
	public int[][] driverSet;

	Dictionary<string, int> indexLookup;

	void OnEnable() {
		// Runs once per load: it skips when there is no data or when the lookup has already been
		// built.
		if (data == null || indexLookup != null) {
			return;
		}

		indexLookup = new Dictionary<string, int>(data.Length);
		
		int[] driverCounts = new int[2];
		
		for (int i = 0; i < data.Length; i++) {
			string id = data[i].GetId();

			data[i].index = i;
			indexLookup[id] = i;
			// Each item's driver must be 0 or 1, since only two counters exist.
			driverCounts[data[i].driver]++;
		}
		driverSet = new int[2][];
		for (int driver = 0; driver < 2; driver++) {
			// orderLists needs at least two entries. A text like "a,b" becomes two ids, and any id
			// not in data becomes -1.
			string[] ids = orderLists[driver].text.Trim().Split(',');
			driverSet[driver] = System.Array.ConvertAll(ids, id => GetIndex(id));
		}
	}

	public int GetIndex(string id) {
		int index;
		// Unknown ids give -1 rather than throwing.
		return indexLookup.TryGetValue(id, out index) ? index : -1;
	}

	public CostumeItemInfo GetCostume(int index) {
		// Out-of-range indices, including the -1 for an unknown id, return null, so
		// GetCostume(string) also returns null for unknown ids.
		if (index < 0 || index >= data.Length) {
			return null;
		}
		return data[index];
	}

	public CostumeItemInfo GetCostume(string ID) {
		return GetCostume(GetIndex(ID));
	}

	public CostumeItemInfo GetDriverCostume(int driver, int index) {
		// index is a position in that driver's order list, not a data index, and neither array is
		// bounds-checked here.
		return data[driverSet[driver][index]];
	}

	/// <summary>
	/// Clears the cache only when this asset is the cached one, so the next instance access loads
	/// it again.
	/// </summary>
	void OnDestroy() {
		if (_instance == this) {
			_instance = null;
		}
	}
}
