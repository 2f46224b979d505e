/*
 * Routes leaderboard calls through Unity's Social API. Each method looks up leaderboardId in
 * GameCenter_GPGSConfig.instance.leaderboards and uses that entry's gpgsID. An unknown id makes
 * the call do nothing, so onComplete or onResult is never invoked.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

public class LeaderboardScore
{
    public Player player;
    public long rank;
    public long context;
    public long value;
    public string formattedValue;

    public struct Player
    {
        public string id;
        public string alias;
        public string displayName;
    }
}

public static class Leaderboards
{
    public static void ReportScore(string leaderboardId, long score, bool setAsDefault = false, Action<bool> onComplete = null)
    {
        GameCenter_GPGSConfig.Leaderboard leaderboard;
        if (GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out leaderboard))
        {
            Social.ReportScore(score, leaderboard.gpgsID, onComplete);
        }
    }

    /// <summary>
    /// Example: 12.3456 seconds becomes 12345, since the cast drops the fractional part.
    /// </summary>
    public static void ReportTime(string leaderboardId, float levelTime, bool setAsDefault, Action<bool> onComplete = null)
    {
        GameCenter_GPGSConfig.Leaderboard leaderboard;
        if (GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out leaderboard))
        {
            // The service keeps times in milliseconds.
            Social.ReportScore((long)(levelTime * 1000), leaderboard.gpgsID, onComplete);
        }
    }
    /// <summary>
    /// The id only gates the call; ShowLeaderboardUI opens the general leaderboard view.
    /// </summary>
    public static void Show(string leaderboardId)
    {
        GameCenter_GPGSConfig.Leaderboard leaderboard;
        if (GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out leaderboard))
        {
            Social.ShowLeaderboardUI();
        }
    }
    public static void GetScores(string leaderboardId, bool friendsOnly, GKLeaderboardTimeScope timeScope,
        int skip, int limit, Action<LeaderboardScore[]> onResult)
    {
        GameCenter_GPGSConfig.Leaderboard leaderboard;
        if (GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out leaderboard))
        {
            // The callback converts each IScore into a LeaderboardScore, filling id, rank, value
            // and formattedValue; an empty score list yields an empty array.
            Social.LoadScores(leaderboard.gpgsID, scores =>
            {
                LeaderboardScore[] result = new LeaderboardScore[scores.Length];
                for (int i = 0; i < scores.Length; i++)
                {
                    result[i] = new LeaderboardScore();
                    // Player is a struct, but player is a field of a class instance, so this
                    // assignment updates it in place.
                    result[i].player.id = scores[i].userID;
                    result[i].rank = scores[i].rank;
                    result[i].value = scores[i].value;
                    result[i].formattedValue = scores[i].formattedValue;
                }
                onResult(result);
            });
        }
    }
}
