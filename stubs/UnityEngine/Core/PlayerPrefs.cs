// Stand-in for the Unity engine: PlayerPrefs, kept in the file playerprefs.json under Application.dataRoot (read when first
// used and again when the data root changes; written by Save, at the end of a frame that changed it, and on quit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.json";

		static readonly object s_Lock = new object();
		static Dictionary<string, object> s_Values;
		static string s_LoadedRoot;
		static bool s_Dirty;

		static Dictionary<string, object> Values
		{
			get
			{
				string root = Application.dataRoot;
				if (s_Values == null || s_LoadedRoot != root)
				{
					if (s_Values != null && s_Dirty)
						Write(s_LoadedRoot);
					s_Values = Read(root);
					s_LoadedRoot = root;
					s_Dirty = false;
				}
				return s_Values;
			}
		}

		static Dictionary<string, object> Read(string root)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			string path = Path.Combine(root, FileName);
			if (!File.Exists(path))
				return values;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
				{
					JsonElement section;
					if (doc.RootElement.TryGetProperty("ints", out section))
						foreach (JsonProperty p in section.EnumerateObject())
							values[p.Name] = p.Value.GetInt32();
					if (doc.RootElement.TryGetProperty("strings", out section))
						foreach (JsonProperty p in section.EnumerateObject())
							values[p.Name] = p.Value.GetString() ?? "";
				}
			}
			catch (Exception e)
			{
				Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
			}
			return values;
		}

		static void Write(string root)
		{
			Directory.CreateDirectory(root);
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					w.WriteStartObject("ints");
					foreach (KeyValuePair<string, object> kv in s_Values)
						if (kv.Value is int)
							w.WriteNumber(kv.Key, (int)kv.Value);
					w.WriteEndObject();
					w.WriteStartObject("strings");
					foreach (KeyValuePair<string, object> kv in s_Values)
						if (kv.Value is string)
							w.WriteString(kv.Key, (string)kv.Value);
					w.WriteEndObject();
					w.WriteEndObject();
				}
				File.WriteAllBytes(Path.Combine(root, FileName), stream.ToArray());
			}
			s_Dirty = false;
		}

		static void Set(string key, object value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			// The lock lets any thread read and write the values. Unity allows PlayerPrefs calls
			// only on the main thread and throws on any other.
			lock (s_Lock)
			{
				Values[key] = value;
				s_Dirty = true;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (s_Lock)
			{
				object value;
				if (key != null && Values.TryGetValue(key, out value) && value is T)
					return (T)value;
				return defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static int GetInt(string key)
		{
			return Get(key, 0);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock)
				return key != null && Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
			{
				if (key != null && Values.Remove(key))
					s_Dirty = true;
			}
		}

		public static void Save()
		{
			lock (s_Lock)
			{
				if (s_Values != null && s_LoadedRoot == Application.dataRoot && s_Dirty)
					Write(s_LoadedRoot);
				else if (s_Values != null && s_Dirty)
				{
					Write(s_LoadedRoot);
					s_Values = null;
				}
			}
		}

		internal static void FlushIfDirty()
		{
			if (s_Dirty)
				Save();
		}

		// Forgets what was read; the file is read again when next used.
		internal static void Unload()
		{
			lock (s_Lock)
			{
				s_Values = null;
				s_LoadedRoot = null;
				s_Dirty = false;
			}
		}
	}
}
