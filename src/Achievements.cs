/*
 * Tracks each configured achievement's progress as a 0..1 fraction and syncs it with Unity's
 * Social service. Two parallel arrays, sized from the config count by Clear, are indexed by each
 * entry's numeric id, so those ids must lie in 0..count-1. String keys are looked up in the config
 * dictionary first, and unknown keys are ignored. A rise in progress marks an entry dirty and
 * ReportAll sends the dirty entries. Refresh replaces local values with the service's and then
 * clears every dirty flag.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class Achievements
{
    static float[] progress;
    static bool[] dirty;

    static Achievements()
    {
        Clear();
    }

    public static bool IdIsValid(string id)
    {
        return GameCenter_GPGSConfig.instance.achievements.ContainsKey(id);
    }

    public static void Clear()
    {
        var count = GameCenter_GPGSConfig.instance.achievements.Count;

        progress = new float[count];
        dirty = new bool[count];
    }

    public static void SetProgress(int id, float progress)
    {
        // Only a rise counts as a change: stored 0.5 then 0.8 sets dirty, while 0.8 then 0.3
        // stores 0.3 and clears any pending flag.
        dirty[id] = Achievements.progress[id] < progress;
        Achievements.progress[id] = progress;
    }

    public static void SetProgress(string id, bool complete)
    {
        if (!IdIsValid(id)) return;
        SetProgress(id, complete ? 1.0f : 0);
    }

    public static void SetProgress(string id, float progress)
    {
        if (!IdIsValid(id)) return;
        SetProgress(GameCenter_GPGSConfig.instance.achievements[id].id, progress);
    }

    public static void SetProgress(string id, int progress, int target)
    {
        // Example: 3 of 4 gives 0.75, and 5 of 4 clamps to 1.
        SetProgress(id, Mathf.Clamp01(progress / (float)target));
    }

    public static float GetProgress(string id)
    {
        if (!IdIsValid(id)) return 0;
        return progress[GameCenter_GPGSConfig.instance.achievements[id].id];
    }

    public static void NoReport()
    {
        for (int i = 0; i < GameCenter_GPGSConfig.instance.achievements.Count; i++)
        {
            dirty[i] = false;
        }
    }

    public static void ReportAll()
    {
        foreach (var achievement in GameCenter_GPGSConfig.instance.achievements.Values)
        {
            if (!dirty[achievement.id]) continue;
            // The service takes 0..100; a refused report leaves the entry dirty for the next one.
            int id = achievement.id;
            Social.ReportProgress(achievement.gpgsID, progress[id] * 100.0, success =>
            {
                if (success) dirty[id] = false;
            });
        }
    }

    public static GameCenter_GPGSConfig.Achievement GetAchievementFromGPGSID(string idStr)
    {
        foreach (GameCenter_GPGSConfig.Achievement a in GameCenter_GPGSConfig.instance.achievements.Values)
        {

            if (a.gpgsID == idStr)
            {
                return a;
            }
        }
        return null;
    }

    public static GameCenter_GPGSConfig.Achievement GetAchievementFromGCID(string idStr)
    {
        foreach (GameCenter_GPGSConfig.Achievement a in GameCenter_GPGSConfig.instance.achievements.Values)
        {

            if (a.gamecenterID == idStr)
            {
                return a;
            }
        }
        return null;
    }

    public static void Refresh()
    {
        Social.LoadAchievements(achievements =>
        {
            // Entries the service doesn't return stay at 0 after this reset.
            Clear();
            foreach (var achievement in achievements)
            {
                GameCenter_GPGSConfig.Achievement matchAchievement = GetAchievementFromGPGSID(achievement.id);
                if (matchAchievement == null) continue;
                double progress = achievement.percentCompleted;
                // The service reports 0..100, so 40 becomes 0.4.
                SetProgress(matchAchievement.id, (float)(progress * 0.01));
            }

            // Loaded values rose from 0 and were marked dirty, so this keeps ReportAll from
            // sending them back.
            NoReport();
        });
    }

    public static void Show()
    {
        Social.ShowAchievementsUI();
    }

    public static void Reset()
    {
        Clear();
    }
}
