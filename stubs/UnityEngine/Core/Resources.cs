// Stand-in for the Unity engine: Resources, read from a Resources folder on disk (Resources.root; default the folder
// "Resources" beside the program). A path "a/b" names the file a/b.<any extension> (or a/b itself).
//   TextAsset (and Load without a type): a file there, as text/bytes; without a type, a blank a/b.wav is an AudioClip.
//   a ScriptableObject type: a JSON file a/b.json of its fields (public and [SerializeField]; nested serializable classes,
//     arrays, lists, enums by name or number, strings, numbers, bools; a UnityEngine.Object field from a string is loaded
//     as a resource path, otherwise left null), then ISerializationCallbackReceiver.OnAfterDeserialize, Awake, OnEnable.
//   GameObject or a component (a prefab): null, none ship.
//   any other engine asset type (Sprite, Texture2D, AudioClip, Material, ...): the art does not ship; a blank object of
//     that type named after the path.
// Assets are cached by path and type, as Unity returns the same object for the same path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static string s_Root;

		/// <summary>
		/// Stand-in setting: the Resources folder on disk. Default: Path.Combine(AppContext.BaseDirectory, "Resources").
		/// </summary>
		public static string root
		{
			get
			{
				if (s_Root == null)
					s_Root = Path.Combine(AppContext.BaseDirectory, "Resources");
				return s_Root;
			}
			set
			{
				s_Root = value;
				ClearCache();
			}
		}

		internal static void ClearCache()
		{
			lock (s_Cache)
				s_Cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (systemTypeInstance == null)
				systemTypeInstance = typeof(Object);
			string clean = Clean(path);
			string key = systemTypeInstance.FullName + "|" + clean;
			lock (s_Cache)
			{
				Object cached;
				if (s_Cache.TryGetValue(key, out cached) && cached)
					return cached;
			}
			Object asset = LoadUncached(clean, systemTypeInstance);
			if (asset != null)
			{
				lock (s_Cache)
					s_Cache[key] = asset;
			}
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				result[i] = (T)all[i];
			return result;
		}

		/// <summary>
		/// Every asset of the type in the folder (and its subfolders), or the one asset the path names.
		/// </summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (systemTypeInstance == null)
				systemTypeInstance = typeof(Object);
			string clean = Clean(path);
			List<Object> found = new List<Object>();
			string folder = clean.Length > 0 ? Path.Combine(root, clean) : root;
			if (Directory.Exists(folder))
			{
				List<string> assetPaths = new List<string>();
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					if (!Suits(file, systemTypeInstance))
						continue;
					string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
					string assetPath = StripExtension(rel);
					if (!assetPaths.Contains(assetPath))
						assetPaths.Add(assetPath);
				}
				assetPaths.Sort(StringComparer.Ordinal);
				foreach (string assetPath in assetPaths)
				{
					Object asset = Load(assetPath, systemTypeInstance);
					if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
						found.Add(asset);
				}
			}
			else
			{
				string file = FindFile(clean, systemTypeInstance);
				if (file != null)
				{
					Object asset = Load(clean, systemTypeInstance);
					if (asset != null)
						found.Add(asset);
				}
			}
			Object[] result = (Object[])Array.CreateInstance(systemTypeInstance, found.Count);
			for (int i = 0; i < result.Length; i++)
				result[i] = found[i];
			return result;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			// The asset is loaded synchronously inside this call, and progress stays at a fixed
			// 0.5 until EngineLoop completes the request on the next frame. Unity loads in the
			// background, and its progress moves as loading goes on.
			request.m_Asset = Load(path, type);
			request.progress = 0.5f;
			EngineLoop.DoneNextFrame(request);
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded and the Load cache is kept; the operation only completes on the
			// next frame. Unity frees assets that nothing references any longer.
			AsyncOperation op = new AsyncOperation();
			EngineLoop.DoneNextFrame(op);
			return op;
		}

		// ---- files ----

		static string Clean(string path)
		{
			return path.Replace('\\', '/').Trim().Trim('/');
		}

		static string StripExtension(string rel)
		{
			int slash = rel.LastIndexOf('/');
			int dot = rel.LastIndexOf('.');
			return dot > slash + 0 && dot > 0 ? rel.Substring(0, dot) : rel;
		}

		static bool IsText(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			return Array.IndexOf(s_TextExtensions, ext) >= 0;
		}

		static bool Suits(string file, Type type)
		{
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return Path.GetExtension(file).ToLowerInvariant() == ".json";
			if (type == typeof(Object) || type == typeof(TextAsset))
				return IsText(file);
			// Only text files (for Object or TextAsset) and .json files (for a ScriptableObject
			// type) are collected from a folder. For Sprite, AudioClip, GameObject or any other
			// type, a folder path gives an empty array, even though Load of a single path gives a
			// placeholder for most of those types. Unity returns every asset of the type in the
			// folder.
			return false;
		}

		// The file that holds the asset at path, for that type: a text file for TextAsset, a .json for a ScriptableObject.
		static string FindFile(string path, Type type)
		{
			if (path.Length == 0)
				return null;
			string full = Path.Combine(root, path);
			string dir = Path.GetDirectoryName(full);
			string leaf = Path.GetFileName(full);
			if (!Directory.Exists(dir))
				return null;
			List<string> candidates = new List<string>();
			foreach (string file in Directory.GetFiles(dir))
			{
				string fileName = Path.GetFileName(file);
				if (fileName == leaf || StripExtension(fileName) == leaf)
					candidates.Add(file);
			}
			if (candidates.Count == 0)
				return null;
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return candidates.Find(delegate (string f) { return Path.GetExtension(f).ToLowerInvariant() == ".json"; });
			foreach (string ext in s_TextExtensions)
			{
				string match = candidates.Find(delegate (string f) { return Path.GetExtension(f).ToLowerInvariant() == ext; });
				if (match != null)
					return match;
			}
			return candidates.Find(delegate (string f) { return Path.GetFileName(f) == leaf; });
		}

		static Object LoadUncached(string path, Type type)
		{
			string leaf = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				return null;
			// Without a type, a .json file comes back as a TextAsset even when it holds a
			// ScriptableObject's fields. Any non-text file gives null, save the .wav case below.
			// Unity's Load(path) returns whatever asset sits at the path, in its own type.
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				string file = FindFile(path, typeof(TextAsset));
				// A sound shipped as a blank .wav answers a blank clip.
				if (file == null && type == typeof(Object) && File.Exists(Path.Combine(root, path + ".wav")))
					return Placeholder(typeof(AudioClip), leaf);
				return file != null ? new TextAsset(File.ReadAllBytes(file), leaf) : null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				string file = FindFile(path, type);
				return file != null ? LoadScriptableObject(file, type, leaf) : null;
			}
			return Placeholder(type, leaf);
		}

		// A blank object of an engine asset type (the art does not ship).
		internal static Object Placeholder(Type type, string name)
		{
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || type == typeof(GameObject)
				|| typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
				return null;
			Object obj = null;
			try
			{
				obj = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				ConstructorInfo best = null;
				foreach (ConstructorInfo ci in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (best == null || ci.GetParameters().Length < best.GetParameters().Length)
						best = ci;
				}
				if (best != null)
				{
					ParameterInfo[] ps = best.GetParameters();
					object[] args = new object[ps.Length];
					for (int i = 0; i < ps.Length; i++)
						args[i] = ps[i].ParameterType == typeof(string) ? "" : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
					try
					{
						obj = (Object)best.Invoke(args);
					}
					catch (TargetInvocationException)
					{
						obj = null;
					}
				}
			}
			catch (TargetInvocationException)
			{
				obj = null;
			}
			if (obj != null)
				obj.name = name;
			return obj;
		}

		// ---- ScriptableObject from JSON ----

		static Object LoadScriptableObject(string file, Type type, string name)
		{
			ScriptableObject so = ScriptableObject.CreateUnawakened(type);
			if (so == null)
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					if (doc.RootElement.ValueKind == JsonValueKind.Object)
						JsonFields.Fill(so, type, doc.RootElement, 0);
				}
			}
			catch (JsonException e)
			{
				Debug.LogError("Resources: " + file + " is not valid JSON: " + e.Message);
				Object.DestroyImmediate(so);
				return null;
			}
			so.name = name;
			ISerializationCallbackReceiver receiver = so as ISerializationCallbackReceiver;
			if (receiver != null)
				receiver.OnAfterDeserialize();
			ScriptableObject.SendCreated(so);
			return so;
		}
	}

	// Fills serialized fields from a JSON object by field name, as Unity deserializes an asset.
	internal static class JsonFields
	{
		const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(ValueType)
				|| t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		}

		internal static void Fill(object target, Type type, JsonElement json, int depth)
		{
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(FieldFlags))
				{
					if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral)
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					if (!ObjectCloner.IsSerializable(f.FieldType, 0))
						continue;
					JsonElement value;
					if (!json.TryGetProperty(f.Name, out value))
						continue;
					object converted;
					if (TryConvert(value, f.FieldType, f.GetValue(target), depth, out converted))
						f.SetValue(target, converted);
				}
			}
		}

		// An asset written inside the JSON of another: a ScriptableObject of its fields (its "name" is the object's name),
		// or a blank object of an engine asset type; null for a GameObject or component.
		static Object Embedded(JsonElement el, Type t, int depth)
		{
			JsonElement nameElement;
			string name = el.TryGetProperty("name", out nameElement) && nameElement.ValueKind == JsonValueKind.String ? nameElement.GetString() : "";
			if (!typeof(ScriptableObject).IsAssignableFrom(t))
				return Resources.Placeholder(t, name);
			if (t.IsAbstract)
				return null;
			ScriptableObject so = ScriptableObject.CreateUnawakened(t);
			Fill(so, t, el, depth + 1);
			so.name = name;
			ISerializationCallbackReceiver receiver = so as ISerializationCallbackReceiver;
			if (receiver != null)
				receiver.OnAfterDeserialize();
			ScriptableObject.SendCreated(so);
			return so;
		}

		static bool TryConvert(JsonElement el, Type t, object existing, int depth, out object result)
		{
			result = null;
			// A JSON null sets any reference field to null, a serializable class field included,
			// while a value-type field keeps what it had. Unity's deserializer never leaves a
			// serializable class field null.
			if (el.ValueKind == JsonValueKind.Null || el.ValueKind == JsonValueKind.Undefined)
				return !t.IsValueType;
			try
			{
				if (t == typeof(string))
				{
					result = el.ValueKind == JsonValueKind.String ? el.GetString() : el.GetRawText();
					return true;
				}
				if (t == typeof(bool))
				{
					if (el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False)
						result = el.GetBoolean();
					else if (el.ValueKind == JsonValueKind.Number)
						result = el.GetDouble() != 0;
					else
						result = el.GetString() == "1" || string.Equals(el.GetString(), "true", StringComparison.OrdinalIgnoreCase);
					return true;
				}
				if (t.IsEnum)
				{
					if (el.ValueKind == JsonValueKind.Number)
						result = Enum.ToObject(t, el.GetInt64());
					else
					{
						string s = el.GetString();
						long n;
						if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
							result = Enum.ToObject(t, n);
						else
							result = Enum.Parse(t, s, true);
					}
					return true;
				}
				if (t.IsPrimitive)
				{
					double d;
					if (el.ValueKind == JsonValueKind.Number)
						d = el.GetDouble();
					else if (el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False)
						d = el.GetBoolean() ? 1 : 0;
					else
						d = double.Parse(el.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture);
					if (t == typeof(float))
						result = (float)d;
					else if (t == typeof(double))
						result = d;
					else if (t == typeof(char))
						result = el.ValueKind == JsonValueKind.String && el.GetString().Length == 1 ? el.GetString()[0] : (char)d;
					else if (el.ValueKind == JsonValueKind.Number && (t == typeof(long) || t == typeof(ulong)))
						result = t == typeof(long) ? (object)el.GetInt64() : el.GetUInt64();
					else
						result = Convert.ChangeType(Math.Round(d), t, CultureInfo.InvariantCulture);
					return true;
				}
				if (typeof(Object).IsAssignableFrom(t))
				{
					if (el.ValueKind == JsonValueKind.String && el.GetString().Length > 0)
						result = Resources.Load(el.GetString(), t);
					else if (el.ValueKind == JsonValueKind.Object && depth < MaxDepth)
						result = Embedded(el, t, depth);
					return true;
				}
				if (depth >= MaxDepth)
					return false;
				if (t.IsArray)
				{
					if (el.ValueKind != JsonValueKind.Array)
						return false;
					Type et = t.GetElementType();
					Array array = Array.CreateInstance(et, el.GetArrayLength());
					int i = 0;
					foreach (JsonElement item in el.EnumerateArray())
					{
						object value;
						if (TryConvert(item, et, null, depth + 1, out value))
							array.SetValue(value, i);
						i++;
					}
					result = array;
					return true;
				}
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					if (el.ValueKind != JsonValueKind.Array)
						return false;
					Type et = t.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(t);
					foreach (JsonElement item in el.EnumerateArray())
					{
						object value;
						list.Add(TryConvert(item, et, null, depth + 1, out value) ? value : (et.IsValueType ? Activator.CreateInstance(et) : null));
					}
					result = list;
					return true;
				}
				if (el.ValueKind != JsonValueKind.Object)
					return false;
				object instance = ObjectCloner.New(t);
				Fill(instance, t, el, depth + 1);
				ISerializationCallbackReceiver receiver = instance as ISerializationCallbackReceiver;
				if (receiver != null)
					receiver.OnAfterDeserialize();
				result = instance;
				return true;
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException || e is OverflowException)
			{
				Debug.LogWarning("Resources: cannot read the value " + el.GetRawText() + " as " + t.Name + ": " + e.Message);
				return false;
			}
		}
	}
}
