/*
 * Lazily loads a JSON config from Resources and exposes its achievement and leaderboard entries,
 * keyed by their JSON names. Each entry carries a Game Center ID, a Play Games ID and a sequential
 * index. The singleton getter builds the object on first access, and the constructor does all the
 * parsing, so both dictionaries are fixed afterwards.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class GameCenter_GPGSConfig
{
    private static GameCenter_GPGSConfig _instance;

    private GameCenter_GPGSConfig()
    {
        // If the asset is missing, nothing is parsed and both dictionaries stay null, so callers
        // must check before use.
        TextAsset text = Resources.Load<TextAsset>(Global.ResourceRoot + "/config");
        if (text != null)
        {
            // Deserialize raw string
            Dictionary<string, object> info = Json.Deserialize(text.ToString()) as Dictionary<string, object>;

            // Retrieve achievements info
            object achievementsInfo;
            // A missing section leaves its dictionary null. Each entry must be an object with gcID
            // and gpgsID keys, or the indexer throws KeyNotFoundException.
            if (info.TryGetValue("achievements", out achievementsInfo))
            {
                int achievementNum = 0;
                var dicAchievementsInfo = achievementsInfo as Dictionary<string, object>;
                achievements = new Dictionary<string, Achievement>(dicAchievementsInfo.Count);
                foreach (KeyValuePair<string, object> pair in dicAchievementsInfo)
                {
                    var data = pair.Value as Dictionary<string, object>;
                    var ach = new Achievement();
                    ach.gamecenterID = data["gcID"] as string;
                    ach.gpgsID = data["gpgsID"] as string;
                    // Indexes follow enumeration order: the first entry gets 0, the second 1, and
                    // so on.
                    ach.id = achievementNum++;
                    achievements.Add(pair.Key, ach);
                }
            }

            // Retrieve leaderboards
            object leaderboardsInfo;
            if (info.TryGetValue("leaderboards", out leaderboardsInfo))
            {
                int leaderboardNum = 0;
                var dicLeaderboardsInfo = leaderboardsInfo as Dictionary<string, object>;
                leaderboards = new Dictionary<string, Leaderboard>(dicLeaderboardsInfo.Count);
                foreach (KeyValuePair<string, object> pair in dicLeaderboardsInfo)
                {
                    var data = pair.Value as Dictionary<string, object>;
                    var lb = new Leaderboard();
                    lb.gamecenterID = data["gcID"] as string;
                    lb.gpgsID = data["gpgsID"] as string;
                    // Leaderboards are numbered independently, so an achievement 0 and a
                    // leaderboard 0 can both exist.
                    lb.id = leaderboardNum++;
                    leaderboards.Add(pair.Key, lb);
                }
            }
        }
    }

    public static GameCenter_GPGSConfig instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameCenter_GPGSConfig();
            return _instance;
        }
    }

    public Dictionary<string, Achievement> achievements { get; private set; }

    public Dictionary<string, Leaderboard> leaderboards { get; private set; }

    public class Achievement
    {
        public string gamecenterID;
        public string gpgsID;
        public int id;
    }

    public class Leaderboard
    {
        public string gamecenterID;
        public string gpgsID;
        public int id;
    }
}
