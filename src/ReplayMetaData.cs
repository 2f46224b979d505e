/*
 * Holds one replay record read from a string-keyed dictionary and formats its fields for display.
 * Parse stores the zero-based rank and then calls ParseMeta. GetVehicle, GetCostume and GetTheme
 * look the stored ids up in the info sets, so ParseMeta must run first.
 */
using System.Collections.Generic;
using UnityEngine;


public class ReplayMetaData
{
	public string id;
	public string dataURL;
    int themeID;
    int vehicleID;
    int driverID;
    int costumeID;
    public string name;
    public float distance;
    public int rank = -1;

    public void Parse(int r, Dictionary<string, object> scoreData)
    {
        this.rank = r;
        this.ParseMeta(scoreData);
    }

    public void ParseMeta(Dictionary<string, object> metaData)
    {
        // Every key other than "user" must be present, or the dictionary indexer throws.
        id = metaData["_id"] as string;
        dataURL = metaData["data"] as string;

        if (metaData.ContainsKey("user"))
        {
            // Without a "user" entry, name keeps its previous value.
            name = (metaData["user"] as Dictionary<string, object>)["name"] as string;
        }

        // The score is divided by 1000 and truncated to whole units, e.g. 12345 gives a distance
        // of 12.
        distance = (int)(System.Convert.ToInt32(metaData["score"]) / 1000f);

        themeID = System.Convert.ToInt32(metaData["theme"]);
        vehicleID = System.Convert.ToInt32(metaData["vehicle"]);
        driverID = System.Convert.ToInt32(metaData["driver"]);
        costumeID = System.Convert.ToInt32(metaData["costume"]);

        
    }

    public string GetName()
    {
        return name;
    }

    public string GetDistance()
    {
        return distance.ToString() + "m";
    }

    public string GetRank()
    {
        if (rank >= 0)
        {
            // Rank 0 shows as "1.", and the default -1 shows nothing.
            return ((rank + 1).ToString() + ".");
        }
        return "";
    }

    public string GetVehicle()
    {
        return VehicleInfoSet.instance.data[vehicleID].getVehicleName();
    }

    public string GetCostume()
    {
        return CostumeInfoSet.instance.data[costumeID].label;
    }

    public string GetTheme()
    {
        // A theme id of -1 is shown as Random instead of being looked up in the theme table.
        if (themeID == -1)
        {
            return "Random";
        }
        return Translation.Get(ThemeInfoSet.instance.data[themeID].themeUIname);
    }

}
