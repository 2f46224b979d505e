/*
 * Spins the object each frame by per-axis speeds in degrees per second. With useUnscaledTime it
 * uses unscaled delta time, so it keeps turning whatever the time scale; otherwise it uses
 * smoothed delta time.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	public bool useUnscaledTime = false;
	public int xRotationSpeed = 0;
	public int yRotationSpeed = 0;
	public int zRotationSpeed = 0;
	private Transform xForm;

	private void Start () {
		xForm = transform;
	}

	private void Update () {
		if (useUnscaledTime) {
			xForm.Rotate (Time.unscaledDeltaTime * xRotationSpeed, Time.unscaledDeltaTime * yRotationSpeed, Time.unscaledDeltaTime * zRotationSpeed);
		} else {
			xForm.Rotate (Time.smoothDeltaTime * xRotationSpeed, Time.smoothDeltaTime * yRotationSpeed, Time.smoothDeltaTime * zRotationSpeed);
		}
	}
}
