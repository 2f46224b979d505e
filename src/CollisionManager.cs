/*
 * For each physical contact of a vehicle that has a driver and hasn't crashed, decides whether the
 * player crashes, absorbs the hit or shrugs it off. It compares the vehicle's last recorded
 * velocity with its velocity after contact, inside a coroutine that raises OnVehicleHit 0.2 s
 * later if the vehicle is still intact.
 */
using UnityEngine;
using System.Collections;

public class CollisionManager : MonoBehaviour {
	public static event System.Action OnVehicleHit;

	/// <summary>
	/// Static flag; while it is true, the next impulse is ignored and the flag is cleared.
	/// </summary>
	public static bool flipping = false;
	Rigidbody rBody;
	Vehicle myVehicle;

	void Awake () {
		rBody = GetComponent<Rigidbody>();
		myVehicle = GetComponentInParent<Vehicle>();
	}
	
	void OnCollisionEnter(Collision collision) {
		if (myVehicle.myDriver == null || myVehicle.crashed) {
			return;
		}
		ContactPoint contact = collision.contacts[0];
		Quaternion hitrot = Quaternion.FromToRotation(Vector3.up, contact.normal);
		VehicleTraffic vt = collision.gameObject.GetComponentInParent<VehicleTraffic>();	
		StartCoroutine(OnImpulse(hitrot,vt,contact));
	}
	
	IEnumerator OnImpulse(Quaternion	rot, VehicleTraffic vt, ContactPoint contact) {
		Vector3 otherVelocity;
		Vector3 lastVel = myVehicle.lastvelocity;

		//Get the last velocity
		otherVelocity = lastVel;

		if (flipping) {
			flipping = false;
			yield break;
		}

		if(!myVehicle.crashed) {
			Vector3 myVelocity = rBody.velocity;
			Vector3 velocityDiff = otherVelocity-myVelocity;
			// This is high when the change is mostly vertical. A diff of (0,9,0) gives 9-3=6, so
			// that landing is not a crash, while (9,0,0) gives 0-3=-3 and, with a magnitude above
			// 8, crashes.
			float spinRemover = Mathf.Abs(velocityDiff.y) - (Mathf.Abs(velocityDiff.x) + Mathf.Abs(velocityDiff.y) + Mathf.Abs(velocityDiff.z))/3.0f;
			if(velocityDiff.magnitude>8.0f && spinRemover<2.0f) {
				if(vt!=null) {
					if (GameManager.instance.playerVehicle.CouldSurviveHit ()) {
						vt.Crash (true);
						// Restoring the last recorded velocity lets the player keep moving through
						// a hit it absorbs.
						rBody.velocity = lastVel;
						GameManager.instance.playerVehicle.TakeHit ();
					} else {
					vt.Crash(false);
						myVehicle.Crash(contact.point,rot,false,false);
					}
				} else {	
					myVehicle.Crash(contact.point,rot,false,false);
				}
			} else {
				if(vt!=null && GameManager.instance.playerVehicle.CouldSurviveHit ()) {
					vt.Crash(true);
					GameManager.instance.playerVehicle.TakeHit();
				}
				rBody.velocity = lastVel;
			}
		}

		yield return new WaitForSeconds(0.2f);

		if(!myVehicle.crashed) {
			if(OnVehicleHit!=null) {
				OnVehicleHit();
			}
		}
		yield return null;

	}

}
