/*
 * Orbit camera for the screenshot view. A Pivot child turns by pitch, yaw and roll, and its Camera
 * child sits behind it with its own small pan rotation. Each Update reads one input source
 * (gamepad stick, mouse in the editor, or touch pinch and drag), scales it to ScreenshotScreen's
 * preview rect, and then pulls the camera closer if geometry lies behind. The object disables
 * itself in Start and resets its view on every later enable.
 */
using UnityEngine;

public class ScreenShotCameraController : MonoBehaviour {
	/// <summary>
	/// Minimum finger spacing in pixels for a pinch to start; it is compared squared, so the
	/// fingers must be more than 25 px apart.
	/// </summary>
	private const float rotGestureWidth = 25.0f;

	public GameObject[] disableOnStartObjects;
	public float minFOV = 25.0f;
	public float maxFOV = 90.0f;


	public float rotationSpeed = 1.0f;

	public	float	cameraZOffset = 8.0f;
	public	float	cameraZCollisionBuffer = 1.0f;
	public	float	cameraYCollisionBuffer = 0.25f;

	private Transform xForm;
	/// <summary>
	/// Static, so other scripts can reach the camera transform; set in Awake.
	/// </summary>
	public static Transform camXForm;

	private Vector3 camPanEuler = Vector3.zero;

	private Camera cam;

	private float defaultFov;

	private float pitch;
	private float yaw;
	private float roll;

	public LayerMask collisionMask;
	private Vector3 currentOffset;
	private RaycastHit hit;

	// pinch data
	private bool pinchGesture;
	private Vector2 startPinchVector;
	private float startPinchVectorMag;
	private Vector2 lastPinchCenter;
	private float startRoll;
	private float startFOV;

	// drag data
	private bool	dragGesture;
	private Vector2	lastDragVector;

	// mouse
	private Vector2	lastMPos;

	//init
	void Awake() {
		xForm = transform.Find("Pivot");
		
		cam = xForm.Find("Camera").GetComponent<Camera>();
		defaultFov = cam.fieldOfView;

		camXForm = cam.transform;
		
		// The camera starts cameraZOffset behind the pivot and raised by the Y buffer.
		currentOffset = new Vector3(0, cameraYCollisionBuffer, -cameraZOffset);
		
		camXForm.localPosition = currentOffset;
	}
	
	//init 2
	void Start() {
		//disable extra stuff
		foreach (GameObject obj in disableOnStartObjects) {
			obj.SetActive(false);
		}
		//disable self
		gameObject.SetActive(false);
	}
	
	//when activated, reset new view
	void OnEnable() {
		ResetCamera();
	}
	
	void UpdatePinchGesture() {

		if (Input.touchCount < 2) {
			pinchGesture = false;
			return;
		}

		// A pinch starts only when both touches fall inside the preview rect. Its starting vector,
		// centre, roll and FOV are kept as the baseline for the rest of the gesture.
		if(!pinchGesture) {
			if (!ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(0).position) || !ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(1).position)) {
				return;
			}

			Vector2 diff = Input.GetTouch(1).position - Input.GetTouch(0).position;
			if(diff.sqrMagnitude<=rotGestureWidth*rotGestureWidth) {
				return;
			}


			pinchGesture = true;
			startPinchVector = diff;
			startPinchVectorMag = startPinchVector.magnitude;
			lastPinchCenter = Input.GetTouch(0).position + startPinchVector* 0.5f;
			startRoll = roll;
			startFOV = cam.fieldOfView;
			return;
		}

		Vector2 pinchVector = Input.GetTouch(1).position - Input.GetTouch(0).position;
		float pinchVectorMag = pinchVector.magnitude;
		float pinchVectorAngle = Vector2.Angle(startPinchVector, pinchVector);
		Vector2 pinchCenter = Input.GetTouch(0).position + pinchVector*0.5f;

		Vector3 pinchAngleCross = Vector3.Cross(startPinchVector,pinchVector);
		// Vector2.Angle is unsigned, so the sign of the cross product's z gives the twist
		// direction; roll is then wrapped back into -180..180.
		roll = startRoll - Mathf.Sign(pinchAngleCross.z)*pinchVectorAngle;
		if(roll>180.0f) {
			roll -= 360.0f;
		} else if(roll<-180.0f) {
			roll += 360.0f;
		}
		xForm.rotation = Quaternion.Euler(pitch,yaw,roll);

		// Zoom is the ratio of start spacing to current spacing. Starting at 60 with the fingers
		// moving from 100 to 200 px apart gives 30, which is then clamped to minFOV..maxFOV.
		cam.fieldOfView = Mathf.Clamp(startFOV*startPinchVectorMag/pinchVectorMag,minFOV,maxFOV);
		
		// pan
		float camScale = cam.fieldOfView;
		Rect previewRect = ScreenshotScreen.instance.GetPreviewRect();
		Vector2 panDelta = pinchCenter-lastPinchCenter;
		// Pan scales with FOV, so a zoomed-in view pans less per pixel. It is clamped to 40% of
		// the FOV each way, for example ±24 at 60.
		camPanEuler.x = camPanEuler.x + camScale*panDelta.y/previewRect.height;
		camPanEuler.y = camPanEuler.y - camScale*panDelta.x/previewRect.width;

		// bounds check pan
		camPanEuler.x = Mathf.Clamp(camPanEuler.x,-0.4f*camScale,0.4f*camScale);
		camPanEuler.y = Mathf.Clamp(camPanEuler.y,-0.4f*camScale,0.4f*camScale);

		camXForm.localEulerAngles = camPanEuler;
		
		lastPinchCenter = pinchCenter;

		TouchPhase startPinchPhase = Input.GetTouch(0).phase;
		TouchPhase currentPinchPhase = Input.GetTouch(1).phase;
		if(startPinchPhase==TouchPhase.Ended || startPinchPhase==TouchPhase.Canceled || currentPinchPhase==TouchPhase.Ended || currentPinchPhase==TouchPhase.Canceled ) {
			pinchGesture = false;
		}
	}

	void UpdateDragGesture() {
		if(Input.touchCount<1) {
			dragGesture = false;
			return;
		}

		TouchPhase dragPhase = Input.GetTouch(0).phase;
		if(dragGesture) {
			Rect previewRect = ScreenshotScreen.instance.GetPreviewRect();
			Vector2 curTouchLoc = Input.GetTouch(0).position;
			// The delta is measured in fractions of the preview rect; at rotationSpeed 1, a drag
			// across the full rect width turns yaw by 180 degrees.
			Vector2 delta = curTouchLoc-lastDragVector;
			delta.x /= previewRect.width;
			delta.y /= previewRect.height;
			lastDragVector = curTouchLoc;

			float angle = roll*Mathf.Deg2Rad;
			// The product rotates the drag by roll, so after a twist the view follows the
			// on-screen direction.
			float sin = Mathf.Sin(angle);
			float cos = Mathf.Cos(angle);

			Vector2 delta2 = new Vector2(delta.x*cos - delta.y * sin, delta.x*sin+delta.y*cos);

			yaw += delta2.x*rotationSpeed*180f;
			pitch -= delta2.y*rotationSpeed*180f;
			// Yaw wraps into 0..360, and pitch stops at straight up or straight down.
			yaw = Mathf.Repeat(yaw,360f);
			pitch = Mathf.Clamp(pitch, -90, 90);
			xForm.rotation = Quaternion.Euler(pitch,yaw,roll);

			if(dragPhase==TouchPhase.Ended || dragPhase==TouchPhase.Canceled) {
				dragGesture = false;
			}
		} else {
			// A touch that is ending can't start a drag, and neither can one outside the preview
			// rect.
			if(dragPhase==TouchPhase.Ended || dragPhase==TouchPhase.Canceled) {
				return;
			}

			if(!ScreenshotScreen.instance.InputInsidePreviewRect(Input.GetTouch(0).position)) {
				return;
			}
			dragGesture = true;
			lastDragVector = Input.GetTouch(0).position;
		}

	}

	void UpdateJoystickInput() {
		
		// Get the screenshot screen rect
		Rect previewRect = ScreenshotScreen.instance.GetPreviewRect();

		// Get the R joystick
		Vector2 delta = new Vector2( Gamepad.GetAxis( Gamepad.Axis.R_JOYSTICK_X ), Gamepad.GetAxis( Gamepad.Axis.R_JOYSTICK_Y ) ) * 5.0f;
		// Stick input is scaled by 5 and ignored below a magnitude of 0.25.
		if( delta.magnitude < 0.25f ) {
			return;
		}
		delta.x /= previewRect.width;
		delta.y /= previewRect.height;

		float angle = roll*Mathf.Deg2Rad;
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);

		Vector2 rotVec = new Vector2(delta.x*cos - delta.y * sin, delta.x*sin+delta.y*cos);

		yaw += rotVec.x*rotationSpeed*180f;
		pitch -= rotVec.y*rotationSpeed*180f;
		yaw = Mathf.Repeat(yaw,360f);
		pitch = Mathf.Clamp(pitch, -90, 90);
		xForm.rotation = Quaternion.Euler(pitch,yaw,roll);
	}
	
	void UpdateMouseInput() {
		// Get the screenshot screen rect
		Rect previewRect = ScreenshotScreen.instance.GetPreviewRect();
		
		// Get the mouse movement
		Vector2 delta = (lastMPos - (Vector2)Input.mousePosition);
		// Updated before the button check, so pressing a button doesn't jump from where the mouse
		// last was. The delta is last minus current, the opposite sign to a touch drag.
		lastMPos = Input.mousePosition;

		if(!Input.GetMouseButton(0)&&!Input.GetMouseButton(1)) {
			return;
		}

		if( delta.magnitude < 0.25f ) {
			return;
		}
		delta.x /= previewRect.width;
		delta.y /= previewRect.height;
		
		float angle = roll*Mathf.Deg2Rad;
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		
		Vector2 rotVec = new Vector2(delta.x*cos - delta.y * sin, delta.x*sin+delta.y*cos);
		
		yaw += rotVec.x*rotationSpeed*180f;
		pitch -= rotVec.y*rotationSpeed*180f;
		yaw = Mathf.Repeat(yaw,360f);
		pitch = Mathf.Clamp(pitch, -90, 90);
		xForm.rotation = Quaternion.Euler(pitch,yaw,roll);
	}

	//update loop
	void Update() {

		if(ScreenshotScreen.shareState) {
			return;
		}

		// Joystick
		if( Gamepad.UsingGamepad() ) {
			UpdateJoystickInput();
		}
		else if( Application.isEditor ) {
			UpdateMouseInput();
		}
		else {
			UpdatePinchGesture();
			// During a pinch, any drag is dropped and the collision test is skipped for that
			// frame.
			if(pinchGesture) {
				dragGesture = false;
				return;
			} else {
				UpdateDragGesture();
			}
		}

		CollisionTest();
	}
	


	
	/// <summary>
	/// Casts backward from the pivot up to cameraZOffset. On a hit at distance d, the camera sits d
	/// minus the Z buffer back, so an offset of 8, a hit at 5 and a buffer of 1 put it 4 units
	/// behind.
	/// </summary>
	void CollisionTest() {
		//move camera to avoid collisions
		
		//stop camera from going behind car and too high up
		currentOffset.y = cameraYCollisionBuffer;
		
		//move camera close on collision
		if (Physics.Raycast(xForm.position, -xForm.forward, out hit, cameraZOffset, (int)collisionMask)) {
			currentOffset.z = -(hit.distance - cameraZCollisionBuffer);
		} else {
			currentOffset.z = -cameraZOffset;
		}
		//move camera
		camXForm.localPosition = currentOffset;
	}

	//reset the rotation of the camera
	void ResetCamera() {
		// Gesture state is cleared too, so a gesture left open when the object was disabled can't
		// carry on.
		pinchGesture = false;
		dragGesture = false;

		pitch = 0;
		yaw = 0;
		roll = 0;

		camPanEuler = Vector3.zero;
		xForm.rotation = Quaternion.identity;
		camXForm.localRotation = Quaternion.identity;
		cam.fieldOfView = defaultFov;
	}
}
