// Stand-in for the Unity engine: SceneManager, Scene and LoadSceneMode. Scenes have no content here: the build list is
// read from the game's SceneEnum (build index = the enum's number, name = its name; index 0 is an unnamed first scene),
// loading a scene destroys every root object not kept by DontDestroyOnLoad, makes the new empty scene active and raises
// sceneLoaded; the host builds what the scene holds. LoadScene takes effect at the start of the next frame; LoadSceneAsync
// reaches progress 0.9 in two frames and then waits for allowSceneActivation.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		/// <summary>
		/// This stub leaves out Unity's Additive (1). Load below always unloads every loaded scene,
		/// as Unity does for Single.
		/// </summary>
		Single = 0
	}

	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle)
		{
			m_Handle = handle;
		}

		internal SceneData data
		{
			get { return SceneManager.DataOf(m_Handle); }
		}

		public int handle
		{
			get { return m_Handle; }
		}

		public string name
		{
			get
			{
				SceneData d = data;
				return d != null ? d.name : null;
			}
		}

		public int buildIndex
		{
			get
			{
				SceneData d = data;
				return d != null ? d.buildIndex : -1;
			}
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).m_Handle == m_Handle;
		}

		public override int GetHashCode()
		{
			return m_Handle;
		}
	}

	internal sealed class SceneData
	{
		internal int handle;
		internal string name;
		internal int buildIndex;
		internal bool loaded;
		internal readonly List<Transform> roots = new List<Transform>();
	}

	public static class SceneManager
	{
		sealed class PendingLoad
		{
			internal int buildIndex;
			internal LoadSceneMode mode;
			internal AsyncOperation operation;
			internal int requestFrame;
		}

		static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
		static readonly List<SceneData> s_Loaded = new List<SceneData>();
		static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
		static SceneData s_Active;
		static SceneData s_DontDestroy;
		static int s_LastHandle;
		static string[] s_BuildNames;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		static SceneManager()
		{
			Reset();
		}

		// ---- the build list ----

		static string[] BuildNames
		{
			get
			{
				if (s_BuildNames == null)
				{
					// Not kept until the game's assembly (with SceneEnum) is loaded.
					string[] names = ReadBuildList();
					if (names == null)
						return new string[] { "" };
					s_BuildNames = names;
				}
				return s_BuildNames;
			}
		}

		// The build list from the game's SceneEnum: index = the enum's number, name = its name.
		static string[] ReadBuildList()
		{
			Type sceneEnum = null;
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType("SceneEnum", false);
				if (t != null && t.IsEnum)
				{
					sceneEnum = t;
					break;
				}
			}
			if (sceneEnum == null)
				return null;
			int count = 1;
			foreach (object v in Enum.GetValues(sceneEnum))
				count = Math.Max(count, Convert.ToInt32(v) + 1);
			string[] names = new string[count];
			for (int i = 0; i < count; i++)
				names[i] = "";
			foreach (object v in Enum.GetValues(sceneEnum))
			{
				int index = Convert.ToInt32(v);
				if (index >= 0)
					names[index] = Enum.GetName(sceneEnum, v);
			}
			return names;
		}

		static int IndexOfName(string sceneName)
		{
			if (string.IsNullOrEmpty(sceneName))
				return -1;
			string n = sceneName;
			int slash = n.LastIndexOf('/');
			if (slash >= 0)
				n = n.Substring(slash + 1);
			if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
				n = n.Substring(0, n.Length - 6);
			string[] names = BuildNames;
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i].Length > 0 && string.Equals(names[i], n, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		// ---- scenes ----

		internal static SceneData DataOf(int handle)
		{
			SceneData d;
			return s_Scenes.TryGetValue(handle, out d) ? d : null;
		}

		static SceneData NewScene(string name, int buildIndex)
		{
			SceneData d = new SceneData();
			d.handle = ++s_LastHandle;
			d.name = name;
			d.buildIndex = buildIndex;
			d.loaded = true;
			s_Scenes[d.handle] = d;
			return d;
		}

		internal static int activeSceneHandle
		{
			get { return s_Active.handle; }
		}

		public static Scene GetActiveScene()
		{
			return new Scene(s_Active.handle);
		}

		// ---- roots ----

		internal static void AddRoot(GameObject go, int handle)
		{
			SceneData d = DataOf(handle);
			if (d == null || !d.loaded)
				d = s_Active;
			go.m_SceneHandle = d.handle;
			d.roots.Add(go.transform);
		}

		internal static void RemoveRoot(GameObject go)
		{
			SceneData d = DataOf(go.m_SceneHandle);
			if (d != null)
				d.roots.Remove(go.transform);
		}

		internal static List<Transform> RootsOf(GameObject go)
		{
			SceneData d = DataOf(go.m_SceneHandle);
			return d != null ? d.roots : null;
		}

		internal static void MoveToDontDestroyOnLoad(GameObject go)
		{
			if (s_DontDestroy == null)
				s_DontDestroy = NewScene("DontDestroyOnLoad", -1);
			if (go.m_SceneHandle == s_DontDestroy.handle)
				return;
			RemoveRoot(go);
			AddRoot(go, s_DontDestroy.handle);
		}

		// ---- loading ----

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			int index = IndexOfName(sceneName);
			if (index < 0)
			{
				Debug.LogError("No scene named '" + sceneName + "' is in the build list.");
				return;
			}
			Queue(index, mode, null);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildNames.Length)
			{
				Debug.LogError("No scene has build index " + sceneBuildIndex + ".");
				return;
			}
			Queue(sceneBuildIndex, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			int index = IndexOfName(sceneName);
			if (index < 0)
			{
				Debug.LogError("No scene named '" + sceneName + "' is in the build list.");
				return null;
			}
			return Queue(index, mode, new AsyncOperation());
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildNames.Length)
			{
				Debug.LogError("No scene has build index " + sceneBuildIndex + ".");
				return null;
			}
			return Queue(sceneBuildIndex, mode, new AsyncOperation());
		}

		static AsyncOperation Queue(int buildIndex, LoadSceneMode mode, AsyncOperation op)
		{
			PendingLoad p = new PendingLoad();
			p.buildIndex = buildIndex;
			p.mode = mode;
			p.operation = op;
			p.requestFrame = Time.frameCount;
			s_Pending.Add(p);
			return op;
		}

		// Called by EngineLoop at the start of each frame: loads asked for in an earlier frame take effect.
		internal static void ProcessFrame()
		{
			while (s_Pending.Count > 0)
			{
				PendingLoad p = s_Pending[0];
				if (p.requestFrame >= Time.frameCount)
					return;
				if (p.operation != null)
				{
					if (p.operation.progress < 0.9f)
					{
						p.operation.progress = Math.Min(0.9f, p.operation.progress + 0.45f);
						return;
					}
					if (!p.operation.allowSceneActivation)
						return;
				}
				s_Pending.RemoveAt(0);
				Load(p.buildIndex, p.mode);
				if (p.operation != null)
					p.operation.MarkDone();
			}
		}

		static void Load(int buildIndex, LoadSceneMode mode)
		{
			SceneData scene = NewScene(BuildNames[buildIndex], buildIndex);
			Scene previous = GetActiveScene();
			foreach (SceneData old in s_Loaded.ToArray())
				Unload(old);
			s_Loaded.Add(scene);
			s_Active = scene;
			Action<Scene, Scene> changed = activeSceneChanged;
			if (changed != null)
				changed(previous, new Scene(scene.handle));
			Action<Scene, LoadSceneMode> loaded = sceneLoaded;
			if (loaded != null)
				loaded(new Scene(scene.handle), mode);
		}

		static void Unload(SceneData d)
		{
			foreach (Transform root in d.roots.ToArray())
			{
				if (root.gameObject != null)
					Object.DestroyImmediate(root.gameObject);
			}
			d.roots.Clear();
			d.loaded = false;
			s_Loaded.Remove(d);
			Action<Scene> handler = sceneUnloaded;
			if (handler != null)
				handler(new Scene(d.handle));
		}

		// Back to one empty active scene (build index 0), no pending loads, no event handlers.
		internal static void Reset()
		{
			s_Scenes.Clear();
			s_Loaded.Clear();
			s_Pending.Clear();
			s_DontDestroy = null;
			s_BuildNames = null;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
			s_Active = NewScene(BuildNames[0], 0);
			s_Loaded.Add(s_Active);
		}
	}
}
