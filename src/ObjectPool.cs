/*
 * Pools copies of an indexed list of prefabs. Each index has a stack of idle copies and a count of
 * copies handed out, and a name-to-index map lets a released object find its stack. GetObject pops
 * a copy or instantiates an inactive one, and the caller activates it. ReleaseObject deactivates
 * the copy, parents it under the pool and pushes it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public GameObject[] objects;
	private Dictionary<string, int> indexLookup;
	private Stack<GameObject>[] pool;
	private int[] checkoutCount;

	void Awake()
	{
		if (objects != null && objects.Length > 0 && pool == null)
		{
			Init(objects);
		}
	}

	/// <summary>
	/// Prefab names become the lookup keys, so two prefabs sharing a name make Dictionary.Add
	/// throw. Prewarming takes and returns one copy per prefab, which leaves one idle instance each
	/// and every checkout count at zero.
	/// </summary>
	public void Init(GameObject[] objectArray, bool prewarm = false)
	{
		objects = objectArray;
		// Init pool.
		pool = new Stack<GameObject>[objects.Length];
		for (int i = 0; i < objects.Length; i++)
		{
			pool[i] = new Stack<GameObject>();
		}
		// Init lookup.
		indexLookup = new Dictionary<string, int>(objects.Length);
		for (int i = 0; i < objects.Length; i++)
		{
			indexLookup.Add(objects[i].name, i);
		}
		checkoutCount = new int[objects.Length];

		if (prewarm)
		{
			for (int i = 0; i < objects.Length; i++)
			{
				ReleaseObject(GetObject(i));
			}
		}
	}

	/// <summary>
	/// Indexes follow the concatenated order: with arrays of 3 and 2 prefabs, the second array's
	/// first prefab is index 3.
	/// </summary>
	public void Init(GameObject[][] objectArrays, bool prewarm = false)
	{
		int totalCount = 0;
		foreach (var array in objectArrays)
			totalCount += array.Length;
		var flattenedArray = new GameObject[totalCount];
		int index = 0;
		foreach (var array in objectArrays)
		{
			array.CopyTo(flattenedArray, index);
			index += array.Length;
		}
		Init(flattenedArray, prewarm);
	}

	public int GetObjectIndex(string objectName)
	{
		int index;
		if (!indexLookup.TryGetValue(objectName, out index))
			return -1;
		return index;
	}

	public GameObject GetPrefab(string objectName)
	{
		int index = GetObjectIndex(objectName);
		if (index < 0)
			return null;
		return GetPrefab(index);
	}

	public GameObject GetPrefab(int index)
	{
		return objects[index];
	}

	public GameObject GetObject(string objectName)
	{
		int index = GetObjectIndex(objectName);
		if (index < 0)
			return null;
		return GetObject(index);
	}

	public GameObject GetObject(int index = 0)
	{
		GameObject retVal;
		if (pool[index].Count > 0)
		{
			retVal = pool[index].Pop();
			retVal.transform.SetParent(null, false);
		}
		else
		{
			retVal = Instantiate(objects[index]) as GameObject;
			// Renaming drops Unity's "(Clone)" suffix, because ReleaseObject maps objects back to
			// their stack by name.
			retVal.name = objects[index].name;
			// Toggling active once runs activation callbacks such as Awake before the copy is
			// handed out inactive.
			retVal.SetActive(true);
			retVal.SetActive(false);
		}
		checkoutCount[index]++;
		return retVal;
	}

	public void ReleaseObject(GameObject obj)
	{
		if (obj.activeSelf)
		{
			obj.SetActive(false);
		}
		obj.transform.SetParent(transform, false);
		int index = indexLookup[obj.name];
		pool[index].Push(obj);
		checkoutCount[index]--;
	}

	// For debug only!
	public void LogCounts(string label)
	{
		var ratios = new string[objects.Length];
		for (int i = 0; i < objects.Length; i++)
		{
			ratios[i] = (pool[i].Count + checkoutCount[i]).ToString();
		}
	}
}
