// Stand-in for the Unity engine: UnityEngine.Object (name, Destroy, DontDestroyOnLoad, Instantiate, FindObjectsOfType,
// and Unity's null rule: a destroyed object compares equal to null and is false as a bool).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_LastInstanceID;

		internal readonly int m_InstanceID;
		internal bool m_Destroyed;
		string m_Name;

		public Object()
		{
			m_InstanceID = Interlocked.Decrement(ref s_LastInstanceID);
			m_Name = "";
		}

		/// <summary>
		/// The name; a component shares the name of its GameObject.
		/// </summary>
		public string name
		{
			get
			{
				Component c = this as Component;
				if (c != null && c.m_GameObject != null)
					return c.m_GameObject.name;
				return m_Name;
			}
			set
			{
				Component c = this as Component;
				if (c != null && c.m_GameObject != null)
					c.m_GameObject.name = value;
				else
					m_Name = value ?? "";
			}
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		/// <summary>
		/// The same object; a destroyed object also equals null.
		/// </summary>
		public override bool Equals(object other)
		{
			return other == null ? m_Destroyed : ReferenceEquals(this, other);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Unity's null rule: a destroyed object counts as null; a null reference equals any destroyed object.
		static bool Gone(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !Gone(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null || (object)b == null)
				return Gone(a) && Gone(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		// ---- destroy ----

		/// <summary>
		/// Destroys the object after t seconds of scaled time; with no delay, at the end of the current frame (at once
		/// when no frame is running).
		/// </summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			EngineLoop.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// Keeps a root GameObject (or the GameObject of a component) when a scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if ((object)target == null || target.m_Destroyed)
				return;
			GameObject go = target as GameObject;
			if (go == null)
			{
				Component c = target as Component;
				if (c != null)
					go = c.m_GameObject;
			}
			if (go == null)
				return;
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad keeps only root objects; '" + go.name + "' has a parent.");
				return;
			}
			UnityEngine.SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go);
		}

		// ---- instantiate ----

		public static Object Instantiate(Object original)
		{
			CheckNullArgument(original);
			return ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			CheckNullArgument(original);
			return ObjectCloner.Clone(original, parent, true, instantiateInWorldSpace, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			CheckNullArgument(original);
			return ObjectCloner.CloneAt(original, null, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		static void CheckNullArgument(Object original)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("Instantiate was given no object (null or destroyed).");
		}

		// ---- find ----

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<Object> found = EngineLoop.FindObjects(typeof(T), includeInactive);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)found[i];
			return result;
		}
	}
}
