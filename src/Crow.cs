/*
 * A pooled crow. Each time it is enabled, it resets its local position, turns toward a random
 * point ahead and above, and takes the next pitch from a shared caw cycle. It then flies straight
 * along its forward axis at flightSpeed and hands itself back to CrowSpawner after flightTime
 * seconds.
 */
using UnityEngine;

public class Crow : MonoBehaviour {
	public float flightSpeed = 3.0f;
	public float flightHeight = 5.0f;
	public float zOffset = 15.0f;
	public float flightTime = 5.0f;

	private Transform xForm;
	private Vector3 targetVector;
	private Vector3 localStartPosition;
	private float disableTime;
	private Transform parent;

	/// <summary>
	/// The index is static, so successive crows take pitches in turn: 0.7, 1.3, 1.0, 1.3, then
	/// repeat.
	/// </summary>
	private float[] cawPitches = new float[] {0.7f, 1.3f, 1.0f, 1.3f};
	private static int cawIndex;
	private AudioSource voice;

	void Awake() {
		xForm = transform;
		parent = xForm.parent;
		if(parent != null) {
			localStartPosition = xForm.localPosition;
		}
		voice = GetComponentInChildren<AudioSource>();
	}

	void OnEnable() {
		if(parent != null) {
			xForm.localPosition = localStartPosition;
		}

		// The integer overload of Random.Range returns -10 to 9. x is a world value, not offset
		// from the crow, while y adds flightHeight plus -5 to 4 to the current height.
		targetVector.x = Random.Range(-10, 10);
		targetVector.y = xForm.position.y + flightHeight + Random.Range(-5, 5);
		targetVector.z = xForm.position.z + zOffset;

		// Update moves along local forward, so the crow flies in a straight line toward this
		// point.
		xForm.rotation = Quaternion.LookRotation(targetVector-xForm.position);

		disableTime = Time.time + flightTime;

		voice.pitch = cawPitches[cawIndex++];
		if(cawIndex == cawPitches.Length) cawIndex = 0;
	}

	void Update() {
		if(Time.time > disableTime) {
			CrowSpawner.instance.ReleaseCrow(gameObject);
		}

		xForm.Translate(Vector3.forward * flightSpeed * Time.deltaTime);
	}
}
