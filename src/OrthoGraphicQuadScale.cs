/*
 * Scales this object so a unit quad fills the orthographic camera's view: height is twice the
 * orthographic size and width is that times the screen aspect. It rescales on enable, on
 * orientation change, and whenever the orthographic size changes.
 */
using UnityEngine;

public class OrthoGraphicQuadScale : MonoBehaviour 
{
	public Camera myCamera;

	float lastOrthosSize = 0;
	void OnEnable()
	{
		UpdateScale();
		GameManager.onOrientationChanged += UpdateScale;
	}
	void OnDisable()
	{
		GameManager.onOrientationChanged -= UpdateScale;
	}

	void UpdateScale()
	{
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;

		float screenProportions = screenWidth / screenHeight;

		float cameraHeight = (myCamera.orthographicSize * 2);
		// With size 5 on a 1920 by 1080 screen, this gives 10 high and about 17.78 wide.
		float cameraWidth = cameraHeight * screenProportions;

		transform.localScale = new Vector3 (cameraWidth, cameraHeight, 1);
		lastOrthosSize = myCamera.orthographicSize;
	}

	void LateUpdate ()
	{
		if (this.lastOrthosSize != myCamera.orthographicSize)
		{
			UpdateScale ();
		}
	}
}
