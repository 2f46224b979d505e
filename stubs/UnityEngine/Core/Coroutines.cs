// Stand-in for the Unity engine: the coroutine and Invoke scheduler behind MonoBehaviour, run by EngineLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

		sealed class InvokeEntry
		{
			internal MonoBehaviour target;
			internal string methodName;
			internal float due;
			internal float rate;
			internal bool cancelled;
		}

		// ---- coroutines ----

		/// <summary>
		/// Starts a coroutine: it runs at once up to its first yield.
		/// </summary>
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("No coroutine starts on '" + owner.name + "': its object is inactive or destroyed.");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.m_Done = true;
					return;
				}
				if (co.m_Done)
					return;
				if (!moved)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0)
					{
						co.m_Done = true;
						return;
					}
					continue;
				}
				object y = top.Current;
				co.m_YieldFrame = Time.frameCount;
				co.m_WaitOn = y;
				if (y == null)
				{
					co.m_Wait = CoroutineWait.NextFrame;
					return;
				}
				WaitForSeconds seconds = y as WaitForSeconds;
				if (seconds != null)
				{
					co.m_Wait = CoroutineWait.Seconds;
					co.m_WaitUntil = Time.time + seconds.m_Seconds;
					return;
				}
				if (y is WaitForFixedUpdate)
				{
					co.m_Wait = CoroutineWait.FixedUpdate;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					co.m_Wait = CoroutineWait.EndOfFrame;
					return;
				}
				Coroutine other = y as Coroutine;
				if (other != null)
				{
					if (other.m_Done)
						continue;
					co.m_Wait = CoroutineWait.Coroutine;
					return;
				}
				if (y is AsyncOperation)
				{
					co.m_Wait = CoroutineWait.Operation;
					return;
				}
				CustomYieldInstruction custom = y as CustomYieldInstruction;
				if (custom != null)
				{
					bool wait;
					try
					{
						wait = custom.keepWaiting;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						co.m_Done = true;
						return;
					}
					if (!wait)
						continue;
					co.m_Wait = CoroutineWait.Custom;
					return;
				}
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				co.m_Wait = CoroutineWait.NextFrame;
				return;
			}
		}

		static void ResumeCoroutines(CoroutineWait phase)
		{
			if (s_Coroutines.Count == 0)
				return;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
					continue;
				MonoBehaviour owner = co.m_Owner;
				if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
				{
					co.m_Done = true;
					continue;
				}
				if (Ready(co, phase))
					Advance(co);
			}
		}

		static bool Ready(Coroutine co, CoroutineWait phase)
		{
			if (phase == CoroutineWait.FixedUpdate || phase == CoroutineWait.EndOfFrame)
				return co.m_Wait == phase;
			bool laterFrame = Time.frameCount > co.m_YieldFrame;
			try
			{
				switch (co.m_Wait)
				{
					case CoroutineWait.NextFrame:
						return laterFrame;
					case CoroutineWait.Seconds:
						return laterFrame && Time.time >= co.m_WaitUntil;
					case CoroutineWait.Custom:
						return laterFrame && !((CustomYieldInstruction)co.m_WaitOn).keepWaiting;
					case CoroutineWait.Operation:
						AsyncOperation op = (AsyncOperation)co.m_WaitOn;
						if (!op.isDone)
							return false;
						op.MarkDone();
						return laterFrame;
					case CoroutineWait.Coroutine:
						return ((Coroutine)co.m_WaitOn).m_Done;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.m_Done = true;
			}
			return false;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle, string methodName)
		{
			foreach (Coroutine co in s_Coroutines)
			{
				if (co.m_Owner != owner || co.m_Done)
					continue;
				if ((routine != null && co.m_Routine == routine) || (handle != null && co == handle)
					|| (methodName != null && co.m_MethodName == methodName))
					co.m_Done = true;
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Coroutines)
			{
				if (co.m_Owner == owner)
					co.m_Done = true;
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
		{
			InvokeEntry entry = new InvokeEntry();
			entry.target = target;
			entry.methodName = methodName;
			entry.due = Time.time + Math.Max(time, 0f);
			entry.rate = repeatRate;
			s_Invokes.Add(entry);
		}

		internal static void CancelInvoke(MonoBehaviour target, string methodName)
		{
			foreach (InvokeEntry entry in s_Invokes)
			{
				if (entry.target == (object)target && (methodName == null || entry.methodName == methodName))
					entry.cancelled = true;
			}
		}

		static void RunInvokes()
		{
			if (s_Invokes.Count == 0)
				return;
			float now = Time.time;
			foreach (InvokeEntry entry in s_Invokes.ToArray())
			{
				if (entry.cancelled || entry.target.m_Destroyed)
				{
					entry.cancelled = true;
					continue;
				}
				if (entry.due > now)
					continue;
				if (entry.rate > 0f)
					entry.due += entry.rate;
				else
					entry.cancelled = true;
				if (!ScriptMessages.HasMethod(entry.target.GetType(), entry.methodName))
				{
					Debug.LogError("Invoke found no method " + entry.methodName + " on " + entry.target.GetType().Name + ".");
					entry.cancelled = true;
					continue;
				}
				ScriptMessages.InvokeByName(entry.target, entry.methodName, null, false);
			}
			s_Invokes.RemoveAll(delegate (InvokeEntry e) { return e.cancelled; });
		}
	}
}
