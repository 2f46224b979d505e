/*
 * Spawns crows from the ObjectPool on the same object and serves as a static access point for
 * crows and triggers. SpawnCrow only spawns when the random delay since the last spawn has passed.
 * SpawnCrowImmediate ignores that delay but still resets it.
 */
using UnityEngine;

public class CrowSpawner : MonoBehaviour {

	public static CrowSpawner instance;

	public float minSpawnDelayRate = 1.0f;
	public float maxSpawnDelayRate = 5.0f;

	private ObjectPool crowPool;
	private float nextCrowTime;

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		// The pool is fetched in Start, so spawn calls must come after Start has run.
		crowPool = GetComponent<ObjectPool>();
	}

	public void ReleaseCrow(GameObject crow) {
		crowPool.ReleaseObject(crow);
	}

	public void SpawnCrowImmediate(Vector3 position) {
		GameObject crow = crowPool.GetObject("Crow");
		crow.transform.position = position;
		crow.SetActive(true);

		// With the defaults, the next rate-limited spawn can come 1 to 5 seconds later.
		nextCrowTime = Time.time + Random.Range(minSpawnDelayRate, maxSpawnDelayRate);
	}

	public void SpawnCrow(Vector3 position) {
		if(Time.time >= nextCrowTime) {
			GameObject crow = crowPool.GetObject("Crow");
			crow.transform.position = position;
			crow.SetActive(true);

			nextCrowTime = Time.time + Random.Range(minSpawnDelayRate, maxSpawnDelayRate);
		}

	}
}
