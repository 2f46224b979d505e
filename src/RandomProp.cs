/*
 * Spawns props from the prop rules under a WorldSection ancestor when that section generates, and
 * despawns them through WorldBuilder when it tears down. Each produced symbol may begin with
 * control characters that set rotation, normal alignment and scaling; the rest names the prop.
 * Placement starts at the bottom corner of an optional BoxCollider, or else at the object's
 * position, and can snap down onto ground colliders.
 */
using System;
using UnityEngine;

public class RandomProp : MonoBehaviour
{
	public Mesh gizmoMesh;
	public string axiom;
	public float minScale = 1f;
	public float maxScale = 2f;
	public bool snapToGround;
	public bool randomScale;
	private BoxCollider areaBox;
	public LayerMask LayerGround;
	private WorldSection section;

	/// <summary>
	/// The prefix characters SpawnProp recognises; RuleProp strips these same characters before
	/// looking up a prefab.
	/// </summary>
	internal const string controlChars = "|*-^+~";

	void Awake()
	{
		areaBox = GetComponent<BoxCollider>();
	}

	void OnEnable()
	{
		if (section != null)
			// Already attached, we don't need to do anything.
			return;

		// Find section.
		section = GetComponentInParent<WorldSection>();
		if (section == null)
			// Turned ourselves off and didn't spawn.
			return;

		// Attach to section.
		section.OnTearDown(TearDown);
		section.OnGenerate(Generate);
	}

	void TearDown()
	{
		section = null;

		if (WorldBuilder.instance == null)
			// It's OK.  We're about to unload.
			return;

		int childCount = transform.childCount;
		// Children are walked from the last index down so indexes stay valid if despawning removes
		// a child from this transform.
		for (int i = childCount - 1; i >= 0; i--)
		{
			var propInstance = transform.GetChild(i).gameObject;
			propInstance.transform.localScale = WorldBuilder.instance.GetPrefab(propInstance.name).transform.localScale;
			WorldBuilder.instance.DespawnProp(propInstance);
		}
	}

	void Generate(System.Random rng)
	{
		var rules = WorldBuilder.GetPropRules();

		var state = rules.GetLogicState(ThemeInfo.current.stateFlags);
		var sequenceProducer = new SequenceProducer(rules, axiom, rng, state);
		string nextSymbol;
		while ((nextSymbol = sequenceProducer.GetNextSymbol()) != null)
		{
			// At zero travelled distance every symbol spawns. Under a parent whose name contains
			// "Random", each symbol instead rolls Unity's global random, not rng: Range(0, 100)
			// gives 0 to 99, so "<= 50" passes 51 of 100 values, rising to 91 for the (4000, 5000]
			// band, and beyond 5000 every symbol spawns. A failed roll deactivates the parent.
			// Distances at or below -1000 neither spawn nor deactivate.
			if (GameData.travelledDistance == 0)
			{
				SpawnProp(nextSymbol, rng);
			}
			else
			{
				var go = transform.parent.gameObject;
				if (go != null && go.name.Contains("Random"))
				{
					if (GameData.travelledDistance > -1000 && GameData.travelledDistance <= 1000)
					{
						if (UnityEngine.Random.Range(0, 100) <= 50)
						{
							SpawnProp(nextSymbol, rng);
						}
						else
						{
							go.SetActive(false);
						}
					}
					if (GameData.travelledDistance > 1000 && GameData.travelledDistance <= 2000)
					{
						if (UnityEngine.Random.Range(0, 100) <= 60)
						{
							SpawnProp(nextSymbol, rng);
						}
						else
						{
							go.SetActive(false);
						}
					}
					if (GameData.travelledDistance > 2000 && GameData.travelledDistance <= 3000)
					{
						if (UnityEngine.Random.Range(0, 100) <= 70)
						{
							SpawnProp(nextSymbol, rng);
						}
						else
						{
							go.SetActive(false);
						}
					}
					if (GameData.travelledDistance > 3000 && GameData.travelledDistance <= 4000)
					{
						if (UnityEngine.Random.Range(0, 100) <= 80)
						{
							SpawnProp(nextSymbol, rng);
						}
						else
						{
							go.SetActive(false);
						}
					}
					if (GameData.travelledDistance > 4000 && GameData.travelledDistance <= 5000)
					{
						if (UnityEngine.Random.Range(0, 100) <= 90)
						{
							SpawnProp(nextSymbol, rng);
						}
						else
						{
							go.SetActive(false);
						}
					}
					if (GameData.travelledDistance > 5000)
					{
						SpawnProp(nextSymbol, rng);
					}
				}
				else
				{
					SpawnProp(nextSymbol, rng);
				}
			}
		}
	}

	void SpawnProp(string propName, System.Random rng)
	{
		// Determine how far down to start the raycast.
		Vector3 top;
		Vector3 result = Vector3.zero;
		float maxLength;
		if (areaBox != null)
		{
			top = areaBox.bounds.min;
			maxLength = areaBox.bounds.size.y;
		}
		else
		{
			top = transform.position;
			maxLength = 4f;
		}

		// Check for control characters.
		bool upDefined = false;
		bool upRandomDefined = false;
		bool yawDefined = false;
		bool yawRandomDefined = false;
		bool alignNormal = false;
		bool noScale = false;
		int index = 0;
		bool stillParsing;
		// Prefix characters may come in any order and may repeat; parsing stops at the first other
		// character, which starts the prop name.
		do
		{
			stillParsing = true;
			switch (propName[index])
			{
				case '|':
					upDefined = true;
					index++;
					break;
				case '*':
					upRandomDefined = true;
					index++;
					break;
				case '-':
					yawDefined = true;
					index++;
					break;
				case '^':
					alignNormal = true;
					index++;
					break;
				case '+':
					yawRandomDefined = true;
					index++;
					break;
				case '~':
					noScale = true;
					index++;
					break;
				default:
					stillParsing = false;
					break;
			}
		}
		while (stillParsing);
		if (index > 0)
			propName = propName.Substring(index);
		var go = WorldBuilder.instance.GetProp(propName);
		go.transform.SetParent(transform, false);
		go.transform.localPosition = Vector3.zero;

		RaycastHit hit;
		if (snapToGround && Physics.Raycast(top + Vector3.up * maxLength, -Vector3.up, out hit, maxLength, LayerGround))
		{
			top.y = hit.point.y;
			result = hit.normal;
		}

		// Set top position.
		go.transform.position = top;

		if (alignNormal)
		{
			go.transform.rotation = Quaternion.FromToRotation(go.transform.up, result);
			go.transform.Rotate(0f, rng.Next(4) * 90f, 0f);
		}

		// Procedural rotation.
		if (upDefined)
		{
			// Reset vertical, simple.
			go.transform.localEulerAngles = Vector3.zero;
		}
		else if (upRandomDefined)
		{
			// Reset vertical, more fun.
			go.transform.localEulerAngles = new Vector3(0f, (float)(rng.NextDouble() * 360), 0f);
		}
		else if (yawDefined)
		{
			// Rotate to face forward.
			go.transform.Rotate(0, 180f, 0);
		}
		else if (yawRandomDefined)
		{
			// Rotate with random 90 degree increments.
			go.transform.Rotate(0f, rng.Next(4) * 90f, 0);
		}

		// Scale slightly?
		if (randomScale)
		{
			// A '~' prefix keeps the prefab scale. Otherwise minScale 1, maxScale 2 and a draw of
			// 0.25 multiply the scale by 1.25.
			if (!noScale)
			{
				// The scale goes on this prop's own transform, so props already parented here keep
				// theirs; TearDown puts the prefab's scale back before the prop returns to the pool.
				go.transform.localScale *= Mathf.Lerp(minScale, maxScale, (float)rng.NextDouble());
			}
		}

		// Activate!
		go.SetActive(true);
	}
}
