/*
 * Static entry points for vibration, Game Center login, leaderboards, iCloud storage, local and
 * remote notifications and review requests; each method here does nothing, and the two queries
 * return fixed values.
 */
using UnityEngine;

public class PlatformFunction
{
    public static void Vibrate(string msg)
    {

    }
    #region Main
    public static void GameCenterLogin()
    {
    }
#endregion
#region Leaderboard
    public static void SendScore(int score, string rankName)
    {
    }

    public static void ShowRank(string rankName)
    {
    }
#endregion

#region iCloud
    public static void SaveiCloud(string data, string key)
	{
		
	}

	public static string ReadiCloud(string key)
	{
		return "";
	}
	#endregion

	#region Notification
	public static void SetLocalNotification(string notification_id, string title, string body, string fireDate, int repeatUnit)
	{

	}

    /// <summary>
    /// Always false, so callers see no scheduled notification for any ID.
    /// </summary>
    public static bool HasNotificationByID(string notificationId)
    {
        return false;
    }

    public static void CancelNotification(string notificationId)
    {
    }

    public static void CancelAllNotification()
    {
    }

    public static void RegisterRemoteNotification()
    {
    }
	#endregion

    #region Rate
    public static void RequestReview()
    {
    }
    #endregion
}
