/*
 * A jetpack attached to the driver's main body and adjusted to fit each costume. For duration
 * seconds it accelerates the body along a thrust direction that blends the pack's up axis, a
 * height-dependent climb or drop, a pull toward x = 0 and a forward push. Strength follows
 * thrustCurve, and speed is capped at maxSpeed. Time does not advance while the screenshot screen
 * is shown. When time runs out, particles, lens flares and sound are stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RocketPack : CrashEffect {
	public float rocketForce;

	[Range(0.0f, 1.0f)]
	public float ascendInfluence;
	[Range(0.0f, 1.0f)]
	public float centerOnTrackInfluence;
	[Range(0.0f, 1.0f)]
	public float progressForwardInfluence;

	public float maxSpeed = 40.0f;
	public float maxHeight = 7.0f;
	public float trailLength = 1.5f;
	
	public AnimationCurve thrustCurve;

	Transform rocketPack;
	Rigidbody backRB;

	AudioSource sound;

	void Awake () {
		if (!driver) {
			base.Awake();
		}
		rocketPack = transform;
		backRB = driver.mainBody;
		sound = GetComponent<AudioSource>();
	}

	public override void TriggerEffect() {
		rocketPack.parent = backRB.transform; // Attach to player
		rocketPack.position = backRB.transform.position;
		rocketPack.rotation = backRB.transform.rotation;
		
		
		CostumeItemInfo costume = driver.costume;
		Transform jetpackXForm = rocketPack.Find("JetpackRoot/Jetpack");
		// The costume's offsets move and tilt the jetpack so it sits on that suit's back.
		jetpackXForm.Translate(0, costume.jetpackYOffset, 0);
		jetpackXForm.Rotate(costume.jetpackXRotation, 0, 0);

		StartCoroutine(ActivatePack());

		ActivateUI();
	}

	IEnumerator ActivatePack() {
		// Needs a Canvas object with a ScreenshotScreen child.
		GameObject screenshotRoot = UnityEngine.GameObject.Find("Canvas").transform.Find("ScreenshotScreen").gameObject;

		float timer = 0;
		while (timer<1) {
			// The timer and thrust stay paused while the screenshot screen is active.
			if (!screenshotRoot.activeSelf) {
				timer += Time.deltaTime / duration;
				if (!bGhost) {
					RaycastHit hit;
					Physics.Raycast(rocketPack.position, Vector3.down, out hit);
					// Height uses Lerp(1, -0.5, distance/maxHeight): at 0 it pushes up by
					// ascendInfluence, at 3.5 of 7 by a quarter of it, and at 7 or more it pulls
					// down by half. The x term is -1, 0 or +1 toward the track center.
					Vector3 thrustVector = rocketPack.up + (Vector3.up * ascendInfluence * Mathf.Lerp(1.0f, -0.5f, Vector3.Distance(rocketPack.position, hit.point)/maxHeight)) + (new Vector3(-rocketPack.position.x, 0, 0).normalized*centerOnTrackInfluence) + (Vector3.forward*progressForwardInfluence);
					// The direction is normalized, so the acceleration equals rocketForce times
					// the curve value at this point in the effect.
					backRB.AddForce(thrustVector.normalized*(rocketForce*thrustCurve.Evaluate(timer)), ForceMode.Acceleration);

					// Clamp Speed
					if (backRB.velocity.magnitude > maxSpeed) {
						backRB.velocity = Vector3.ClampMagnitude(backRB.velocity, maxSpeed);
					}
				}
			}
			yield return null;
		}

		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
			p.Stop();
		}

		foreach (LensFlare lens in GetComponentsInChildren<LensFlare>()) {
			lens.enabled = false;
		}

		sound.Stop();
	}
}
