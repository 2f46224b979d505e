using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world builder: produces the run's section sequence from the section rules and places the
/// sections end to end ahead of the driver. Sections are named by the terminal symbols of the
/// section rules and loaded from Resources/(root)/Sections; props are named by the prop rules and
/// pooled from Resources/(root)/Props. The same seed and rules give the same sequence, which is
/// what a replay relies on.
/// </summary>
public class WorldBuilder : MonoBehaviour
{
	public static WorldBuilder instance;

	/// <summary>
	/// The seed of the current world; -1 asks StartBuild for a new one.
	/// </summary>
	public static int rngSeed = -1;
	/// <summary>
	/// Hashes of the rules a replay was built with; null means the current rules.
	/// </summary>
	public static string rulesHash;
	public static string propRulesHash;
	/// <summary>
	/// Called at the start of each build to set rngSeed and the hashes (a replay sets its own).
	/// </summary>
	public static Action GetRNGSeed;

	const string AXIOM = "World";
	const string RULES_PATH = "/Rules/SectionRules";
	const string PROP_RULES_PATH = "/Rules/PropRules";
	const string SECTIONS_PATH = "/Sections/";
	const string PROPS_PATH = "/Props/";

	static GenerationRules rules;
	static string rulesLoadedFor;
	static GenerationRules propRules;
	static string propRulesLoadedFor;

	// Loaded prefabs by symbol; a missing prefab is kept as null so it is looked up once.
	static Dictionary<string, GameObject> sectionPrefabs = new Dictionary<string, GameObject>();
	static Dictionary<string, GameObject> propPrefabs = new Dictionary<string, GameObject>();
	static int sectionsTheme = -1;

	/// <summary>
	/// Sections are kept placed until their start is this far ahead of the driver.
	/// </summary>
	public float buildDistance = 250f;
	/// <summary>
	/// A section is torn down once its end point is this far behind the driver.
	/// </summary>
	public float tearDownDistance = 50f;
	public int maxActiveSections = 16;

	private Transform driver;
	private System.Random rng;
	private SequenceProducer producer;
	private List<WorldSection> activeSections = new List<WorldSection>();
	// Symbols produced since the last placed section whose prefab was missing; they count as
	// sections ahead, so a world without prefabs stops producing too.
	private int missingAhead;
	private Vector3 nextPosition;
	private Quaternion nextRotation;
	private ObjectPool pool;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public static GenerationRules GetRules()
	{
		if (rules == null || rulesLoadedFor != rulesHash)
		{
			rules = GenerationRules.FromResource(Global.ResourceRoot + RULES_PATH, rulesHash);
			rulesLoadedFor = rulesHash;
		}
		return rules;
	}

	public static GenerationRules GetPropRules()
	{
		if (propRules == null || propRulesLoadedFor != propRulesHash)
		{
			propRules = GenerationRules.FromResource(Global.ResourceRoot + PROP_RULES_PATH, propRulesHash);
			propRulesLoadedFor = propRulesHash;
		}
		return propRules;
	}

	/// <summary>
	/// Loads the rules, the sections the current theme can produce and the props, one asset a frame.
	/// </summary>
	public static IEnumerator PreloadAsync()
	{
		var sectionRules = GetRules();
		var props = GetPropRules();
		sectionsTheme = ThemeInfo.currentIndex;
		int state = sectionRules.GetLogicState(ThemeInfo.current.stateFlags);
		var sections = new List<string>();
		CollectTerminals(sectionRules, AXIOM, state, new HashSet<string>(), sections);
		foreach (string name in sections)
		{
			if (sectionPrefabs.ContainsKey(name))
				continue;
			ResourceRequest request = Resources.LoadAsync<GameObject>(Global.ResourceRoot + SECTIONS_PATH + name);
			yield return request;
			sectionPrefabs[name] = request.asset as GameObject;
		}
		foreach (string name in GetPropNames(props))
		{
			if (propPrefabs.ContainsKey(name))
				continue;
			ResourceRequest request = Resources.LoadAsync<GameObject>(Global.ResourceRoot + PROPS_PATH + name);
			yield return request;
			propPrefabs[name] = request.asset as GameObject;
		}
	}

	/// <summary>
	/// Terminal symbols reachable from symbol: every production of a weighted rule, and only the
	/// production a conditional rule picks for state.
	/// </summary>
	static void CollectTerminals(GenerationRules from, string symbol, int state, HashSet<string> seen, List<string> terminals)
	{
		if (!seen.Add(symbol))
			return;
		ProductionRule rule;
		if (!from.TryGetRule(symbol, out rule))
		{
			terminals.Add(symbol);
			return;
		}
		SymbolRange[][] productions = rule.conditions != null ? new SymbolRange[][] { rule.GetProduction(0f, state) } : rule.productions;
		foreach (var production in productions)
		{
			foreach (var range in production)
			{
				CollectTerminals(from, range.symbol, state, seen, terminals);
			}
		}
	}

	/// <summary>
	/// Prop names without the placement characters RandomProp and RandomPropField read.
	/// </summary>
	static HashSet<string> GetPropNames(GenerationRules from)
	{
		var names = new HashSet<string>();
		foreach (string symbol in from.GetTerminalSymbolsSet())
		{
			names.Add(symbol.TrimStart(RandomProp.controlChars.ToCharArray()));
		}
		return names;
	}

	static GameObject LoadPrefab(Dictionary<string, GameObject> cache, string folder, string name)
	{
		GameObject prefab;
		if (!cache.TryGetValue(name, out prefab))
		{
			prefab = Resources.Load<GameObject>(Global.ResourceRoot + folder + name);
			cache[name] = prefab;
		}
		return prefab;
	}

	public void StartBuild(Transform driver)
	{
		CleanUpScene();
		if (GetRNGSeed != null)
		{
			GetRNGSeed();
		}
		if (rngSeed < 0)
		{
			// Kept non-negative so a recorded seed is never taken for "no seed".
			rngSeed = UnityEngine.Random.Range(0, int.MaxValue);
		}

		this.driver = driver;
		rng = new System.Random(rngSeed);
		var sectionRules = GetRules();
		sectionsTheme = ThemeInfo.currentIndex;
		int state = sectionRules.GetLogicState(ThemeInfo.current.stateFlags);
		producer = new SequenceProducer(sectionRules, AXIOM, rng, state);
		nextPosition = transform.position;
		nextRotation = transform.rotation;
		BuildAhead();
	}

	void Update()
	{
		if (driver == null)
			return;
		TearDownBehind();
		BuildAhead();
	}

	void BuildAhead()
	{
		while (producer != null && activeSections.Count + missingAhead < maxActiveSections
			&& nextPosition.z - driver.position.z < buildDistance)
		{
			PlaceNextSection();
		}
	}

	void PlaceNextSection()
	{
		string name = producer.GetNextSymbol();
		if (name == null)
		{
			// The rules have ended the world.
			producer = null;
			return;
		}
		// Drawn for every symbol, so the sequence does not depend on which prefabs exist.
		int sectionSeed = rng.Next();

		GameObject prefab = LoadPrefab(sectionPrefabs, SECTIONS_PATH, name);
		if (prefab == null)
		{
			missingAhead++;
			return;
		}
		missingAhead = 0;

		GameObject go = Instantiate(prefab, nextPosition, nextRotation);
		go.name = prefab.name;
		go.transform.parent = transform;
		WorldSection section = go.GetComponent<WorldSection>();
		Transform end = section.GetEndPoint();
		nextPosition = end.position;
		nextRotation = end.rotation;
		WorldSection previous = activeSections.Count > 0 ? activeSections[activeSections.Count - 1] : null;
		activeSections.Add(section);
		section.Place(previous, sectionSeed);
	}

	void TearDownBehind()
	{
		while (activeSections.Count > 0 && driver.position.z - activeSections[0].GetEndPoint().position.z > tearDownDistance)
		{
			TearDownSection(activeSections[0]);
			activeSections.RemoveAt(0);
			if (activeSections.Count > 0)
			{
				activeSections[0].previous = null;
			}
		}
	}

	void TearDownSection(WorldSection section)
	{
		section.TearDown();
		Destroy(section.gameObject);
	}

	/// <summary>
	/// Runs action on each placed section, nearest first.
	/// </summary>
	public void ForEachActiveSection(Action<WorldSection> action)
	{
		for (int i = 0; i < activeSections.Count; i++)
		{
			action(activeSections[i]);
		}
	}

	ObjectPool GetPool()
	{
		if (pool == null)
		{
			var prefabs = new List<GameObject>();
			foreach (string name in GetPropNames(GetPropRules()))
			{
				GameObject prefab = LoadPrefab(propPrefabs, PROPS_PATH, name);
				if (prefab != null)
				{
					prefabs.Add(prefab);
				}
			}
			pool = gameObject.AddComponent<ObjectPool>();
			pool.Init(prefabs.ToArray());
		}
		return pool;
	}

	/// <summary>
	/// The prop prefab named name, or null when there is none.
	/// </summary>
	public GameObject GetPrefab(string name)
	{
		return GetPool().GetPrefab(name);
	}

	/// <summary>
	/// An inactive instance of the prop named name from the pool, or null when there is none.
	/// </summary>
	public GameObject GetProp(string name)
	{
		return GetPool().GetObject(name);
	}

	public void DespawnProp(GameObject prop)
	{
		GetPool().ReleaseObject(prop);
	}

	/// <summary>
	/// Tears down every placed section and stops building, before the scene goes.
	/// </summary>
	public void CleanUpScene()
	{
		driver = null;
		producer = null;
		for (int i = 0; i < activeSections.Count; i++)
		{
			TearDownSection(activeSections[i]);
		}
		activeSections.Clear();
		missingAhead = 0;
	}

	/// <summary>
	/// Lets go of the loaded section and prop prefabs, so another theme loads its own.
	/// </summary>
	public static void ThemeTearDown()
	{
		sectionPrefabs.Clear();
		propPrefabs.Clear();
	}

	/// <summary>
	/// Unloads the section meshes of any theme but themeIndex: the theme's baked meshes (saved
	/// first, so the next run reads them back) and the assets nothing holds any more.
	/// </summary>
	public static void UnloadSectionMeshes(int themeIndex)
	{
		if (sectionsTheme == themeIndex)
			return;
		VertexBakeConfig.SaveAllBakes();
		VertexBakeConfig.UnloadAllBakes();
		Resources.UnloadUnusedAssets();
		sectionsTheme = -1;
	}
}
