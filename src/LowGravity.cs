/*
 * Attaches to the driver's main body and, for duration seconds, gives every ragdoll limb an upward
 * acceleration shaped by liftCurve plus a constant forward push. Limbs get extra angular drag
 * while this runs. Afterwards the sound stops and angular drag is set to 0. Ghost drivers get no
 * forces or drag changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LowGravity : CrashEffect {
	public AnimationCurve liftCurve;

	public float liftForce;
	public float forwardForce;

	Rigidbody[] ragdollLimbs;

	AudioSource source;

	void Awake () {
		if (!driver) {
			base.Awake();
		}
		source = GetComponent<AudioSource>();
		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
	}

	public override void TriggerEffect() {
        ActivateUI();

        // Launcht the player
        StartCoroutine(ApplyForce());

        transform.parent = driver.mainBody.transform;
        transform.localPosition = Vector3.zero;
	}

	IEnumerator ApplyForce() {
		if (!bGhost) {
			foreach (Rigidbody limb in ragdollLimbs) {
				limb.angularDrag = 5.0f;
			}
		}
		float startTime = Time.time;
		float effectTimer = 0f;
		while ((Time.time-startTime) < duration) {
			// effectTimer rises from about 0 to 1 over duration and is the curve input; with a
			// duration of 4, two seconds in evaluates the curve at 0.5.
			effectTimer += Time.deltaTime/duration;
			if (!bGhost) {
				foreach (Rigidbody limb in ragdollLimbs) {
					// Acceleration mode ignores mass, so every limb gets the same lift and push.
					limb.AddForce((Vector3.up * liftCurve.Evaluate(effectTimer) * liftForce) + (Vector3.forward*forwardForce), ForceMode.Acceleration);
				}
			}
			yield return null;
		}

		source.Stop();

		if (!bGhost) {
			foreach (Rigidbody limb in ragdollLimbs) {
				// Drag is reset to 0, not to each limb's earlier value.
				limb.angularDrag = 0.0f;
			}
		}
	}
}
