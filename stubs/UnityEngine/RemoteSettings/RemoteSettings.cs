// Stand-in for the Unity engine's remote config service (RemoteSettings): reports one update when the loop starts, and with it
// takes the values it delivers from remote-settings.json in the data root (a JSON object of key -> value), when that file is
// there; a getter answers the held value of its type, otherwise the caller's default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class RemoteSettings
	{
		public delegate void UpdatedEventHandler();

		public static event UpdatedEventHandler Updated;

		static bool s_Raised;
		static Dictionary<string, JsonElement> s_Values = new Dictionary<string, JsonElement>();

		/// <summary>
		/// Set false by EngineLoop.Reset, which forgets the values delivered with the update too.
		/// </summary>
		internal static bool raised
		{
			get { return s_Raised; }
			set
			{
				s_Raised = value;
				if (!value)
					s_Values.Clear();
			}
		}

		/// <summary>
		/// Raises Updated the first time it is called, after reading the delivered values; the engine loop calls it when it starts.
		/// </summary>
		public static void RaiseUpdatedOnce()
		{
			if (raised)
				return;
			raised = true;
			string path = Path.Combine(Application.dataRoot, "remote-settings.json");
			if (File.Exists(path))
				s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
			if (Updated != null)
				Updated();
		}

		public static int GetInt(string key, int defaultValue)
		{
			JsonElement value;
			int result;
			return s_Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out result) ? result : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			JsonElement value;
			return s_Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.Number ? value.GetSingle() : defaultValue;
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			JsonElement value;
			return s_Values.TryGetValue(key, out value) && (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) ? value.GetBoolean() : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			JsonElement value;
			return s_Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
		}
	}
}
