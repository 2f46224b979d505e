// Stand-in for the Unity engine: Component, Behaviour (enabled, with OnEnable/OnDisable) and MonoBehaviour (coroutines,
// Invoke by method name). The lifecycle messages themselves are sent by EngineLoop.
using System;
using System.Collections;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		/// <summary>
		/// Only RequireReceiver is defined in this stub; Unity also has DontRequireReceiver.
		/// </summary>
		RequireReceiver = 0
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject != null ? m_GameObject.transform : null; }
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>(false);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		// OnEnable has run and OnDisable has not run since.
		internal bool m_EnableCalled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				EngineLoop.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_EnableCalled; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal ScriptMessages m_Messages;
		internal Action m_Update;
		internal Action m_FixedUpdate;
		internal Action m_LateUpdate;

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("StartCoroutine was given no routine.");
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = ScriptMessages.InvokeByName(this, methodName, value, true);
			IEnumerator routine = result as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("No coroutine method " + methodName + " on " + GetType().Name + ".");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		/// <summary>
		/// Only the by-name form exists in this stub; Unity's StopCoroutine also takes the
		/// IEnumerator or the Coroutine handle, which EngineLoop.StopCoroutines could already
		/// match.
		/// </summary>
		public void StopCoroutine(string methodName)
		{
			EngineLoop.StopCoroutines(this, null, null, methodName);
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopAllCoroutines(this);
		}

		// ---- invoke by name ----

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (repeatRate <= 0.00001f && repeatRate != 0f)
				throw new UnityException("InvokeRepeating of " + methodName + ": a repeat rate of " + repeatRate + " is too small.");
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}
	}
}
