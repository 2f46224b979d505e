/*
 * Each point watches the player's z position, and once the player reaches or passes it, becomes
 * the shared last respawn transform if it lies further along z than the current one. ResetRespawn
 * clears that transform so every point can trigger again.
 */
using UnityEngine;

public class RespawnPoint : MonoBehaviour
{
	private static Transform lastTransform = null;

	private bool wasPast = false;

	public static Vector3 GetLastPosition() {
		// Fails with a null reference until some point has been passed, including after
		// ResetRespawn.
		return lastTransform.position;
	}

	public static Quaternion GetLastRotation() {
		return lastTransform.rotation;
	}

	public static void ResetRespawn() {
		lastTransform = null;
	}

	private void Update() {
		if (lastTransform == null) {
			wasPast = false;
		}
		if (!wasPast) {
			var ourZ = GameManager.instance.playerVehicle.rBody.transform.position.z;
			var theirZ = transform.position.z;
			bool ourSideP = (ourZ >= theirZ);
			if (!wasPast && ourSideP) {
				if (lastTransform == null || theirZ > lastTransform.position.z) {
					lastTransform = transform;
					wasPast = true;
				}
			}
		}
	}
}
