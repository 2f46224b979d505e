using UnityEngine;

public class TwistRotate : MonoBehaviour {
	public float rotationScale = 1.0f;
	private Transform xForm;
	private Vector2 v2;
	void Awake() {
		xForm = transform;
	}
	// Update is called once per frame
	void Update () {
		if (Input.touchCount < 2) {
			return;
		}
		Vector2 twistRotate = Input.GetTouch (0).position - Input.GetTouch (1).position;
		// Sets z absolutely each frame from the angle of the two-touch line, in degrees times
		// rotationScale, not from the change since the twist began.
		float angle = Mathf.Atan2 (twistRotate.y, twistRotate.x) * Mathf.Rad2Deg;
		xForm.localEulerAngles = new Vector3 (0, 0, angle * rotationScale);
}
}
