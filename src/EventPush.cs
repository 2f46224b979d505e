using com.adjust.sdk;

/// <summary>
/// Sends the game's named events to the analytics and its attribution event tokens to the
/// attribution SDK.
/// </summary>
public static class EventPush
{
	public static void PushEvent(string eventName)
	{
		Analytics.CustomEvent(eventName);
	}

	/// <summary>
	/// token is an event token from the attribution dashboard, not an event name.
	/// </summary>
	public static void PushEventAdjust(string token)
	{
		Adjust.trackEvent(new AdjustEvent(token));
	}
}
