/*
 * Builds an LODGroup at start from the child mesh renderers, putting each into level 0, 1 or 2 by
 * a "_LOD1" or "_LOD2" name suffix, with transition heights taken from the largest child bounds.
 * The static lists and LOD array are filled, passed to SetLODs and emptied again, so instances
 * share them only within one Start call.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LODGroup))]
public class LodFilter : MonoBehaviour
{
	private const int numLods = 3;
	private static List<Renderer>[] lists = {new List<Renderer>(), new List<Renderer>(), new List<Renderer>()};
	private static LOD[] lods = new LOD[numLods];

	[Range(0.01f, 10f)]
	public float rangeBias = 1f;

	void Start()
	{
		var transform = GetComponent<Transform>();
		bool hasLod = false;
		float mag = 0f;
		var renderers = transform.GetComponentsInChildren<MeshRenderer>();
		int i;
		var count = renderers.Length;
		for (i = 0; i < count; i++)
		{
			hasLod |= IsLodMesh(renderers[i].gameObject.name);
			var childMag = renderers[i].bounds.size.magnitude;
			if (childMag > mag)
				mag = childMag;
		}
		if (hasLod)
		{
			// Magic value to get a viable range and bias value to go off of.
			var range = Mathf.Min(1f, (10f + mag * 0.1f) * 0.01f) * rangeBias;
			var lodGroup = transform.GetComponent<LODGroup>();
			if (lodGroup != null)
			{
				lods[0].screenRelativeTransitionHeight = range;
				lods[1].screenRelativeTransitionHeight = range * 0.2f;
				lods[2].screenRelativeTransitionHeight = 0f;
				for (i = 0; i < count; i++)
				{
					// Names without a matching suffix, including "_LOD0", go into level 0.
					lists[GetLodIndex(renderers[i].gameObject.name)].Add(renderers[i]);
				}
				for (int l = 0; l < numLods; l++)
				{
					lods[l].renderers = lists[l].ToArray();
				}
				lodGroup.SetLODs(lods);
				for (int l = 0; l < numLods; l++)
				{
					lods[l].renderers = null;
					lists[l].Clear();
				}
			}
		}
	}

	private bool IsLodMesh(string name)
	{
		var len = name.Length;
		return (len > 5 && name[len - 5] == '_' && name[len - 4] == 'L' && name[len - 3] == 'O'
			&& name[len - 2] == 'D' && name[len - 1] >= '1' && name[len - 1] <= '2');
	}

	private int GetLodIndex(string name)
	{
		if (IsLodMesh(name))
		{
			return name[name.Length - 1] - '0';
		}
		return 0;
	}
}
