/*
 * Drives the player's chase camera and switches among three camera objects: the follow camera
 * under this transform, a cockpit camera and a detached crash camera. Vehicle and GameManager
 * events move the state to crashed, cliff zone, screenshot mode or a landscape target offset, and
 * each switch updates activeCamera and activeCameraTransform and then raises onCameraChanged. Each
 * LateUpdate first runs CheckState to pick the grounded or airborne settings and ease the follow
 * distance. It then sets the shadow distance from the HUD screen and the active camera, and places
 * the follow camera behind currentTarget with damped height, yaw and x. Start dereferences
 * myVehicle, so that field must be assigned before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Per-state tuning. GetStateIndex picks the entry whose state matches currentState and falls
    /// back to index 0, so the array needs at least one entry.
    /// </summary>
    public CameraSettings[] stateSettings;
    public enum CameraState
    {
        None,
        Grounded,
        Airborne,
        Crashed,
        CliffZone,
        Replay
    }
    /// <summary>
    /// Raised after every camera switch and at the end of Start, so listeners can read activeCamera
    /// and activeCameraTransform at that point.
    /// </summary>
    public static event System.Action onCameraChanged;
    /// <summary>
    /// Multiplied by Time.deltaTime to grow distanceLerp. At 1, distance lands exactly on the new
    /// state's target about one second after a state change.
    /// </summary>
    public float distanceLerpRate = 1f;

    /// <summary>
    /// Copied into landscapeOffsetVector.y once in Awake, so changing it later has no effect.
    /// </summary>
    public float landscapeTargetHeightOffset = 1f; //Y offset from target transform


    public static CameraManager instance;

    [System.NonSerialized]
    public Vehicle myVehicle;

    public GameObject crashCam;
    public GameObject cockpitCam;
    private Lookat cockpitLookat;
    private DynamicFOV cockpitDynamicFOV;

    public bool vrcam = false;
    public bool cockpit = false;
    [HideInInspector]
    public Transform xForm;
    public Transform target;

    public Transform crashedTarget;
    public Transform cockpitPosition;

    /// <summary>
    /// Eased toward the current state's portrait or landscape distance in CheckState. LateUpdate
    /// places the camera this far behind currentTarget along its damped yaw.
    /// </summary>
    private float distance = 15;   //Updated in portrait/landscape
    private float height = 5;
    private float heightDamping = 3;
    private float rotationDamping = 3;
    private float horizontalRate = 0.5f;
    private CameraState currentState = CameraState.Grounded;
    /// <summary>
    /// Compared with currentState in CheckState to detect a change, which recaches the settings
    /// index and restarts distance easing.
    /// </summary>
    private CameraState lastState = CameraState.Grounded;
    private Vector3 startLocalTargetPosition;
    private Vector3 landscapeOffsetVector;
    public GameObject myCameraGO = null;
    int currentStateIndex = 0;
    /// <summary>
    /// Easing factor from 0 to 1, reset to 0 on each state change.
    /// </summary>
    float distanceLerp = 0;

    //sky cam vars

    [Header("SkyCam")]
    public Transform skyCameraXForm;
    /// <summary>
    /// Transform and Camera currently rendering. LateUpdate enables or disables activeCamera
    /// depending on the HUD screen.
    /// </summary>
    public Transform activeCameraTransform;
    Transform vehicleCOM = null;
    CameraNoise mainCamNoise = null;
    Camera drivingCamera;
    public Camera activeCamera;
    Camera cockpitCamera;
    Camera crashCamera;
    bool screenshotMode = false;

    private float transitionDuration = 0.75f;

    void Awake()
    {
        xForm = transform;
        activeCameraTransform = xForm;
        instance = this;
        // The first child Camera found becomes the driving camera, and noise is taken from the
        // first child CameraNoise.
        myCameraGO = GetComponentInChildren<Camera>().gameObject;
        drivingCamera = myCameraGO.GetComponent<Camera>();
        activeCamera = drivingCamera;
        mainCamNoise = GetComponentInChildren<CameraNoise>();
        cockpitLookat = cockpitCam.GetComponent<Lookat>();
        cockpitDynamicFOV = cockpitCam.GetComponent<DynamicFOV>();
        // The flag is static, so it is cleared here so that a value left by an earlier instance
        // does not carry into this camera.
        CrashCamZone.inCrashCamZone = false;
        landscapeOffsetVector.y = landscapeTargetHeightOffset;

    }

    /// <summary>
    /// Paired with the unsubscriptions in OnDisable, so a disabled manager receives no vehicle or
    /// GameManager events.
    /// </summary>
    void OnEnable()
    {
        Vehicle.onVehicleCrashed += CrashedState;
        Vehicle.onVehicleCliffed += CliffedState;
        GameManager.onOrientationChanged += CheckOrientation;
        GameManager.onScreenShotToggled += ScreenshotModeState;
    }

    void OnDisable()
    {
        Vehicle.onVehicleCrashed -= CrashedState;
        Vehicle.onVehicleCliffed -= CliffedState;

        GameManager.onOrientationChanged -= CheckOrientation;
        GameManager.onScreenShotToggled -= ScreenshotModeState;
    }

    /// <summary>
    /// Ignored once the cliff camera is in use, so a crash during a cliff fall does not take the
    /// view away.
    /// </summary>
    private void CrashedState()
    {

        if (currentState == CameraState.CliffZone)
            return;

        currentState = CameraState.Crashed;
        // The state is recorded before this check, so leaving screenshot mode can replay the crash
        // view through ScreenshotModeState.
        if (screenshotMode) return;

        myCameraGO.SetActive(false);

        // Start makes the driver's head the crash camera's target, so the head is shown again in
        // case cockpit view hid it.
        myVehicle.myDriver.driversHead.gameObject.SetActive(true);

        if (cockpit == true)
        {
            cockpit = false;
            cockpitCam.SetActive(false);
            cockpitLookat.enabled = false;
            cockpitDynamicFOV.enabled = false;
            myVehicle.ShowWindScreen(true);
        }

        crashCam.SetActive(true);

        activeCameraTransform = crashCam.transform;
        activeCamera = crashCamera;
        if (onCameraChanged != null)
            onCameraChanged();

    }

    /// <summary>
    /// Only reacts once the player's driver has been marked cliffed; it then returns to the
    /// driving camera, which LateUpdate aims at the target.
    /// </summary>
    private void CliffedState()
    {
        if(!GameManager.instance.playerVehicle.myDriver.cliffed)
            return;
        
        currentState = CameraManager.CameraState.CliffZone;
        cockpit = false;
        myCameraGO.gameObject.SetActive(true);
        activeCameraTransform = xForm;
        activeCamera = drivingCamera;
        crashCam.SetActive(false);
        cockpitCam.SetActive(false);

        // Cockpit view hides the head and windscreen, so both are restored here.
        myVehicle.myDriver.driversHead.gameObject.SetActive(true);
        myVehicle.ShowWindScreen(true);

        if (onCameraChanged != null)
            onCameraChanged();
    }

    /// <summary>
    /// Flips the local flag but branches on GameManager's flag. Entering screenshot mode
    /// deactivates all three camera objects. Leaving it re-runs the handler for the stored state:
    /// Crashed calls CrashedState, CliffZone calls CliffedState, and any other state calls
    /// ChangeView(cockpit), which also rewrites the CockpitView preference.
    /// </summary>
    private void ScreenshotModeState()
    {
        screenshotMode = !screenshotMode;

        if (GameManager.instance.screenshotMode)
        {
            myCameraGO.SetActive(false);
            crashCam.SetActive(false);
            cockpitCam.SetActive(false);

            myVehicle.myDriver.driversHead.gameObject.SetActive(true);
            myVehicle.ShowWindScreen(true);

            return;
        }

        //restore state

        if (currentState == CameraState.Crashed)
        {
            CrashedState();
        }
        else if(currentState == CameraState.CliffZone)
        {
            CliffedState();
        }
        else
        {
            ChangeView(cockpit);
        }

    }

    void Start()
    {

        // The vehicle's centre-of-mass child, which TransitionCurrentTarget blends toward while
        // the car is rolling.
        vehicleCOM = myVehicle.transform.Find("Body/COM");

        // currentTarget starts as a zero-offset child of target, so LateUpdate follows target
        // until a roll moves this object toward the COM.
        currentTarget = new GameObject().transform;
        currentTarget.name = "CurrentCameraTarget";
        currentTarget.parent = target;
        currentTarget.localPosition = Vector3.zero;
        currentTarget.localEulerAngles = Vector3.zero;

        crashedTarget = myVehicle.myDriver.driversHead.transform;
        crashCam.GetComponent<CrashCam>().target = crashedTarget;
        // Detached from the rig so the crash camera moves independently of the follow camera.
        crashCam.transform.parent = null;
        crashCamera = crashCam.GetComponent<Camera>();

        cockpitCam.GetComponent<Lookat>().target = crashedTarget;
        // Parented to cockpitPosition with a zeroed local pose, so the cockpit camera rides with
        // the vehicle.
        cockpitCam.transform.parent = cockpitPosition;
        cockpitCam.transform.localPosition = Vector3.zero;
        cockpitCam.transform.localEulerAngles = Vector3.zero;
        cockpitCamera = cockpitCam.GetComponent<Camera>();

        // Stored before CheckOrientation adds the landscape offset. Each orientation change
        // therefore starts from this value, and offsets do not accumulate.
        startLocalTargetPosition = target.localPosition;

        // The first run only writes 0, which is the follow view. Later runs restore the saved view
        // through ChangeView.
        if (!PlayerPrefs.HasKey("CockpitView") == true)
        {
            PlayerPrefs.SetInt("CockpitView", 0);
        }
        else
        {
            cockpit = PlayerPrefs.GetInt("CockpitView") == 1 ? true : false;
            ChangeView(cockpit);
        }

        CheckOrientation();
        // layer cull distances
        float[] distances = new float[32];
        int destructibleLayer = LayerMask.NameToLayer("Destructible");
        int destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        int shadowsLayer = LayerMask.NameToLayer("Shadows");

        distances[destructibleLayer] = 300;
        distances[destructibleSmallLayer] = 200;
        distances[shadowsLayer] = 125;

        drivingCamera.layerCullDistances = distances;
        cockpitCamera.layerCullDistances = distances;
        crashCamera.layerCullDistances = distances;

        if (onCameraChanged != null)
            onCameraChanged();

    }

    /// <summary>
    /// Only LandscapeLeft raises the target by the landscape offset. Every other orientation,
    /// including LandscapeRight, uses the stored base position.
    /// </summary>
    private void CheckOrientation()
    {
        if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
            target.localPosition = startLocalTargetPosition + landscapeOffsetVector;
        else
            target.localPosition = startLocalTargetPosition;
    }

    int GetStateIndex()
    {
        for (int i = 0; i < stateSettings.Length; i++)
        {
            if (stateSettings[i].state == currentState)
                return i;
        }
        return 0;
    }

    /// <summary>
    /// CheckState reassigns Grounded or Airborne unless the state is Crashed, CliffZone or Replay,
    /// so only those three states persist after this call.
    /// </summary>
    public void SetState(CameraState state)
    {
        currentState = state;
        CheckState();

    }

    /// <summary>
    /// Crashed, CliffZone and Replay are left untouched, so once entered they stay until another
    /// method changes currentState.
    /// </summary>
    void CheckState()
    {
        if (currentState == CameraState.Crashed)
            return;

        if(currentState == CameraState.CliffZone)
            return;

        if(currentState == CameraState.Replay)
            return;

        if (BrakesReplayManager.PlayingReplay())    
        {
            // Hands over to the crash camera through CrashedState, which then overwrites the state
            // with Crashed.
            currentState = CameraState.Replay;
            CrashedState();
            return;
        }

        if (myVehicle.airborne == true)
        {
            currentState = CameraState.Airborne;
            // Noise is off while airborne and on while grounded.
            mainCamNoise.enabled = false;
        }
        else
        {
            currentState = CameraState.Grounded;
            mainCamNoise.enabled = true;
        }

        if (lastState != currentState)
        {
            currentStateIndex = GetStateIndex();
            lastState = currentState;
            distanceLerp = 0;
        }

        // Example: with a rate of 1 at 60 fps, the factor is about 0.017 on the first frame, so a
        // distance of 15 heading to 10 moves to about 14.92. The factor reaches 1 after about 60
        // frames, when distance snaps to the target.
        if (distanceLerp < 1)
            distanceLerp += Time.deltaTime * distanceLerpRate;
        else
            distanceLerp = 1;


        // Field of view switches at once, while distance is eased. Any orientation other than
        // Portrait uses the landscape values.
        if (GameManager.instance.orientation == ScreenOrientation.Portrait)
        {
            drivingCamera.fieldOfView = stateSettings[currentStateIndex].portraitFOV;
            distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].portraitDistance, distanceLerp);
        }
        else
        {
            drivingCamera.fieldOfView = stateSettings[currentStateIndex].landscapeFOV;
            distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].landscapeDistance, distanceLerp);
        }

    }

    /// <summary>
    /// Returns the new cockpit flag after switching.
    /// </summary>
    public bool ToggleView()
    {
        if (cockpit == true)
            ChangeView(false);
        else
            ChangeView(true);

        return cockpit;
    }

    /// <summary>
    /// Stores the chosen view in the CockpitView preference: 1 for cockpit and 0 for follow.
    /// Cockpit view hides the driver's head and the windscreen, and the follow view shows them
    /// again.
    /// </summary>
    public void ChangeView(bool inCockpit)
    {

        if (inCockpit == true)
        {
            cockpit = true;
            myCameraGO.gameObject.SetActive(false);
            cockpitCam.SetActive(true);

            activeCameraTransform = cockpitCam.transform;
            activeCamera = cockpitCamera;

            myVehicle.myDriver.driversHead.gameObject.SetActive(false);
            myVehicle.ShowWindScreen(false);

            PlayerPrefs.SetInt("CockpitView", 1);

            if (onCameraChanged != null)
                onCameraChanged();

        }

        else
        {
            //from cockpit

            cockpit = false;
            myCameraGO.gameObject.SetActive(true);
            activeCameraTransform = xForm;
            activeCamera = drivingCamera;
            cockpitCam.SetActive(false);

            myVehicle.myDriver.driversHead.gameObject.SetActive(true);
            myVehicle.ShowWindScreen(true);

            PlayerPrefs.SetInt("CockpitView", 0);

            if (onCameraChanged != null)
                onCameraChanged();
        }

    }



    Transform currentTarget;
    float transitionLerp = 0;
    bool transitioning = false;
    bool targetIsCOM = false;

    /// <summary>
    /// When FlipCarTrigger.inRoll turns on, blends currentTarget from target's local pose to the
    /// COM's over transitionDuration seconds, and blends back when it turns off. A new blend cannot
    /// start while one is running, so a roll that ends mid-blend finishes the COM blend first and
    /// starts the return on a later call.
    /// </summary>
    void TransitionCurrentTarget()
    {

        if (FlipCarTrigger.inRoll)
        {
            if (!targetIsCOM && !transitioning)
            {
                transitioning = true;
                targetIsCOM = true;
                transitionLerp = 0;
            }
        }

        else
        {
            if (targetIsCOM && !transitioning)
            {
                transitioning = true;
                targetIsCOM = false;
                transitionLerp = 0;
            }

        }

        if (transitioning)
        {
            // Reparented under the COM's parent, so the local positions and rotations below are
            // applied in that space.
            currentTarget.parent = vehicleCOM.parent;
            transitionLerp += Time.deltaTime;

            // Example: at 1/60 s per frame, after 30 frames transitionLerp is 0.5 and lerp is 0.5
            // / 0.75, or about 0.67.
            float lerp = transitionLerp / transitionDuration;
            if (lerp > 1)
                lerp = 1;

            if (targetIsCOM)
            {
                // LateUpdate reloads both dampings from stateSettings each frame before this call,
                // so a zero lasts one frame. It holds only while blending toward the COM, and a
                // zero factor freezes the camera's height or yaw in the follow step.
                if (!FlipCarTrigger.dampCamHeight)
                    heightDamping = 0;
                if (!FlipCarTrigger.dampCamRotation)
                    rotationDamping = 0;

                currentTarget.localPosition = Vector3.Lerp(target.localPosition, vehicleCOM.localPosition, lerp);
                currentTarget.localRotation = Quaternion.Slerp(target.localRotation, vehicleCOM.localRotation, lerp);
            }
            else
            {
                currentTarget.localPosition = Vector3.Lerp(vehicleCOM.localPosition, target.localPosition, lerp);
                currentTarget.localRotation = Quaternion.Slerp(vehicleCOM.localRotation, target.localRotation, lerp);
            }

            // Snaps to the exact end pose so the blend does not leave a small residual offset.
            if (lerp >= 1)
            {
                transitioning = false;
                if (targetIsCOM)
                {
                    currentTarget.localPosition = vehicleCOM.localPosition;
                    currentTarget.localRotation = vehicleCOM.localRotation;
                }
                else
                {
                    currentTarget.localPosition = target.localPosition;
                    currentTarget.localRotation = target.localRotation;
                }

            }

        }
    }

    void LateUpdate()
    {

        CheckState();

        HUDManager.Screen currentHUDScreen = HUDManager.instance.GetCurrentScreen();
        // On the Prize, GiftCollect, PresentCollect and None screens the active camera is disabled
        // and the shadow distance is fixed at 30.
        bool notHUDSceen = currentHUDScreen == HUDManager.Screen.Prize || currentHUDScreen == HUDManager.Screen.GiftCollect ||
                           currentHUDScreen == HUDManager.Screen.PresentCollect || currentHUDScreen == HUDManager.Screen.None;
        if (notHUDSceen)
        {
            if(activeCamera.enabled == true)
                activeCamera.enabled = false;
            QualitySettings.shadowDistance = 30;
        }
        else if (GameManager.instance.screenshotMode)
        {
            if (activeCamera.enabled == false)
                activeCamera.enabled = true;
            QualitySettings.shadowDistance = 12;
        }
        else
        {
            if (activeCamera.enabled == false)
                activeCamera.enabled = true;

            // Shadows reach just past what is being watched. Example: a follow camera 15 units
            // from target gives a shadow distance of 18. The crash camera adds 4 to its distance
            // from its own target.
            if (currentState != CameraState.Crashed)
            {
                if (cockpit == true)
                    QualitySettings.shadowDistance = Vector3.Distance(cockpitCam.transform.position, target.position) + 3;
                else
                    QualitySettings.shadowDistance = Vector3.Distance(xForm.position, target.position) + 3;
            }
            else
            {
                QualitySettings.shadowDistance = Vector3.Distance(crashCam.transform.position, CrashCam.instance.target.position) + 4;
            }
        }


        // A crashed or cliffed vehicle stops the follow motion; the follow camera only turns to
        // face target.
        if (myVehicle.crashed || myVehicle.cliffed)
        {
            xForm.LookAt(target);
            return;
        }


        if (target)
        {
            // With doTrack off, the camera holds its position for this state.
            if (!stateSettings[currentStateIndex].doTrack)
                return;

            if (GameManager.instance.orientation == ScreenOrientation.Portrait)
                height = stateSettings[currentStateIndex].portraitHeight;
            else
                height = stateSettings[currentStateIndex].landscapeHeight;

            heightDamping = stateSettings[currentStateIndex].heightDamping;
            rotationDamping = stateSettings[currentStateIndex].rotationDamping;

            horizontalRate = stateSettings[currentStateIndex].horizontalRate;

            TransitionCurrentTarget();

            float wantedRotationAngle = currentTarget.eulerAngles.y;
            float wantedHeight = currentTarget.position.y + height;
            float wantedHorizontal = currentTarget.position.x;

            float currentRotationAngle = xForm.eulerAngles.y;
            float currentHeight = xForm.position.y;
            float currentHorizontal = xForm.position.x;

            if(vrcam == false)
            {
                // LerpAngle takes the short way across 0/360. Example: rotationDamping 3 at 1/60 s
                // gives a factor of 0.05, which covers 5% of the remaining yaw gap each frame.
                currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
            }
            else
            {
                // vrcam pins the yaw at 0, so the camera stays behind the target along world +z.
                currentRotationAngle = 0;
            }
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
            currentHorizontal = Mathf.Lerp(currentHorizontal, wantedHorizontal, horizontalRate * Time.deltaTime);

            Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);


            Vector3 newPos = currentTarget.position;
            // Example: yaw 0 and distance 15 put the camera 15 units behind on z. Then x and y are
            // replaced by their separately damped values.
            newPos -= currentRotation * Vector3.forward * distance;

            newPos.x = currentHorizontal;
            newPos.y = currentHeight;

            xForm.position = newPos;

            xForm.LookAt(currentTarget);

            //vr cameras are too boxey and don't adjust to be accessable in all setups
            if (GameManager.instance.vrMode == false)
                ClampHorizontal();

        }
    }


    void ClampHorizontal()
    {
        float x = Mathf.Clamp(xForm.position.x, -20, 20);
        xForm.position = new Vector3(x, xForm.position.y, xForm.position.z);
    }


}
