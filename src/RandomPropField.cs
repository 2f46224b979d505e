using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scatters props over a grid of tiles, row by row along z, keeping tiles in use by the previous
/// section or the previous row free.
/// </summary>
public class RandomPropField : MonoBehaviour {

	public string axiom;
	public int min;
	public int max;
	public bool snapToGround;

	public bool spacedOut = true;

	public int gridSize = 2;
	
	private BoxCollider areaBox;
	private WorldSection section;

	private GameObject[] props;
	private bool attached;

	void Awake()
	{
		section = GetComponentInParent<WorldSection>();
		areaBox = GetComponent<BoxCollider>();
	}

	void TearDown()
	{
		// Despawn props.
		foreach (var go in props)
		{
			WorldBuilder.instance.DespawnProp(go);
		}
		props = null;
		attached = false;
	}

	void OnEnable()
	{
		if (attached)
			return;
		attached = true;
		section.OnTearDown(TearDown);
		section.OnGenerate(Generate);
	}

	void Generate(System.Random rng)
	{
		// Generate set of props.
		var sequenceProducer = new SequenceProducer(WorldBuilder.GetPropRules(), axiom, rng);
		// Build random slot list.
		// Rule:  No props on edges!
		Vector3 top;
		int minTile;
		int maxTile;
		float maxLength;
		int stepCount;
		if (areaBox != null)
		{
			top = areaBox.bounds.min;
			top.x++;
			top.z++;
			minTile = 0;
			// Tiles are gridSize units apart; a box 10 wide with gridSize 2 gives (10 - 2) / 2 = 4, so
			// tiles 0 to 4.
			maxTile = Mathf.RoundToInt(areaBox.bounds.size.x - gridSize) / gridSize;
			maxLength = areaBox.bounds.size.y;
			stepCount = Mathf.RoundToInt(areaBox.bounds.size.z) / gridSize;
		}
		else
		{
			top = transform.position;
			top.z++;
			minTile = -3;
			maxTile = 2 + 3;
			maxLength = 4f;
			stepCount = section.sectionSteps;
		}
		var tileRangeSet = new TileRangeSet(minTile, maxTile);

		// Avoid spawning props too close the last ones.
		if (spacedOut && section.previous != null)
		{
			var previousProps = section.previous.GetComponentsInChildren<RandomPropField>();
			foreach (var randomPropField in previousProps)
			{
				if (axiom == randomPropField.axiom)
				{
					foreach (var prevProp in randomPropField.props)
					{
						var offset = prevProp.transform.position - top;
						// Only props of the previous section lying near the start of this area
						// block tiles here.
						if (offset.z >= -2)
						{
							var miniTile = Mathf.RoundToInt(offset.x / gridSize);
							tileRangeSet.Remove(miniTile - 1, miniTile + 1);
						}
					}
				}
			}
		}

		var pieces = new List<GameObject>();

		// Hand out a few random props.
		int step = 0;
		// When max is not above min, every row takes exactly min props.
		bool exactCount = (max <= min);
		while (true)
		{
			var newProps = new List<GameObject>();
			int count = exactCount ? min : rng.Next(min, max + 1);
			for (int i = 0; i < count; i++)
			{
				if (tileRangeSet.total <= 0)
					break;
				int slot = rng.Next(tileRangeSet.total);
				int tile = tileRangeSet.GetTile(slot);
				// Exclude surrounding tiles.
				if (spacedOut)
				{
					tileRangeSet.Remove(tile - 1, tile + 1);
				}
				else
				{
					tileRangeSet.Remove(tile, tile);
				}
				var propName = sequenceProducer.GetNextSymbol();
				// Each prop restarts the grammar, so every pick is a fresh expansion of the axiom.
				sequenceProducer.Reset(axiom, rng);
				bool hasPosAs = propName.StartsWith("+");
				bool hasRandomRotation = propName.StartsWith("*");
				if (hasPosAs || hasRandomRotation)
					propName = propName.Substring(1);
				var go = WorldBuilder.instance.GetProp(propName);
				go.transform.SetParent(transform);

				Vector3 position = top + new Vector3(tile * gridSize, 0f, step * gridSize);
				RaycastHit rayHit;
				if (snapToGround && Physics.Raycast(position + Vector3.up * maxLength, -Vector3.up, out rayHit, maxLength))
				{
					position.y = rayHit.point.y;
				}
				go.transform.position = position;

				// Random rotation
				if (hasPosAs)
				{
					// Reset vertical, simple.
					go.transform.localEulerAngles = Vector3.zero;
				}
				else if (hasRandomRotation)
				{
					// Reset vertical, more fun.
					go.transform.localEulerAngles = new Vector3(0f, (float)(rng.NextDouble() * 360), 0f);
				}
				else
				{
					// Rotate with random 90 degree increments.
					go.transform.localEulerAngles = new Vector3(0f, rng.Next(4) * 90, 0f);
				}

				newProps.Add(go);

				// Activate!
				go.SetActive(true);
			}

			pieces.AddRange(newProps);

			step++;
			if (step >= stepCount)
			{
				break;
			}

			// Build new TileRangeSet based on where we spawned objects last.
			tileRangeSet = new TileRangeSet(minTile, maxTile);
			if (spacedOut)
			{
				foreach (var go in newProps)
				{
					// Calculate the tile these props fell on by using grid snapping math.
					int slot = Mathf.RoundToInt(((go.transform.position - top).x) / gridSize);
					// Exclude surrounding tiles.
					tileRangeSet.Remove(slot - 1, slot + 1);
				}
			}
		}
		props = pieces.ToArray();
	}

	/// <summary>
	/// Keeps free tiles as sorted inclusive ranges stored in pairs, with total being the count of
	/// free tiles.
	/// </summary>
	private class TileRangeSet 
	{
		private List<int> ranges;
		public int total;

		public TileRangeSet(int min, int max)
		{
			ranges = new List<int>(8);
			ranges.Add(min);
			ranges.Add(max);
			total = max - min + 1;
		}

		public void Remove(int min, int max)
		{
			for (int i = 0; i < ranges.Count; i += 2)
			{
				int left = ranges[i];
				int right = ranges[i + 1];
				if (max < left)
					break;
				if (min > right)
					continue;
				if (min <= left) // Completely left of Set range.
				{
					if (max >= right) // Eats set range.
					{
						ranges.RemoveRange(i, 2);
						// Steps back so the loop lands again on the pair that moved into this
						// index.
						i -= 2;
						total -= right - left + 1;
					}
					else // Change the left (min) range edge.
					{
						ranges[i] = max + 1;
						total -= max - left + 1;
					}
				}
				else if (max >= right) // Change right (max) edge, ie. min > left.
				{
					ranges[i + 1] = min - 1;
					total -= right - min + 1;
				}
				else // There's been a split, ie. min > left and max < right.
				{
					// Splitting [0,10] by removing 4..6 gives [0,3] and [7,10].
					ranges.Insert(i + 1, min - 1);
					ranges.Insert(i + 2, max + 1);
					i += 2;
					total -= max - min + 1;
				}
			}
		}

		/// <summary>
		/// Maps a position among free tiles to its tile; -1 when the index is past total.
		/// </summary>
		public int GetTile(int index)
		{
			for (int i = 0; i < ranges.Count; i += 2)
			{
				int left = ranges[i];
				int size = ranges[i + 1] - left + 1;
				if (index < size)
					return left + index;
				index -= size;
			}
			return -1;
		}
	}
}
