/*
 * Owns the pool of pickup prefabs, indexed by pickup type, and swaps the coin prefab for some
 * themes before the pool is initialised. Spawning stamps the type index on the pickup so that
 * releasing it can clear that type's on-field flag in the manager.
 */
using UnityEngine;

public class PickupPool : MonoBehaviour
{
	public GameObject[] objects;

	public static PickupPool instance;

	public const float pickupDespawnDistance = 25f;

	private ObjectPool pickupPool;

	private void Awake()
	{
		instance = this;
		pickupPool = GetComponent<ObjectPool>();
		if (ThemeInfo.currentIndex == 7)
		{
			// Slot 0 is the coin type, so these branches replace only the coin prefab.
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/PresentPickup");
		}
		if (ThemeInfo.currentIndex == 0)
		{
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/CoinPickup_China");
		}
		if (ThemeInfo.currentIndex == 8)
		{
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/CoinPickup_China");
		}
		pickupPool.objects = objects;
		pickupPool.Init(objects, false);
	}

	public int FindPickupIndex(string name)
	{
		return pickupPool.GetObjectIndex(name);
	}

	public void ReleasePickup(GameObject pickup)
	{
		PickupManager.ReleasePickup(pickup.GetComponent<Pickup>().index);
		pickupPool.ReleaseObject(pickup);
	}

	public void SpawnPickup(Transform xForm, int index, bool parent = false)
	{
		GameObject pickup = pickupPool.GetObject(index);
		pickup.transform.position = xForm.position;
		if (parent)
		{
			// The pickup takes the spawn point's rotation only when it is parented.
			pickup.transform.parent = xForm;
			pickup.transform.rotation = xForm.rotation;
		}
		pickup.GetComponent<Pickup>().index = index;
		pickup.SetActive(true);
	}
}
