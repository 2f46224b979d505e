/*
 * The first time a Player-tagged collider enters, hides the placeholder Mesh child and spawns
 * crows at the spawn points. Re-enabling the object shows the mesh again and rearms the trigger.
 */
using UnityEngine;

public class CrowTrigger : MonoBehaviour {

	public Transform[] spawnPoints;
	public GameObject crowMesh;
	private bool spawned;

	void Awake() {
		Transform crowMeshXform = transform.Find("Mesh");
		if(crowMeshXform != null) {
			crowMesh = crowMeshXform.gameObject;
		}
	}

	void OnEnable() {
		if(crowMesh != null) {
			crowMesh.SetActive(true);
		}

		spawned = false;
	}

	void OnTriggerEnter(Collider other) {
		if(other.tag == "Player" && !spawned) {
			if(crowMesh != null) {
				crowMesh.SetActive(false);
			}

			// A single point goes through the rate-limited SpawnCrow; several points all spawn at
			// once. At least one spawn point is required.
			if(spawnPoints.Length <= 1) {
				CrowSpawner.instance.SpawnCrow(spawnPoints[0].position);
			} else {
				for(int i=0; i<spawnPoints.Length; i++) {
					CrowSpawner.instance.SpawnCrowImmediate(spawnPoints[i].position);
				}
			}
			spawned = true;
		}
	}
}
