// Stand-in for the Unity engine: GameObject (components, activity, tag and layer, Find, SendMessage, scene).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// The scene of a root object (a child belongs to the scene of its root).
		internal int m_SceneHandle;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			if (components == null)
				return;
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (register)
				EngineLoop.Register(this, SceneManager.activeSceneHandle);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is accepted as the layer in this stub, unlike Unity, which takes only 0 to 31
		/// and logs an error for any other value.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string becomes the tag here, and null or empty turns into "Untagged". Unity
			// accepts only tags defined in the project's Tag Manager and reports an error for any
			// other.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public Scene scene
		{
			get
			{
				Transform root = m_Transform.root;
				return new Scene(root.m_GameObject.m_SceneHandle);
			}
		}

		// ---- activity ----

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed)
					return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Activates or deactivates the object; OnEnable/OnDisable go down the tree to every behaviour whose activity changes.
		/// </summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
				EngineLoop.ActivityChanged(this, now);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return EngineLoop.AddComponent(this, componentType);
		}

		/// <summary>
		/// For a T that is neither a component type nor an interface, this stub just returns the
		/// default value, while Unity throws an ArgumentException.
		/// </summary>
		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents<T>(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
			{
				if (c is T)
					results.Add((T)(object)c);
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!includeInactive && !child.m_GameObject.m_ActiveSelf)
					continue;
				c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren<T>(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found);
			foreach (Component c in found)
				results.Add((T)(object)c);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					found.Add(c);
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!includeInactive && !child.m_GameObject.m_ActiveSelf)
					continue;
				child.m_GameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentInParent<T>(false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInParent(typeof(T), includeInactive);
		}

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				GameObject go = t.m_GameObject;
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				Component c = go.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		// ---- find ----

		/// <summary>
		/// The first active GameObject with this name; a name with '/' is a path of names down the hierarchy
		/// ("/a/b" starts at a root).
		/// </summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool fromRoot = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				Transform t = go.m_Transform;
				bool match = true;
				for (int i = parts.Length - 1; i >= 0; i--)
				{
					if (t == null || t.m_GameObject.name != parts[i])
					{
						match = false;
						break;
					}
					if (i > 0)
						t = t.m_Parent;
				}
				if (match && (!fromRoot || t.m_Parent == null))
					return go;
			}
			return null;
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// Calls the method of that name on every MonoBehaviour of this object (an inactive object gets no message).
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("Nothing on '" + name + "' took the message " + methodName + ".");
		}

		bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
					continue;
				if (ScriptMessages.HasMethod(mb.GetType(), methodName, value))
				{
					received = true;
					ScriptMessages.InvokeByName(mb, methodName, value, true);
				}
			}
			return received;
		}
	}
}
