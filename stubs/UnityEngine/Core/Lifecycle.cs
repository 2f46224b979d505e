// Stand-in for the Unity engine: the object lifecycle behind EngineLoop (AddComponent with Awake/OnEnable, activation
// down the tree, enabled changes, Destroy with OnDisable/OnDestroy).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		// ---- components ----

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null)
			{
				Debug.LogError("AddComponent was given no type.");
				return null;
			}
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent: " + type.Name + " is not a component type.");
				return null;
			}
			if (go.m_Destroyed)
				return null;
			if (type == typeof(Transform))
				return go.m_Transform;
			if (type == typeof(RectTransform))
			{
				if (!(go.m_Transform is RectTransform))
					ReplaceTransform(go, new RectTransform());
				return go.m_Transform;
			}
			// Only the first type named by each RequireComponent is added here. Unity's attribute
			// can name up to three types and adds every one that is missing.
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (go.GetComponent(req.m_Type0) == null)
					AddComponent(go, req.m_Type0);
			}
			// No DisallowMultipleComponent check is made, so a second component of such a type is
			// created and attached. Unity refuses to add it.
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(go, c);
			if (go.activeInHierarchy)
				Wake(go, c);
			return c;
		}

		// Puts a new component on an object without any message.
		internal static void Attach(GameObject go, Component c)
		{
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.m_Messages = ScriptMessages.For(mb.GetType());
				s_Behaviours.Add(mb);
			}
		}

		// Awake (once) and OnEnable (when enabled) for a component of an active object.
		static void Wake(GameObject go, Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null)
				return;
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, mb.m_Messages.Awake, null);
			}
			if (b.m_Enabled && !b.m_EnableCalled && !b.m_Destroyed && c.m_GameObject == go && go.activeInHierarchy)
			{
				b.m_EnableCalled = true;
				if (mb != null)
					Send(mb, mb.m_Messages.OnEnable, null);
			}
		}

		internal static void ReplaceTransform(GameObject go, Transform replacement)
		{
			Transform old = go.m_Transform;
			replacement.m_GameObject = go;
			replacement.CopyLocalFrom(old);
			replacement.hasChanged = true;
			replacement.m_Parent = old.m_Parent;
			List<Transform> siblings = old.m_Parent != null ? old.m_Parent.m_Children : SceneManager.RootsOf(go);
			if (siblings != null)
			{
				int index = siblings.IndexOf(old);
				if (index >= 0)
					siblings[index] = replacement;
			}
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = replacement;
				replacement.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Parent = null;
			go.m_Components[0] = replacement;
			go.m_Transform = replacement;
			old.m_Destroyed = true;
		}

		// ---- activity ----

		internal static void ActivityChanged(GameObject go, bool nowActive)
		{
			if (nowActive)
				Activate(go);
			else
				Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					return;
				if (c.m_Destroyed || c.m_GameObject != go)
					continue;
				Wake(go, c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					return;
				GameObject cg = child.m_GameObject;
				if (child.m_Parent == go.m_Transform && cg.m_ActiveSelf && !cg.m_Destroyed)
					Activate(cg);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || c.m_GameObject != go)
					continue;
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null)
					StopAllCoroutines(mb);
				if (b.m_EnableCalled)
				{
					b.m_EnableCalled = false;
					if (mb != null)
						Send(mb, mb.m_Messages.OnDisable, null);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				GameObject cg = child.m_GameObject;
				if (child.m_Parent == go.m_Transform && cg.m_ActiveSelf && !cg.m_Destroyed)
					Deactivate(cg);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			GameObject go = b.m_GameObject;
			if (go == null || b.m_Destroyed || !go.activeInHierarchy)
				return;
			MonoBehaviour mb = b as MonoBehaviour;
			if (b.m_Enabled)
			{
				if (mb != null && !mb.m_Awoken)
				{
					Wake(go, b);
					return;
				}
				if (!b.m_EnableCalled)
				{
					b.m_EnableCalled = true;
					if (mb != null)
						Send(mb, mb.m_Messages.OnEnable, null);
				}
			}
			else if (b.m_EnableCalled)
			{
				b.m_EnableCalled = false;
				if (mb != null)
					Send(mb, mb.m_Messages.OnDisable, null);
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f)
				s_TimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			else if (s_InFrame)
			{
				if (!s_PendingDestroys.Contains(obj))
					s_PendingDestroys.Add(obj);
			}
			else
				DestroyNow(obj);
		}

		static void ProcessDestroys()
		{
			if (s_TimedDestroys.Count > 0)
			{
				float now = Time.time;
				foreach (KeyValuePair<Object, float> entry in s_TimedDestroys.ToArray())
				{
					if (entry.Value <= now)
					{
						s_TimedDestroys.Remove(entry);
						if (!s_PendingDestroys.Contains(entry.Key))
							s_PendingDestroys.Add(entry.Key);
					}
				}
			}
			for (int guard = 0; s_PendingDestroys.Count > 0 && guard < 10000; guard++)
			{
				Object obj = s_PendingDestroys[0];
				s_PendingDestroys.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Transform t = obj as Transform;
			if (t != null)
			{
				Debug.LogError("A Transform goes only with its GameObject; destroy the GameObject.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				DestroyComponent(c);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				ScriptMessages m = ScriptMessages.For(so.GetType());
				if (m.OnDisable != null)
					ScriptMessages.Call(so, m.OnDisable, null);
				if (m.OnDestroy != null)
					ScriptMessages.Call(so, m.OnDestroy, null);
				s_Assets.Remove(so);
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy)
				Deactivate(go);
			SendDestroy(go);
			Unlink(go.m_Transform);
			go.m_Transform.m_Parent = null;
			MarkDestroyed(go);
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
					continue;
				StopAllCoroutines(mb);
				CancelInvoke(mb, null);
				if (mb.m_Awoken)
					Send(mb, mb.m_Messages.OnDestroy, null);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (!child.m_GameObject.m_Destroyed)
					SendDestroy(child.m_GameObject);
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_Destroyed = true;
			s_GameObjectsRemoved++;
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed)
				{
					c.m_Destroyed = true;
					if (c is MonoBehaviour)
					{
						s_BehavioursRemoved++;
						StopAllCoroutines((MonoBehaviour)c);
						CancelInvoke((MonoBehaviour)c, null);
					}
				}
			}
			foreach (Transform child in go.m_Transform.m_Children)
			{
				if (!child.m_GameObject.m_Destroyed)
					MarkDestroyed(child.m_GameObject);
			}
		}

		static void DestroyComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			MonoBehaviour mb = c as MonoBehaviour;
			if (b != null && b.m_EnableCalled)
			{
				b.m_EnableCalled = false;
				if (mb != null)
					Send(mb, mb.m_Messages.OnDisable, null);
			}
			if (mb != null)
			{
				StopAllCoroutines(mb);
				CancelInvoke(mb, null);
				if (mb.m_Awoken)
					Send(mb, mb.m_Messages.OnDestroy, null);
				s_BehavioursRemoved++;
			}
			c.m_Destroyed = true;
			if (c.m_GameObject != null)
				c.m_GameObject.m_Components.Remove(c);
		}

		// Takes a transform out of its parent's children or its scene's roots.
		internal static void Unlink(Transform t)
		{
			if (t.m_Parent != null)
				t.m_Parent.m_Children.Remove(t);
			else
				SceneManager.RemoveRoot(t.m_GameObject);
		}
	}
}
