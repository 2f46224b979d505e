// Stand-in for the MiniJSON library: Json.Serialize and Json.Deserialize over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Reads a JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long (integers),
		/// double (other numbers), bool or null. Null or malformed text answers null.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					dict[p.Name] = ToObject(p.Value);
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(ToObject(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				string raw = e.GetRawText();
				long l;
				if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
					return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Writes dictionaries, lists, strings, numbers, bools and null as JSON; any other value is
		/// written as the string of its ToString().
		/// </summary>
		public static string Serialize(object obj)
		{
			JsonWriterOptions options = new JsonWriterOptions();
			options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null)
				w.WriteNullValue();
			else if (value is string)
				w.WriteStringValue((string)value);
			else if (value is bool)
				w.WriteBooleanValue((bool)value);
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)value)
					Write(w, item);
				w.WriteEndArray();
			}
			else if (value is char)
				w.WriteStringValue(value.ToString());
			else if (value is float)
				w.WriteNumberValue((float)value);
			else if (value is double)
				w.WriteNumberValue((double)value);
			else if (value is decimal)
				w.WriteNumberValue((decimal)value);
			else if (value is ulong)
				w.WriteNumberValue((ulong)value);
			else if (value is int || value is uint || value is long || value is short || value is ushort || value is byte || value is sbyte)
				w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			else
				w.WriteStringValue(value.ToString());
		}
	}
}
