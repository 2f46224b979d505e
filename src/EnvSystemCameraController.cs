using UnityEngine;

/*
    Controls the parents off particle cameras and cameras used for particle effects.
*/
public class EnvSystemCameraController : MonoBehaviour
{
    //*** ATTRIBUTES ***//

    private Transform xForm;

    //*** OPERATIONS ***//

    private void Awake()
    {
        // Cached once so the reparenting handlers below reuse it instead of fetching transform on
        // each event.
        xForm = transform;

        //Call backs
        Cutscene.onCameraChanged += UpdateCutsceneCameraParent;
        // Game start and camera switches both reparent to the active game camera, so one handler
        // serves both events.
        GameManager.onGameStarted += UpdateGameCameraParent;
        GameManager.onScreenShotToggled += UpdateScreenshotCameraParent;
        CameraManager.onCameraChanged += UpdateGameCameraParent;
    }

    /// <summary>
    /// Unsubscribing mirrors Awake; the events are static, so a destroyed object would otherwise
    /// stay subscribed.
    /// </summary>
    private void OnDestroy()
    {
        //Call backs
        Cutscene.onCameraChanged -= UpdateCutsceneCameraParent;
        GameManager.onGameStarted -= UpdateGameCameraParent;
        GameManager.onScreenShotToggled -= UpdateScreenshotCameraParent;
        CameraManager.onCameraChanged -= UpdateGameCameraParent;
    }

    //Updates the camera this script is applied to with the parent of the current game camera
    private void UpdateGameCameraParent()
    {
        xForm.parent = CameraManager.instance.activeCameraTransform;
        // Zeroing local position and rotation makes this camera match the new parent exactly
        // rather than keep its old world offset.
        xForm.localPosition = Vector3.zero;
        xForm.localEulerAngles = Vector3.zero;
    }

    //Updates the camera this script is applied to with the parent of the current cutscene camera
    private void UpdateCutsceneCameraParent()
    {
        xForm.parent = Cutscene.activeCameraXForm;
        xForm.localPosition = Vector3.zero;
        xForm.localEulerAngles = Vector3.zero;
    }

    //Updates the camera this script is applied to with the parent of the current screenshot camera, if appropriate
    private void UpdateScreenshotCameraParent()
    {
        // The same toggle event fires on entering and leaving screenshot mode, so the flag decides
        // which parent applies.
        if (GameManager.instance.screenshotMode)
        {
            xForm.parent = ScreenShotCameraController.camXForm;
            xForm.localPosition = Vector3.zero;
            xForm.localEulerAngles = Vector3.zero;
        }
        else
        {
            UpdateGameCameraParent();
        }
    }
}
