/*
 * Attaches a DraranorCompass component to the Global object and wires its callbacks to game data.
 * A granted "coins" product is added to mission coins and announced through onAddMissionCoins, the
 * finalize callback saves GameData, and the session-stats callback pushes distances, counters and
 * a run for the current theme. Setup must run before any callback can fire, and each call adds
 * another component and another set of subscriptions.
 */
using System;
using UnityEngine;

public class DraranorCompassWrapper
{
    public static event Action<int> onAddMissionCoins;

    public static void Setup()
    {
        DraranorCompass compass = Global.instance.gameObject.AddComponent<DraranorCompass>();

        string appID = "YOUR_APP_ID";
        string[] appSecrets = { "YOUR_APP_SECRET_1", "YOUR_APP_SECRET_2" };

        DraranorCompass.Init("1.0", appID, appSecrets, null);
        DraranorCompass.onGrantDigitalProductItem += HandleGrantDigitalProductItem;
        DraranorCompass.onGrantDigitalProductItemFinalize += HandleGrantDigitalProductItemFinalize;
        DraranorCompass.onApplySessionStats += HandleSyncCompassStats;

    }

    private static void HandleGrantDigitalProductItem(string product, int quantity)
    {
        // Only the product name "coins" is handled; any other grant is ignored, and quantity is
        // passed through unchanged.
        if (product.CompareTo("coins") == 0)
        {
            GameData.AddMissionCoins(quantity);
            if (onAddMissionCoins != null)
            {
                onAddMissionCoins(quantity);
            }
        }
    }

    private static void HandleGrantDigitalProductItemFinalize()
    {
        GameData.Save();
    }

    private static void HandleSyncCompassStats()
    {
        // Float distances are scaled by 1000 and truncated because stats take integers, e.g.
        // 12.3456 becomes 12345.
        DraranorCompass.IncrementStat("distance_travelled", (int)(GameData.travelledDistance * 1000));
        DraranorCompass.IncrementStat("distance_thrown", (int)(GameData.thrownDistance * 1000));
        DraranorCompass.IncrementStat("height_thrown", (int)(GameData.thrownHeight * 1000));
        DraranorCompass.IncrementStat("car_flips", GameData.carFlips);
        DraranorCompass.IncrementStat("trees_hit", GameData.treesHit);
        DraranorCompass.IncrementStat("coins_collected", GameData.coinsCollected);

        string[] themeStrings = { "FailyFields", "DustyCanyon", "FrostyPeaks", "MagicFields", "ApocalypseDown",
            "Halloween", "Christmas", "China", "Japan" };

        int themeIndex = ThemeInfo.currentIndex;
        // An index outside the table gives an empty suffix, so the stat name becomes
        // "theme_runs_".
        string themeString = (themeIndex < themeStrings.Length && themeIndex >= 0 ? themeStrings[themeIndex] : "");
        DraranorCompass.IncrementStat("theme_runs_" + themeString, 1);

    }
}
