// Stand-in for the Unity engine: what a coroutine can yield (YieldInstruction, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction) and the Coroutine handle.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>
	/// A wait the coroutine keeps up while keepWaiting answers true (checked once a frame).
	/// </summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	/// <summary>
	/// Waits the given seconds of real time (not slowed by timeScale), counted from when it is made.
	/// </summary>
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_End;

		public WaitForSecondsRealtime(float seconds)
		{
			m_End = Time.realtimeSinceStartup + seconds;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < m_End; }
		}
	}

	/// <summary>
	/// A running coroutine (MonoBehaviour.StartCoroutine); another coroutine can yield it to wait until it ends.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal IEnumerator m_Routine;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal CoroutineWait m_Wait;
		internal object m_WaitOn;
		internal float m_WaitUntil;
		internal int m_YieldFrame;

		internal Coroutine()
		{
		}
	}

	internal enum CoroutineWait
	{
		NextFrame,
		Seconds,
		FixedUpdate,
		EndOfFrame,
		Custom,
		Operation,
		Coroutine
	}
}
