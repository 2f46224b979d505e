/*
 * Loads the vehicle table once and builds lookups from it. It maps ids to indexes, splits vehicles
 * into standard, premium and special sets ordered by optional comma-separated text lists, and
 * groups indexes by groupId. Special takes priority over premium when a vehicle is split into a
 * set.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "VehicleInfoSet")]
public class VehicleInfoSet : ScriptableObject
{
    private static VehicleInfoSet _instance;
    public static VehicleInfoSet instance
    {
        get
        {
            // Loaded lazily from Resources on first access. OnDestroy clears this cache so the
            // next access reloads the asset.
            if (_instance == null)
            {
                _instance = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
            }
            return _instance;
        }
    }
    public TextAsset orderListStandard;
    public TextAsset orderListPremium;
    public TextAsset orderListSpecial;

    [Tooltip("The order of this array is important, and defines the corresponding vehicle index. (This is used by the saved game.)")]
    public VehicleInfo[] data;
    [System.NonSerialized]
    public int[] standardSet;
    [System.NonSerialized]
    public int[] premiumSet;
    [System.NonSerialized]
    public int[] specialSet;

    Dictionary<string, int> indexLookup;
    Dictionary<string, int[]> groupLookup;

    public int GetIndex(string id) => indexLookup.TryGetValue(id, out int index) ? index : -1;
    public VehicleInfo GetVehicle(int index) => data[index];
    public VehicleInfo GetVehicle(string ID) => data[GetIndex(ID)];
    public int[] GetGroup(string groupId) => groupLookup[groupId];

    void OnEnable()
    {
        // The indexLookup check makes the build run once per loaded asset.
        if (data == null || indexLookup != null) return;

        indexLookup = new Dictionary<string, int>(data.Length);
        var groupCounts = new Dictionary<string, int>();

        var standardList = new List<int>();
        var premiumList = new List<int>();
        var specialList = new List<int>();

        for (int i = 0; i < data.Length; ++i)
        {
            data[i].index = i;
            // If two vehicles share an id, the later one's index wins.
            indexLookup[data[i].id] = i;

            // Tabulate how many vehicles share each group, so we can statically allocate memory.
            var groupId = data[i].groupId;
            groupCounts[groupId] = groupCounts.ContainsKey(groupId) ? groupCounts[groupId] + 1 : 1;

            // Divide the vehicles into the standard, premium and special sets.
            (data[i].special ? specialList : (data[i].premium ? premiumList : standardList)).Add(i);
        }

        standardSet = standardList.ToArray();
        premiumSet = premiumList.ToArray();
        specialSet = specialList.ToArray();

        // Reorder the sets, if needed, according to their .txt files.
        SortSet(standardSet, orderListStandard);
        SortSet(premiumSet, orderListPremium);
        SortSet(specialSet, orderListSpecial);

        groupLookup = new Dictionary<string, int[]>(groupCounts.Count);

        // Pre-build the group arrays, filling unused slots with -1.
        foreach (var key in groupCounts.Keys)
        {
            // For example, vehicles 2 and 5 in group "car" give [-1, -1], which fills to [2, 5].
            // Slots are taken in data order.
            var arr = new int[groupCounts[key]];
            for (int i = 0; i < arr.Length; ++i) arr[i] = -1;
            groupLookup[key] = arr;
        }

        // Slot each vehicle into its group, and don't worry if they end up out of order.
        foreach (var vehicle in data)
        {
            var group = groupLookup[vehicle.groupId];
            var slot = System.Array.IndexOf(group, -1);
            group[slot] = vehicle.index;
        }
    }

    /// <summary>
    /// Moves each listed vehicle forward into position i. For example, set [0, 3, 4] with order
    /// "4,0" becomes [4, 3, 0], then [4, 0, 3]. A listed vehicle that is missing from the set or
    /// already in front of position i is left where it is.
    /// </summary>
    void SortSet(int[] set, TextAsset order)
    {
        if (order == null) return;
        // Only the whole text is trimmed, so in "a, b" the second entry is " b" with its space.
        // Every entry must be a known id for the indexLookup read.
        var list = order.text.Trim().Split(',');

        for (int i = 0, n = list.Length; i < n; ++i)
        {
            var globalIndex = indexLookup[list[i]];
            var localIndex = System.Array.FindIndex(set, idx => idx == globalIndex);

            if (localIndex > i)
            {
                var tmp = set[i];
                set[i] = set[localIndex];
                set[localIndex] = tmp;
            }
        }
    }

    // Clear the cached instance when it is destroyed.
    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }
}
