/*
 * Crash and replay camera that frames the driver's head after a crash. Each LateUpdate may jump to
 * a new vantage point ahead of the target, taken from a CrashCamZone or from UpdatePosition. It
 * then drifts toward a point behind the target, keeps above ground, sets the field of view from
 * the target's depth and eases its aim. Replay playback swaps in the ghost offsets, rates and
 * limits.
 */
using UnityEngine;

public class CrashCam : MonoBehaviour
{
    public static CrashCam instance;

    public float courseWidth = 20;
    public float minGroundHeight = 5;
    public float maxGroundHeight = 5;
    public float minGhostGroundHeight = 3;
    public float minTrackDistance = 5;
    public float maxDistance = 50; //only dampen the track at certain length to keep sleeping car in view
    public float maxGhostDistance = 50;
    public float crashZOffset = 25;
    public float ghostZOffset = 25;
    public float ghostXOffset = 5;

    public float fovHeight = 2;
    public float ghostFOVHeight = 2;
    public float minFov = 35f;
    public float maxFov = 65f;

    public float minGhostFov = 20f;
    public float maxGhostFov = 75f;

    public float yOffset = 2;
    public float ghostYOffset = 5;

    public float trackRate = 1f;
    public float restedTrackRate = 0.25f;
    public float ghostTrackRate = 0.5f;

    public float lookAtRate = 5;
    public float restedLookAtRate = 1f;
    public float ghostLookAtRate = 10f;

    public CameraManager myManager;
    public LayerMask groundMask;
    public LayerMask lineOfSightmask;
    public Transform target;
    public Transform xForm;
    Camera myCamera;
    GameObject smoothedTarget;

    Vector3 targetVector;
    public Vector3 targetOffset;
    float lastTransition = 0;
    void Awake()
    {
        instance = this;
        xForm = transform;
        myCamera = GetComponent<Camera>();
        target = GameManager.instance.playerVehicle.myDriver.driversHead.transform;
        // Deactivates itself after setup, so it stays off until CameraManager activates it.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // During replay, the normal minimum height, FOV range and FOV height are replaced by their
        // ghost values.
        if (BrakesReplayManager.PlayingReplay())
        {
            minGroundHeight = minGhostGroundHeight;
            minFov = minGhostFov;
            maxFov = maxGhostFov;
            fovHeight = ghostFOVHeight;
        }

        targetVector = target.position;
        UpdatePosition(true);
        UpdateFieldOfView();
        UpdateLookatTarget();
    }

    void LateUpdate()
    {
        float maxDist = BrakesReplayManager.PlayingReplay() ? maxGhostDistance : maxDistance;
        // Line of sight counts as lost only when blocked and more than one second after the last
        // jump, so a blocked view cannot trigger a jump every frame.
        bool lostAngle = Physics.Linecast(transform.position, target.position, lineOfSightmask) && (Time.time - lastTransition > 1);

        // A crash-cam zone's position wins. Otherwise the camera jumps when the target leads it by
        // more than maxDist on z or sight is lost, but not once the driver is cliffed.
        if (CrashCamZone.inCrashCamZone == true)
        {
            xForm.position = CrashCamZone.crashCamPos;
        }
        else if (((target.position.z - xForm.position.z > maxDist) || (lostAngle == true)) && GameManager.instance.playerVehicle.myDriver.cliffed == false)
        {
            lastTransition = Time.time;
            UpdatePosition(lostAngle);
        }


        if ((myManager.myVehicle.cliffed == false) && (GameManager.instance.playerVehicle.myDriver.cliffed == false))
            UpdateTrackPos();

        UpdateFieldOfView();
        UpdateLookatTarget();

    }

    void UpdateFieldOfView()
    {
        // The depth along the view axis sets the angle needed to fit fovHeight. Example: fovHeight
        // 2 at depth 5 gives atan(0.2), about 0.197 rad, or 22.6°, which is then raised to minFov
        // 35. Inside a zone, the zone's limits apply instead.
        float dist = Vector3.Dot(target.position - xForm.position, xForm.forward);
        float angle = Mathf.Atan(fovHeight * .5f / dist);

        myCamera.fieldOfView = (angle * 2 * Mathf.Rad2Deg);

        if (CrashCamZone.inCrashCamZone == true)
        {
            if (myCamera.fieldOfView > CrashCamZone.sMaxFOV)
                myCamera.fieldOfView = CrashCamZone.sMaxFOV;
            else if (myCamera.fieldOfView < CrashCamZone.sMinFOV)
                myCamera.fieldOfView = CrashCamZone.sMinFOV;
        }
        else
        {
            if (myCamera.fieldOfView > maxFov)
                myCamera.fieldOfView = maxFov;
            else if (myCamera.fieldOfView < minFov)
                myCamera.fieldOfView = minFov;
        }
    }

    void UpdateLookatTarget()
    {
        float rate = lookAtRate;
        
        if (BrakesReplayManager.PlayingReplay() == true)
            rate = ghostLookAtRate;
        else if (GameManager.instance.playerVehicle.myDriver.starsCreated == true)
            rate = restedLookAtRate;
        
        // The aim point trails the target. Example: rate 5 at 60 fps covers 1/12 of the remaining
        // gap each frame.
        targetVector = Vector3.Lerp(targetVector, (target.position + targetOffset), Time.deltaTime * rate);
        xForm.rotation = Quaternion.LookRotation(targetVector - xForm.position);
    }


    void UpdateTrackPos()
    {
        float yOff = BrakesReplayManager.PlayingReplay() ? ghostYOffset : yOffset;
        // The goal sits yOff above the target and minTrackDistance behind it on z.
        Vector3 targetPos = new Vector3(target.position.x, target.position.y + yOff, target.position.z - minTrackDistance);

        float rate = trackRate;

        if (BrakesReplayManager.PlayingReplay() == true)
            rate = ghostTrackRate;
        else if (GameManager.instance.playerVehicle.myDriver.starsCreated == true)
            rate = restedTrackRate;

        xForm.position = Vector3.Lerp(xForm.position, targetPos, rate * Time.deltaTime);

        RaycastHit hit;
        // Casts 250 units down. Ground closer than minGroundHeight lifts the camera to that height
        // above it. With no ground hit, the camera jumps to the follow camera's position.
        if (Physics.Raycast(xForm.position, Vector3.down, out hit, 250, groundMask))
        {
            if (hit.distance < minGroundHeight)
                xForm.position = new Vector3(xForm.position.x, hit.point.y + minGroundHeight, xForm.position.z);

        }   
        else
            xForm.position = CameraManager.instance.xForm.position;
    }

    /// <summary>
    /// Picks a point z_offset ahead of the target, with x clamped to ±courseWidth. In a ghost
    /// replay, x goes to the opposite side: a target at x 3 gives -5. A blocked sightline to a
    /// point 20 ahead falls back to the follow camera's position, except on later updates when the
    /// driver is rested.
    /// </summary>
    void UpdatePosition(bool firstUpdate)
    {
        //start transition back to gameplay cam

        bool ghostReplay = BrakesReplayManager.PlayingReplay();

        float target_x = target.position.x;
        if (ghostReplay)
            target_x = target_x > 0 ? -ghostXOffset : ghostXOffset;

        target_x = Mathf.Clamp(target_x, -courseWidth, courseWidth);

        float z_offset = ghostReplay ? ghostZOffset : crashZOffset;

        Vector3 targetPos = new Vector3(target_x, target.position.y, target.position.z + z_offset);

        Vector3 rayEnd = targetPos;
        rayEnd.z = target.position.z + 20f;

        // First placement and replay use the point as it is, without snapping to the ground.
        if (firstUpdate || ghostReplay)
        {
            if (Physics.Linecast(target.position, rayEnd, lineOfSightmask))
                xForm.position = CameraManager.instance.xForm.position;
            else
                xForm.position = targetPos;

            firstUpdate = false;       

            return;
        }
        else
        {
            if (Physics.Linecast(target.position, rayEnd, lineOfSightmask) && !myManager.myVehicle.myDriver.rested)
            {
                xForm.position = CameraManager.instance.xForm.position;
                return;
            }
        }

        RaycastHit groundHit;

        if (Physics.Raycast(targetPos, Vector3.down, out groundHit, 250, groundMask))
        {
            // Example: ground at y 0 and minGroundHeight 5 put the camera at y 8.
            targetPos.y = groundHit.point.y + minGroundHeight + 3f;
        }

        xForm.position = targetPos;
    }
}
