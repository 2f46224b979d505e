/*
 * Tilts this transform up and down about its local X axis from the right gamepad stick or a mouse
 * drag inside the DragRect element. The tilt stays between -maximumTilt and -minimumTilt relative
 * to the rotation captured in Start. A mouse drag sets a speed that keeps turning after release
 * and decays when useLerping is on.
 */
using UnityEngine;

public class VerticalPivot : MonoBehaviour {
	private float		holdTimer;
	public float		initAngle;
	public float		cameraTopLimit;
	public float		cameraBottomLimit;
	public float		thresholdTop;
	public float		thresholdBottom;
	public float		moveSpeed;
	public float		rotationSpeed;
	public float		minimumTilt = -30.0f;
	public float		maximumTilt = 30.0f;
	public float		lerpSpeed;
	public bool			useLerping = true;
	private float 		yaxis;
	private float		speed;
	private float 		rotationY;
	private Quaternion	originalRotation;
	/// <summary>
	/// Remembers a count of 2 or more touches; tilt input stays off until every finger has lifted.
	/// </summary>
	int lastTouch=0;
	
	private Transform 		xForm;

	private RectTransform dragRect;
	private Canvas canvas;

	void Awake() {
		xForm = transform;
		dragRect = GameObject.Find ("DragRect").GetComponent<RectTransform> ();
		canvas = GameObject.Find ("Canvas").GetComponent<Canvas> ();
	}

	void OnEnable () {
		xForm.localEulerAngles = new Vector3 (initAngle, 0, 0);
	}
	
	void Start () {
		// On the first enable this runs after OnEnable has applied initAngle, so the tilt is
		// measured from that angle.
		originalRotation = xForm.localRotation;
	}
	
	void Update () {
		if (Mathf.Abs(Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_Y)) > 0.2f){
			rotationY += Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_Y) * -rotationSpeed * 0.8f;
			rotationY = ClampAngle (rotationY, -maximumTilt, -minimumTilt);
			Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
			xForm.localRotation = originalRotation * yQuaternion;
		}

		if ((Input.touchCount<2) && (lastTouch<2)) {
			// Applies the speed left from the previous frame before this frame's mouse input
			// updates it.
			rotationY += speed * -rotationSpeed*0.8f;
			rotationY = ClampAngle (rotationY, -maximumTilt, -minimumTilt);
			Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
			xForm.localRotation = originalRotation * yQuaternion;

			if(Input.touchCount==0) {
				lastTouch = 0;
			}

			if(Input.GetMouseButton(0)) {
				Rect r = dragRect.GetScreenRect(canvas);
				if(!r.Contains(Input.mousePosition)) {
					holdTimer = 0;
				} else {
					// Counts frames, not seconds, held inside DragRect; dragging begins after more
					// than 3 such frames.
					holdTimer += 1.0f;
				}
			}
			
			if ((Input.GetMouseButton(0))&&(holdTimer>3)) {
				yaxis = - Input.GetAxis("Mouse Y");
				speed = yaxis;
			}
			else if(useLerping){
				float smooth = Time.deltaTime * lerpSpeed;
				speed = Mathf.Lerp(speed, 0.0f, smooth);
			}
			else {
				speed = 0.0f;
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				holdTimer = 0;
			}
		} else {
			lastTouch = Input.touchCount;
			speed = 0.0f;
		}
	}
	
	/// <summary>
	/// Wraps once by 360 when the angle goes past ±360, then clamps; with the defaults the range is
	/// -30..30.
	/// </summary>
	private static float ClampAngle(float angle, float min, float max) {
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
}
