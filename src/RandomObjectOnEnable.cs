/*
 * Each enable shows one of its objects and hides the rest, choosing it with a generator seeded
 * from the world builder's seed.
 */
using System;
using UnityEngine;

public class RandomObjectOnEnable : MonoBehaviour
{
	public GameObject[] objects;

	private System.Random rng;

	private void Awake()
	{
		rng = new System.Random(WorldBuilder.rngSeed);
	}

	private void OnEnable()
	{
		int chosen = rng.Next(objects.Length);
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i].SetActive(i == chosen);
		}
	}
}
