// Stand-in for the Unity engine's remote config service (RemoteSettings): holds no remote values, answers the callers' defaults and reports one update when the loop starts.
using System;

namespace UnityEngine
{
	public static class RemoteSettings
	{
		public delegate void UpdatedEventHandler();

		public static event UpdatedEventHandler Updated;

		internal static bool raised;

		/// <summary>
		/// Raises Updated the first time it is called; the engine loop calls it when it starts.
		/// </summary>
		public static void RaiseUpdatedOnce()
		{
			if (raised)
				return;
			raised = true;
			if (Updated != null)
				Updated();
		}

		public static int GetInt(string key, int defaultValue)
		{
			return defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			return defaultValue;
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			return defaultValue;
		}
	}
}
