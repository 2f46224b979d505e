using UnityEngine;

/// <summary>
/// Places one prop chosen from the grammar as a child, instanced directly rather than taken from
/// the pool.
/// </summary>
public class RuleProp : MonoBehaviour {
	public Mesh gizmoMesh;
	public string axiom;
	private GameObject prop;

	[System.NonSerialized]
	public bool isBaked;

	void Awake()
	{
		Generate();
	}

	void OnEnable()
	{
		if (prop != null && !prop.activeSelf)
		{
			prop.SetActive(true);
		}
	}

	public void Generate()
	{
		if (prop != null)
			// Already been generated, probably by our host.
			return;

		var theme = ThemeInfo.current;
		var rules = WorldBuilder.GetPropRules();
		var state = rules.GetLogicState(theme.stateFlags);
		// No random source is passed, so each call makes its own unseeded choice.
		var sequenceProducer = new SequenceProducer(rules, axiom, null, state);
		var piece = sequenceProducer.GetNextSymbol();
		if (piece == null)
			// If this happens, it may be that there are two RuleProps that overlap, one is being deleted in an Update loop.
			return;

		var asset = WorldBuilder.instance.GetPrefab(piece.TrimStart(RandomProp.controlChars.ToCharArray()));
		if (asset == null)
			return;
		// Destroyed in TearDown instead of despawned, because the prop did not come from the pool.
		prop = Instantiate<GameObject>(asset);
		prop.name = asset.name;
		prop.transform.SetParent(transform, false);
		prop.transform.localPosition = Vector3.zero;
		prop.transform.localRotation = Quaternion.identity;
		prop.SetActive(true);
	}

	public void TearDown()
	{
		if (prop != null)
		{
			Destroy(prop);
			prop = null;
		}
	}
}
