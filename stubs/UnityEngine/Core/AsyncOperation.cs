// Stand-in for the Unity engine: AsyncOperation (scene loads, web requests, resource loads) and ResourceRequest.
// The internal method AsyncOperation.MarkDone() marks an operation done (progress 1) and raises `completed`; the networking,
// scene and resource code call it. An operation whose isDone is overridden is polled once a frame by EngineLoop while
// something waits on it or listens to `completed`.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;
		Action<AsyncOperation> m_Completed;

		public AsyncOperation()
		{
			allowSceneActivation = true;
		}

		public virtual bool isDone
		{
			get { return m_Done; }
		}

		public float progress { get; internal set; }

		public bool allowSceneActivation { get; set; }

		public int priority { get; set; }

		/// <summary>
		/// Raised once when the operation is done; a handler added after that is called at once.
		/// </summary>
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_Done)
				{
					value(this);
					return;
				}
				m_Completed += value;
				EngineLoop.Watch(this);
			}
			remove { m_Completed -= value; }
		}

		internal bool markedDone
		{
			get { return m_Done; }
		}

		internal void MarkDone()
		{
			if (m_Done)
				return;
			m_Done = true;
			progress = 1f;
			Action<AsyncOperation> handler = m_Completed;
			m_Completed = null;
			if (handler != null)
				handler(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}
}
