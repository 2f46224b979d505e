/*
 * When this trigger touches something on the Ground layer, the parent vehicle takes a hit if it
 * could survive one; otherwise it crashes at this trigger's position and rotation.
 */
using UnityEngine;

public class CrashTrigger : MonoBehaviour {
	private Vehicle myVehicle;
	private int groundLayer;

	private void Awake() {
		groundLayer = LayerMask.NameToLayer("Ground");
		myVehicle = GetComponentInParent<Vehicle>();
	}

	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == groundLayer) {
			if (myVehicle.CouldSurviveHit()) {
				myVehicle.TakeHit();
			} else {
				myVehicle.Crash(transform.position, transform.rotation, false, false);
			}
		}
	}
}
