/*
 * Each late update moves the object to anchor, turns its forward axis toward target and, when
 * scale is on, sets its z scale to the distance to target times lengthScale. Example: distance 3
 * and lengthScale 2 give z scale 6. The x and y scales are fixed at Awake from widthScale and
 * heightScale.
 */
using UnityEngine;

public class ScalingLengthLookAt : MonoBehaviour {
	public Transform target;
	public bool useParentUp = true;
	public bool scale = true;
	public float widthScale = 1f;
	public float heightScale = 1f;
	public float lengthScale = 1f;
	public Transform anchor;

	private Vector3 currentScale;
	private Transform xForm;
	private Vector3 relativePos;
	private Quaternion newRotation;

	private void Awake() {
		xForm = transform;
		if (target == null) {
			// Without a target the object deactivates itself, so LateUpdate never runs with a null
			// target.
			gameObject.SetActive (false);
		}
		currentScale = Vector3.one;
		currentScale.x = 1f * widthScale;
		currentScale.y = 1f * heightScale;
	}

	public void LateUpdate () {
		xForm.position = anchor.position;
		relativePos = target.position - xForm.position;
		if (useParentUp) {
			// The parent's forward serves as the up hint here.
			newRotation = Quaternion.LookRotation (relativePos, xForm.parent.forward);
		} else {
			newRotation = Quaternion.LookRotation (relativePos);
		}
		xForm.rotation = newRotation;
		if (scale) {
			currentScale.z = Vector3.Distance (xForm.position, target.position) * lengthScale;
			xForm.localScale = currentScale;
		}
	}
}
