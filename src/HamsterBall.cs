/*
 * Puts the crashed driver inside a rolling ball. TriggerEffect records ghost state, spins the ball
 * (or makes it kinematic for a ghost), makes the limbs weightless on the ball's layer and starts
 * GrowBall. GrowBall turns prop collisions off and scales the ball up while following the pelvis;
 * InitRBs then pins the pelvis inside the ball and schedules RemoveBall. RemoveBall restores the
 * limbs, the pelvis and prop collisions, and Disappear shrinks and destroys the ball. While
 * active, Update caps the ball's speed, or for a ghost moves the ball with the pelvis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HamsterBall : CrashEffect {
	Transform pelvisXForm;
	Rigidbody pelvisRB;
	Rigidbody[] ragdollLimbs;

	[System.NonSerialized]
	public bool wasDriverGhost;
	[System.NonSerialized]
	public Rigidbody ballRB;

	float lastRBVelocity;

	int hamsterLayer;
	int driverLayer;

	void Awake () {
		if (!driver) {
			base.Awake();
		}
		hamsterLayer = gameObject.layer;
		// The driver's layer is stored so RemoveBall can move the limbs back to it.
		driverLayer = driver.gameObject.layer;
		ballRB = GetComponentInChildren<Rigidbody>();
	}

	public override void TriggerEffect() {
		pelvisRB = driver.pelvis;
		pelvisXForm = pelvisRB.transform;
		wasDriverGhost = driver.bGhost;

		if (!wasDriverGhost) {
			ballRB.AddTorque(new Vector3(Random.value, Random.value, Random.value)*50.0f);
		} else {
			ballRB.isKinematic = true;
		}

		// Let the limbs float inside the ball
		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody limb in ragdollLimbs) {
			limb.useGravity = false;
			limb.gameObject.layer = hamsterLayer;
		}

		ActivateUI();

		StartCoroutine(GrowBall());
	}

	IEnumerator GrowBall() {
		GameManager.SetPropCollisionsEnabled(false);

		float timer = 0;
		while (timer<1) {
			// Growth uses raw deltaTime and takes about 1 second, which is why RemoveBall is
			// scheduled at duration minus 1.
			timer += Time.deltaTime;
			transform.localScale = Vector3.one * timer;
			transform.position = pelvisXForm.position;
			yield return null;
		}

		InitRBs();
	}

	void InitRBs() {
		transform.position = pelvisXForm.position;

		if (!wasDriverGhost) {
			pelvisXForm.parent = transform;
			ballRB.velocity = pelvisRB.velocity;
			// The pelvis becomes a frozen, kinematic child, so it rides with the ball, which takes
			// over its velocity.
			pelvisRB.constraints = RigidbodyConstraints.FreezePosition;
			pelvisRB.isKinematic = true;
		}

		Invoke("RemoveBall", duration - 1.0f);
	}

	void OnCollisionExit(Collision col) {
		if (!wasDriverGhost) {
			if (ballRB.velocity.magnitude > 50.0f) {
				// Fast exits are clamped back to the last speed Update recorded under 50.
				ballRB.velocity = Vector3.ClampMagnitude(ballRB.velocity, lastRBVelocity);
			}
		}
	}

	void Update() {
		if (!wasDriverGhost) {
			// Clamp Speed
			if (ballRB.velocity.magnitude > 50.0f) {
				// For example, a speed of 60 with a last recorded 45 is cut to 45, and that frame
				// is not recorded.
				ballRB.velocity = Vector3.ClampMagnitude(ballRB.velocity, lastRBVelocity);
				return;
			}
			lastRBVelocity = ballRB.velocity.magnitude;
			return;
		}

		// In ghost mode the kinematic ball only copies the pelvis pose.
		ballRB.velocity = Vector3.zero;
		ballRB.transform.position = pelvisXForm.position;
		ballRB.transform.rotation = pelvisXForm.rotation;
	}

	void RemoveBall() {
		pelvisXForm.parent = null;

		foreach (Rigidbody limb in ragdollLimbs) {
			limb.useGravity = true;
			limb.gameObject.layer = driverLayer;
		}

		if (!wasDriverGhost) {
			pelvisRB.constraints = RigidbodyConstraints.None;
			pelvisRB.isKinematic = false;
		}

		GameManager.SetPropCollisionsEnabled(true);

		StartCoroutine(Disappear());
	}

	IEnumerator Disappear() {
		float timer = 0;
		while (timer<1) {
			transform.localScale = Vector3.one * (1.0f - timer);
			// Scaling by 5 makes the shrink take about 0.2 seconds.
			timer += Time.deltaTime * 5.0f;
			yield return null;
		}

		Destroy(gameObject);
	}
}
