// Stand-in for the Unity engine: UnityEngine.Events (UnityAction and UnityEvent, whose Invoke calls the listeners added at run time).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		/// <summary>Calls each listener in the order added; listeners added or removed meanwhile count from the next Invoke.</summary>
		public void Invoke()
		{
			UnityAction[] calls = listeners.ToArray();
			for (int i = 0; i < calls.Length; i++)
				calls[i]();
		}
	}
}
