/*
 * Plays this object's AudioSource on every collision, with a random pitch and a volume
 * proportional to impact speed, and spawns the chosen FX at the first contact point when the
 * impact is fast enough.
 */
using UnityEngine;

public class CollisionSound: MonoBehaviour {

	AudioSource source;
	public float lowPitchRange = 0.5f;
	public float highPitchRange = 1.0f;
	public float velToVol = 0.2f;
	public float impactFXMag = 1f;
	public FXManager.FXType fx;
	
		
	void Awake () {
		source = GetComponent<AudioSource>();
	}

	void OnCollisionEnter (Collision coll) {

		if (coll.relativeVelocity.magnitude > impactFXMag) {
			FXManager.instance.CreateFX(fx, coll.contacts[0].point, Quaternion.identity);
		}
		
		source.pitch = Random.Range(lowPitchRange, highPitchRange);
		// Volume grows linearly with relative speed; a speed of 3 with velToVol 0.2 gives 0.6.
		float vol = coll.relativeVelocity.magnitude * velToVol;
		source.volume = vol;
		source.Play();
	}

}
