// Stand-in for the attribution SDK's bundled JSON reader (com.adjust.sdk JSON.Parse, JSONNode, JSONClass), over System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace com.adjust.sdk
{
	public static class JSON
	{
		/// <summary>
		/// Parses a JSON text into a node tree; null, empty or malformed text answers null.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrEmpty(aJSON))
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(aJSON))
				{
					return JSONNode.From(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// A JSON value: an object (JSONClass), an array (JSONArray) or a plain value kept as its text.
	/// </summary>
	public class JSONNode
	{
		string value;

		public JSONNode(string aValue)
		{
			value = aValue;
		}

		/// <summary>
		/// The text of a plain value; empty for objects and arrays.
		/// </summary>
		public virtual string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// The member of an object by name; null for a missing member or a node that is no object.
		/// </summary>
		public virtual JSONNode this[string aKey]
		{
			get { return null; }
			set { }
		}

		public JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		public override string ToString()
		{
			return Value;
		}

		internal static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				JSONClass obj = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject())
					obj[p.Name] = From(p.Value);
				return obj;
			case JsonValueKind.Array:
				JSONArray arr = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray())
					arr.Add(From(item));
				return arr;
			case JsonValueKind.String:
				return new JSONNode(e.GetString());
			case JsonValueKind.Null:
				return new JSONNode(null);
			default:
				return new JSONNode(e.GetRawText());
			}
		}
	}

	/// <summary>
	/// A JSON object: members by name, in document order.
	/// </summary>
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();

		public JSONClass() : base("")
		{
		}

		public override string Value
		{
			get { return ""; }
			set { }
		}

		public override JSONNode this[string aKey]
		{
			get
			{
				int i = IndexOf(aKey);
				return i < 0 ? null : members[i].Value;
			}
			set
			{
				int i = IndexOf(aKey);
				if (i < 0)
					members.Add(new KeyValuePair<string, JSONNode>(aKey, value));
				else
					members[i] = new KeyValuePair<string, JSONNode>(aKey, value);
			}
		}

		int IndexOf(string aKey)
		{
			for (int i = 0; i < members.Count; i++)
			{
				if (members[i].Key == aKey)
					return i;
			}
			return -1;
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return members.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A JSON array of nodes.
	/// </summary>
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		List<JSONNode> items = new List<JSONNode>();

		public JSONArray() : base("")
		{
		}

		public override string Value
		{
			get { return ""; }
			set { }
		}

		public void Add(JSONNode item)
		{
			items.Add(item);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
