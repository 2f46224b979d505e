/*
 * Records the object's direct children in Awake. Each time it is enabled, it activates any child
 * not yet active and deactivates every object in disableList.
 */
using UnityEngine;

public class EnableChildrenOnEnable : MonoBehaviour
{
	public GameObject[] children;
	public GameObject[] disableList;

	void Awake()
	{
		children = new GameObject[this.transform.childCount];

		int i = 0;
		Transform transform = this.transform;
		foreach (Transform child in transform)
		{
			if (child != transform)
			{
				children[i] = child.gameObject;
				i++;
			}
		}
	}

	void OnEnable()
	{
		for (int i = 0; i < children.Length; i++)
		{
			// Only children not already active in the hierarchy are switched on.
			if (!children[i].activeInHierarchy)
				children[i].SetActive(true);
		}

		if (disableList.Length > 0)
		{
			for (int i = 0; i < disableList.Length; i++)
			{
				disableList[i].SetActive(false);
			}
		}
	}
}
