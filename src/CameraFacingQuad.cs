/*
 * Turns this object each frame toward the camera currently in use, chosen by game state, and then
 * zeroes its pitch and roll so it only turns about its vertical axis.
 */
using UnityEngine;

public class CameraFacingQuad : MonoBehaviour
{
	private Transform xForm;

	private Vector3 currentAngles;

	void Awake ()
	{
		xForm = transform;
	}

	void LateUpdate ()
	{
        if(!GameManager.gameStarted)
        {
            xForm.LookAt(Cutscene.activeCameraXForm);
        }
        else if(GameManager.instance.screenshotMode)
        {
            xForm.LookAt(ScreenShotCameraController.camXForm);
        }
        else
        {
            xForm.LookAt(CameraManager.instance.activeCameraTransform);
        }
        // Clearing x and z after LookAt keeps the quad upright even when the camera is above or
        // below it.
        currentAngles = xForm.eulerAngles;
        currentAngles.x = 0;
        currentAngles.z = 0;
        xForm.eulerAngles = currentAngles;

    }
}
