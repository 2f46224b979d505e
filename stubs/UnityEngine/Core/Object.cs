// Stand-in for the Unity engine: UnityEngine.Object (name, instance id, Destroy, DontDestroyOnLoad, Instantiate, Find*,
// and Unity's null rule: a destroyed object compares equal to null and is false as a bool).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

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

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override bool Equals(object other)
		{
			Object otherAsObject = other as Object;
			if (otherAsObject == null && other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, otherAsObject);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull)
				return true;
			if (rhsNull)
				return lhs.m_Destroyed;
			if (lhsNull)
				return rhs.m_Destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static implicit operator bool(Object exists)
		{
			return !CompareBaseObjects(exists, null);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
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

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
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
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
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

		public static Object Instantiate(Object original, Transform parent)
		{
			return Instantiate(original, parent, false);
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

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			CheckNullArgument(original);
			return ObjectCloner.CloneAt(original, parent, position, rotation);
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

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		static void CheckNullArgument(Object original)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
		}

		// ---- find ----

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T), false);
		}

		public static T FindObjectOfType<T>(bool includeInactive) where T : Object
		{
			return (T)FindObjectOfType(typeof(T), includeInactive);
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectOfType(type, false);
		}

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			List<Object> found = EngineLoop.FindObjects(type, includeInactive, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<Object> found = EngineLoop.FindObjects(typeof(T), includeInactive, false);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)found[i];
			return result;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return FindObjectsOfType(type, false);
		}

		public static Object[] FindObjectsOfType(Type type, bool includeInactive)
		{
			List<Object> found = EngineLoop.FindObjects(type, includeInactive, false);
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < result.Length; i++)
				result[i] = found[i];
			return result;
		}
	}
}
