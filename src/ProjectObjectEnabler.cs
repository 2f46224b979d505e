/*
 * Activates every object in brakesObjects at start and leaves bikesObjects as they are.
 */
using UnityEngine;

public class ProjectObjectEnabler : MonoBehaviour
{
	public GameObject[] bikesObjects;

	public GameObject[] brakesObjects;

	private void Start()
	{
		GameObject[] array = brakesObjects;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(true);
		}
	}
}
