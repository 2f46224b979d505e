// Stand-in for the Unity engine: Object.Instantiate. A GameObject is copied with its children and components; the copy
// gets the serialized fields of each script (public or [SerializeField], of serializable types; nested serializable
// classes, arrays and lists copied by value) and all the state of engine components; a reference to an object inside
// the original hierarchy points to its counterpart in the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;

		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool useParent, bool instantiateInWorldSpace, Vector3 position, Quaternion rotation)
		{
			GameObject source = SourceObject(original);
			if (source == null)
				return CloneAsset(original);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			Transform st = source.m_Transform;
			Transform ct = copy.m_Transform;
			if (useParent && parent != null)
			{
				Place(copy, parent);
				if (instantiateInWorldSpace)
				{
					ct.position = st.position;
					ct.rotation = st.rotation;
					ct.localScale = Divide(st.lossyScale, parent.lossyScale);
				}
			}
			else
			{
				Place(copy, null);
				ct.position = st.position;
				ct.rotation = st.rotation;
			}
			return Finish(original, copy, map);
		}

		internal static Object CloneAt(Object original, Transform parent, Vector3 position, Quaternion rotation)
		{
			GameObject source = SourceObject(original);
			if (source == null)
				return CloneAsset(original);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			Place(copy, parent);
			copy.m_Transform.position = position;
			copy.m_Transform.rotation = rotation;
			return Finish(original, copy, map);
		}

		static GameObject SourceObject(Object original)
		{
			GameObject go = original as GameObject;
			if (go != null)
				return go;
			Component c = original as Component;
			return c != null ? c.m_GameObject : null;
		}

		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		// Copies the objects and components of a tree, with no message and not yet registered.
		static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			map[source] = copy;
			if (source.m_Transform is RectTransform)
			{
				RectTransform rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
				rt.m_GameObject = copy;
				copy.m_Components[0] = rt;
				copy.m_Transform = rt;
			}
			copy.m_Transform.CopyLocalFrom(source.m_Transform);
			map[source.m_Transform] = copy.m_Transform;
			for (int i = 1; i < source.m_Components.Count; i++)
			{
				Component sc = source.m_Components[i];
				if (sc.m_Destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
				Behaviour sb = sc as Behaviour;
				if (sb != null)
					((Behaviour)cc).m_Enabled = sb.m_Enabled;
				EngineLoop.Attach(copy, cc);
				map[sc] = cc;
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				if (child.m_GameObject.m_Destroyed)
					continue;
				GameObject childCopy = CopyTree(child.m_GameObject, map);
				childCopy.m_Transform.m_Parent = copy.m_Transform;
				copy.m_Transform.m_Children.Add(childCopy.m_Transform);
			}
			return copy;
		}

		// Registers the copied tree and puts its root under parent (or at the root of the active scene).
		static void Place(GameObject copy, Transform parent)
		{
			RegisterTree(copy);
			if (parent != null)
			{
				copy.m_Transform.m_Parent = parent;
				parent.m_Children.Add(copy.m_Transform);
			}
			else
				SceneManager.AddRoot(copy, SceneManager.activeSceneHandle);
		}

		static void RegisterTree(GameObject go)
		{
			EngineLoop.RegisterUnplaced(go);
			foreach (Transform child in go.m_Transform.m_Children)
				RegisterTree(child.m_GameObject);
		}

		static Object Finish(Object original, GameObject copy, Dictionary<object, object> map)
		{
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				Component sc = pair.Key as Component;
				if (sc == null || sc is Transform)
					continue;
				CopyFields(sc, pair.Value, sc.GetType(), map, 0);
			}
			copy.name = copy.name + "(Clone)";
			if (copy.activeInHierarchy)
				EngineLoop.ActivityChanged(copy, true);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			CopyFields(original, copy, original.GetType(), map, 0);
			copy.name = original.name + "(Clone)";
			ScriptableObject so = copy as ScriptableObject;
			if (so != null)
				ScriptableObject.SendCreated(so);
			return copy;
		}

		// ---- fields ----

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
		}

		static bool IsEngineType(Type t)
		{
			return t.Assembly == s_EngineAssembly;
		}

		internal static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(FieldFlags))
				{
					if (!ShouldCopy(f, engine))
						continue;
					object value;
					if (TryCopy(f.GetValue(source), map, depth, engine, out value))
						f.SetValue(target, value);
				}
			}
		}

		static bool ShouldCopy(FieldInfo f, bool engine)
		{
			if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral)
				return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			if (engine)
				return true;
			if (f.IsInitOnly)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializable(f.FieldType, 0);
		}

		// What Unity serializes in a script's field.
		internal static bool IsSerializable(Type t, int depth)
		{
			if (depth > 1)
				return false;
			// decimal passes as serializable here, so decimal fields are copied on clone and read
			// from JSON by JsonFields.Fill; Unity's serializer does not serialize decimal fields.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(t.GetGenericArguments()[0], depth + 1);
			if (t.IsGenericTypeDefinition || t.IsInterface || t.IsAbstract || t == typeof(object))
				return false;
			if (IsEngineType(t))
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		// A copy of a field's value: objects inside the cloned tree are replaced by their copies, serializable values
		// copied deep. Answers false when the value is not copied (the target keeps what its constructor set).
		static bool TryCopy(object value, Dictionary<object, object> map, int depth, bool engine, out object copy)
		{
			copy = value;
			// A null field stays null in the copy, even a field whose type is a serializable
			// class. Unity's serializer keeps no null for such a field and gives the copy a new
			// instance of that class.
			if (value == null)
				return true;
			Object uo = value as Object;
			if (uo != null)
			{
				object mapped;
				if (map.TryGetValue(uo, out mapped))
					copy = mapped;
				return true;
			}
			Type vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || vt == typeof(string) || vt == typeof(decimal))
				return true;
			if (value is Delegate)
				return false;
			if (depth >= MaxDepth)
			{
				copy = null;
				return !vt.IsValueType;
			}
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
					return engine;
				Type et = vt.GetElementType();
				Array result = Array.CreateInstance(et, array.Length);
				if (!typeof(Delegate).IsAssignableFrom(et))
				{
					for (int i = 0; i < array.Length; i++)
					{
						object item;
						if (TryCopy(array.GetValue(i), map, depth + 1, engine, out item))
							result.SetValue(item, i);
					}
				}
				copy = result;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList result = (IList)Activator.CreateInstance(vt);
				if (!typeof(Delegate).IsAssignableFrom(vt.GetGenericArguments()[0]))
				{
					foreach (object element in list)
					{
						object item;
						if (TryCopy(element, map, depth + 1, engine, out item))
							result.Add(item);
					}
				}
				copy = result;
				return true;
			}
			if (vt.IsValueType)
			{
				if (!IsEngineType(vt) && !vt.IsDefined(typeof(SerializableAttribute), false))
					return engine;
				object box = value;
				CopyFields(value, box, vt, map, depth + 1);
				copy = box;
				return true;
			}
			bool engineClass = IsEngineType(vt);
			if (!engineClass && !(vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly))
				return false;
			object instance = New(vt);
			CopyFields(value, instance, vt, map, depth + 1);
			copy = instance;
			return true;
		}

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
