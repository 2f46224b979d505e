using UnityEngine;

/// <summary>
/// Moves the camera onto portraitXForm or landscapeXForm and swaps FOV, near clip and ortho size
/// whenever the window flips between tall and wide.
/// </summary>
public class OrientationController : MonoBehaviour {
	//camera settings
	private Camera myCamera;
	/// <summary>
	/// Only forces the resolution to be re-read each frame; camera settings are still applied only
	/// when the orientation actually changes.
	/// </summary>
	public bool forceUpdate;
	
	public bool isOrthographic; //use Orthographic view when determining layout
	
	public float portraitFOV; //the FOV of the Camera in Perspective view when in portrait Orientation 
	public float landscapeFOV; //the FOV of the camera in Prepective view when in landscape orientation
	
	public bool useClipValues; //if we want to adjust the camera clipping field
	public float portraitNearClip = 0.3f; //the clip field of the Camera in portrait orientation
	public float portraitOrthoSize = 25; //the ortho-size of the Camera in Portrait orientation
	public float landscapeNearClip = 0.3f; //the clip field of the Camera in landscape orientation
	public float landscapeOrthoSize = 25; //the ortho-size of the Camera in landscape orientation
	
	public Transform portraitXForm;	//the transform we want the carema to inherit when in portrait orientation
	public Transform landscapeXForm; // the transform we want the carema to inherit when in landscape orientation
	
	
	Transform xForm; //local transform reference
	Vector2 screenResolution; //the current resolution of the application's window
		
	public ScreenOrientation orientation; //current orientation inferring from screen resultion	
	
	ScreenOrientation lastOrientation;
	
	void Awake() {
		xForm = transform;
		myCamera = GetComponent<Camera>();
				
		
		//get initial resolution
		screenResolution = new Vector2(Screen.width, Screen.height);
		// lastOrientation starts at the enum default, which is neither Portrait nor LandscapeLeft,
		// so this first check always applies one layout.
		CheckOrientation(true);
	}
	
	void CheckOrientation(bool forceCheck) {
		//check the window resolution
		if (forceCheck || screenResolution.x != Screen.width || screenResolution.y != Screen.height) {
			//update resolution
			screenResolution = new Vector2(Screen.width, Screen.height);
			
			//determine orientation by resolution
			if (screenResolution.x > screenResolution.y) {
				// Strictly wider than tall counts as landscape; a square window counts as
				// portrait.
				orientation = ScreenOrientation.LandscapeLeft;
			} else {
				orientation = ScreenOrientation.Portrait;
			}
		}
		
		//apply setting based on orientation
		if (orientation != lastOrientation) {
			//based on orientation, we want to apply different camera settings
			switch (orientation) {
			// portraitXForm and landscapeXForm must be assigned, or the first layout switch
			// throws.
			case ScreenOrientation.Portrait: //adjust to use the portrait settings
				//adjust position of camera
				xForm.position = portraitXForm.position;
				xForm.rotation = portraitXForm.rotation;
				
				//adjust FOV
				myCamera.fieldOfView = portraitFOV;

				//change clip settings
				if (useClipValues) {
					myCamera.nearClipPlane = portraitNearClip;
				}

				// FOV is written either way; ortho size only when this flag is set.
				if (isOrthographic) {
					myCamera.orthographicSize = portraitOrthoSize;
				}
				break;
				
			case ScreenOrientation.LandscapeLeft: //add more case if we have other landscape orientations we want to support
				//adjust position of camera
				xForm.position = landscapeXForm.position;
				xForm.rotation = landscapeXForm.rotation;
				
				//adjust FOV
				myCamera.fieldOfView = landscapeFOV;

								//change clip settings
				if (useClipValues) {
					myCamera.nearClipPlane = landscapeNearClip;
				}

				if (isOrthographic) {
					myCamera.orthographicSize = landscapeOrthoSize;
				}
				break;
			}
			
			//update last setting
			lastOrientation = orientation;
		}
	}

	void LateUpdate() {
		//every frame, check the orientation
		CheckOrientation(forceUpdate);
	}
}
