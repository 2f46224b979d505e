// Stand-in for the Unity engine: AsyncOperation (scene loads, web requests, resource loads) and ResourceRequest.
// The internal method AsyncOperation.MarkDone() marks an operation done (progress 1); the networking, scene and resource
// code call it. An operation whose isDone is overridden (a web request's) is polled once a frame by EngineLoop until done.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;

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

		internal void MarkDone()
		{
			if (m_Done)
				return;
			m_Done = true;
			progress = 1f;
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
