// Stand-in for the Unity engine: the player loop. The host (or a test) runs frames with it; nothing runs on its own.
//
//   EngineLoop.Step()                      runs one frame of 1/60 s unscaled time (Time.deltaTime = 1/60 * Time.timeScale):
//                                          finished loads and async operations, Start (once, before a behaviour's first
//                                          Update), FixedUpdate (each 0.02 s fixed step due; WaitForFixedUpdate resumes),
//                                          Update, Invoke timers, coroutines (null, WaitForSeconds, WaitForSecondsRealtime,
//                                          nested IEnumerator/Coroutine, AsyncOperation), objects destroyed with Destroy
//                                          removed, LateUpdate, WaitForEndOfFrame, Input's Down/Up reset.
//   EngineLoop.Run(maxFrames, until)       steps until until() answers true (checked before each frame; until may be null),
//                                          Application.Quit is called (OnApplicationQuit is then sent), or maxFrames pass;
//                                          answers the number of frames run.
//   EngineLoop.Reset()                     for tests: destroys every object, clears the scene list back to one empty active
//                                          scene (and the scene events), resets Time, Input and Screen, clears coroutines,
//                                          invokes, the Resources cache and the quit request.
//
// Lifecycle messages are found by name on each MonoBehaviour (private ones too): Awake and OnEnable when its GameObject is
// (or becomes) active, OnDisable, OnDestroy. An exception thrown by a message, a coroutine or an Invoke is logged with
// Debug.LogException and the loop goes on, as in Unity. Destroy outside a running frame destroys at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();
		static readonly List<Object> s_PendingDestroys = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_TimedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> s_Watched = new List<AsyncOperation>();
		static readonly List<KeyValuePair<AsyncOperation, int>> s_DoneNextFrame = new List<KeyValuePair<AsyncOperation, int>>();
		static bool s_InFrame;
		static int s_GameObjectsRemoved;
		static int s_BehavioursRemoved;

		// ---- the loop ----

		public static void Step()
		{
			if (s_InFrame)
				throw new InvalidOperationException("EngineLoop.Step called from inside a frame.");
			s_InFrame = true;
			try
			{
				Time.BeginFrame();
				FinishOperations();
				SceneManager.ProcessFrame();
				RunStarts();
				while (Time.NextFixedStep())
				{
					Time.s_InFixed = true;
					try
					{
						RunMessage(Phase.FixedUpdate);
						ResumeCoroutines(CoroutineWait.FixedUpdate);
					}
					finally
					{
						Time.s_InFixed = false;
					}
					ProcessDestroys();
					RunStarts();
				}
				RunMessage(Phase.Update);
				RunInvokes();
				ResumeCoroutines(CoroutineWait.NextFrame);
				ProcessDestroys();
				RunMessage(Phase.LateUpdate);
				ResumeCoroutines(CoroutineWait.EndOfFrame);
				ProcessDestroys();
				Input.EndFrame();
				PlayerPrefs.FlushIfDirty();
				Compact();
				RemoteSettings.RaiseUpdatedOnce();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		public static int Run(int maxFrames, Func<bool> until)
		{
			int frames = 0;
			while (frames < maxFrames && !Application.quitRequested)
			{
				if (until != null && until())
					break;
				Step();
				frames++;
			}
			if (Application.quitRequested && !Application.quitDelivered)
			{
				Application.quitDelivered = true;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (!mb.m_Destroyed && mb.m_Awoken)
						Send(mb, mb.m_Messages.OnApplicationQuit, null);
				}
				Application.RaiseQuitting();
				// Quitting unloads every object, with OnDisable and OnDestroy, as the engine does.
				foreach (GameObject go in s_GameObjects.ToArray())
				{
					if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
						DestroyNow(go);
				}
				PlayerPrefs.Save();
			}
			return frames;
		}

		public static void Reset()
		{
			s_InFrame = false;
			// Several passes: an OnDestroy may make new objects.
			for (int pass = 0; pass < 5; pass++)
			{
				bool any = false;
				foreach (GameObject go in s_GameObjects.ToArray())
				{
					if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
					{
						any = true;
						DestroyNow(go);
					}
				}
				foreach (GameObject go in s_GameObjects.ToArray())
				{
					if (!go.m_Destroyed)
					{
						any = true;
						DestroyNow(go);
					}
				}
				foreach (ScriptableObject so in s_Assets.ToArray())
				{
					if (!so.m_Destroyed)
						any = true;
					DestroyNow(so);
				}
				if (!any)
					break;
			}
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			RemoteSettings.raised = false;
			s_Assets.Clear();
			s_PendingDestroys.Clear();
			s_TimedDestroys.Clear();
			s_Watched.Clear();
			s_DoneNextFrame.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_GameObjectsRemoved = 0;
			s_BehavioursRemoved = 0;
			SceneManager.Reset();
			Resources.ClearCache();
			PlayerPrefs.Save();
			PlayerPrefs.Unload();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.quitRequested = false;
			Application.quitDelivered = false;
		}

		enum Phase
		{
			FixedUpdate,
			Update,
			LateUpdate
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
						continue;
					mb.m_Started = true;
					any = true;
					MethodInfo start = mb.m_Messages.Start;
					if (start == null)
						continue;
					object result = Send(mb, start, null);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
						StartCoroutine(mb, routine, null);
				}
				if (!any)
					return;
			}
		}

		static void RunMessage(Phase phase)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Started || mb.m_Destroyed || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
					continue;
				Action call;
				switch (phase)
				{
					case Phase.FixedUpdate:
						if (mb.m_Messages.FixedUpdate == null)
							continue;
						if (mb.m_FixedUpdate == null)
							mb.m_FixedUpdate = ScriptMessages.MakeAction(mb, mb.m_Messages.FixedUpdate);
						call = mb.m_FixedUpdate;
						break;
					case Phase.Update:
						if (mb.m_Messages.Update == null)
							continue;
						if (mb.m_Update == null)
							mb.m_Update = ScriptMessages.MakeAction(mb, mb.m_Messages.Update);
						call = mb.m_Update;
						break;
					default:
						if (mb.m_Messages.LateUpdate == null)
							continue;
						if (mb.m_LateUpdate == null)
							mb.m_LateUpdate = ScriptMessages.MakeAction(mb, mb.m_Messages.LateUpdate);
						call = mb.m_LateUpdate;
						break;
				}
				try
				{
					call();
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		// Sends a message to a script; a thrown exception is logged. Answers what the method returned.
		internal static object Send(MonoBehaviour mb, MethodInfo mi, object[] args)
		{
			if (mi == null)
				return null;
			return ScriptMessages.Call(mb, mi, args);
		}

		// ---- async operations ----

		// Polls an operation once a frame until it is done, then marks it done.
		internal static void Watch(AsyncOperation op)
		{
			if (!s_Watched.Contains(op))
				s_Watched.Add(op);
		}

		// Marks an operation done at the start of the next frame.
		internal static void DoneNextFrame(AsyncOperation op)
		{
			s_DoneNextFrame.Add(new KeyValuePair<AsyncOperation, int>(op, Time.frameCount));
		}

		static void FinishOperations()
		{
			if (s_DoneNextFrame.Count > 0)
			{
				foreach (KeyValuePair<AsyncOperation, int> entry in s_DoneNextFrame.ToArray())
				{
					if (entry.Value < Time.frameCount)
					{
						s_DoneNextFrame.Remove(entry);
						entry.Key.MarkDone();
					}
				}
			}
			if (s_Watched.Count > 0)
			{
				foreach (AsyncOperation op in s_Watched.ToArray())
				{
					bool done;
					try
					{
						done = op.isDone;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						done = true;
					}
					if (done)
					{
						s_Watched.Remove(op);
						op.MarkDone();
					}
				}
			}
		}

		// ---- registry ----

		internal static void Register(GameObject go, int sceneHandle)
		{
			s_GameObjects.Add(go);
			SceneManager.AddRoot(go, sceneHandle);
		}

		// Registers a copied object whose place in the hierarchy the caller sets.
		internal static void RegisterUnplaced(GameObject go)
		{
			s_GameObjects.Add(go);
		}

		internal static void RegisterAsset(ScriptableObject so)
		{
			s_Assets.Add(so);
		}

		internal static GameObject[] AllGameObjects()
		{
			List<GameObject> list = new List<GameObject>(s_GameObjects.Count);
			foreach (GameObject go in s_GameObjects)
			{
				if (!go.m_Destroyed)
					list.Add(go);
			}
			return list.ToArray();
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (ScriptableObject so in s_Assets)
				{
					if (!so.m_Destroyed && type.IsInstanceOfType(so))
						found.Add(so);
				}
			}
			foreach (GameObject go in s_GameObjects)
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			return found;
		}

		static void Compact()
		{
			if (s_GameObjectsRemoved > 64)
			{
				s_GameObjects.RemoveAll(delegate (GameObject go) { return go.m_Destroyed; });
				s_GameObjectsRemoved = 0;
			}
			if (s_BehavioursRemoved > 64)
			{
				s_Behaviours.RemoveAll(delegate (MonoBehaviour mb) { return mb.m_Destroyed; });
				s_BehavioursRemoved = 0;
			}
			s_Coroutines.RemoveAll(delegate (Coroutine co) { return co.m_Done; });
		}
	}
}
