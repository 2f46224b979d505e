// Stand-in for the attribution SDK's AdjustUtils: the callback keys and the JSON and dictionary helpers.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public static class AdjustUtils
	{
		public static string KeyAdid = "adid";
		public static string KeyMessage = "message";
		public static string KeyTimestamp = "timestamp";
		public static string KeyJsonResponse = "jsonResponse";

		/// <summary>
		/// The value under the key, or null when the key is absent.
		/// </summary>
		public static string TryGetValue(Dictionary<string, string> dictionary, string key)
		{
			string value;
			if (dictionary.TryGetValue(key, out value))
				return value;
			return null;
		}

		/// <summary>
		/// The text of the node's member under the key, or null when there is none.
		/// </summary>
		public static string GetJsonString(JSONNode node, string key)
		{
			if (node == null)
				return null;
			JSONNode value = node[key];
			if (value == null)
				return null;
			return value.Value;
		}

		/// <summary>
		/// Copies a JSON object into the dictionary: nested objects become nested dictionaries,
		/// arrays lists, other values their text.
		/// </summary>
		public static void WriteJsonResponseDictionary(JSONClass jsonObject, Dictionary<string, object> output)
		{
			if (jsonObject == null)
				return;
			foreach (KeyValuePair<string, JSONNode> pair in jsonObject)
				output[pair.Key] = ToObject(pair.Value);
		}

		static object ToObject(JSONNode node)
		{
			if (node.AsObject != null)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				WriteJsonResponseDictionary(node.AsObject, dict);
				return dict;
			}
			JSONArray array = node as JSONArray;
			if (array != null)
			{
				List<object> list = new List<object>();
				foreach (JSONNode item in array)
					list.Add(ToObject(item));
				return list;
			}
			return node.Value;
		}

		/// <summary>
		/// The dictionary as one line of JSON; empty when there is no dictionary.
		/// </summary>
		public static string GetJsonResponseCompact(Dictionary<string, object> dictionary)
		{
			if (dictionary == null)
				return "";
			return MiniJSON.Json.Serialize(dictionary);
		}
	}
}
