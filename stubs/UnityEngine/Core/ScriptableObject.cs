// Stand-in for the Unity engine: ScriptableObject (data assets; Awake and OnEnable on creation) and TextAsset.
using System;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			EngineLoop.RegisterAsset(this);
		}

		// A new instance without its Awake/OnEnable yet (Resources fills its fields first).
		internal static ScriptableObject CreateUnawakened(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError((type != null ? type.Name : "null") + " is not a ScriptableObject type; no asset is made.");
				return null;
			}
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}

		internal static void SendCreated(ScriptableObject so)
		{
			ScriptMessages m = ScriptMessages.For(so.GetType());
			if (m.Awake != null)
				ScriptMessages.Call(so, m.Awake, null);
			if (m.OnEnable != null && !so.m_Destroyed)
				ScriptMessages.Call(so, m.OnEnable, null);
		}
	}

	public class TextAsset : Object
	{
		byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes, string name)
		{
			m_Bytes = bytes ?? new byte[0];
			this.name = name;
		}

		/// <summary>
		/// The contents as UTF-8 text (a byte order mark is left out).
		/// </summary>
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public byte[] bytes
		{
			get { return (byte[])m_Bytes.Clone(); }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
