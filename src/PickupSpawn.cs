/*
 * Hides its marker mesh and, when its world section generates, asks the pickup manager for one
 * pickup at its position.
 */
using System;
using UnityEngine;

public class PickupSpawn : MonoBehaviour
{
	public Vehicle.Ability[] allowedSpawns;

	public bool parentToObject;

	public bool spawnAny = true;

	private WorldSection section;

	private void Awake()
	{
		GetComponent<MeshRenderer>().enabled = false;
	}

	private void OnEnable()
	{
		if (!(section != null))
		{
			section = GetComponentInParent<WorldSection>();
			section.OnGenerate(Spawn);
		}
	}

	private void Spawn(System.Random rng)
	{
		// Clearing the section lets the next enable register again.
		section = null;
		PickupManager.RequestSpawn(base.transform, parentToObject);
	}
}
