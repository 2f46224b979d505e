/*
 * Runs one wheel of a driven vehicle. Update moves the visible mesh toward the WheelCollider pose,
 * reports suspension travel, and handles the particle effects and the tyre trail. FixedUpdate sets
 * brake and drive torque. Awake finds the Mesh, GroundFX and WaterFX children, instantiates the
 * theme's effect prefabs under them, and builds the trail emitter. Start and Update read
 * myVehicle, so it must be assigned by then. The surface layer, which drive wheels sample by
 * raycast in FixedUpdate, decides which effect plays and whether a trail may be drawn.
 */
using UnityEngine;

public class Wheel : MonoBehaviour
{
    public bool calculatePosition = true;
    public bool createTrails = true;
    public bool steeringWheel = false;
    public bool inverseSteering = false;
    public bool driveWheel = false;
    public float driveWheelRatio = 1f;
    public float suspensionPosition = 0;
    /// <summary>
    /// This acts as a per-second factor: at 60 fps, 50 / 60 ≈ 0.83 of the remaining gap closes each
    /// frame. Below 50 fps the factor exceeds 1, Lerp clamps it, and the mesh snaps to the target.
    /// </summary>
    private float wheelPoseLerpRate = 50.0f;
    public Transform wheelMeshxForm;

    private ParticleSystem groundFX;
    private ParticleSystem waterFX;
    private ParticleSystem activeFX;

    private WheelCollider wheel;
    WheelHit wHit;

    Vector3 wheelColliderPosition;
    Quaternion wheelColliderRotation;

    public Rigidbody parentRigidbody;
    [System.NonSerialized] public Vehicle myVehicle;

    int groundLayer;
    int waterLayer;

    /// <summary>
    /// Bit mask of the Ground and Water layers, shared by both raycasts.
    /// </summary>
    int surfaceMask;
    /// <summary>
    /// Holds a layer number, not an array index, and starts as the Ground layer.
    /// </summary>
    int surfaceIndex = 0;
    int lastSurfaceIndex = 0;

    private RaycastHit surfaceHit;
    private RaycastHit trailHit;

    /// <summary>
    /// Records whether activeFX should be playing; SetActiveFXState applies that state to the
    /// particle system.
    /// </summary>
    bool effectPlaying = false;

    Vector3 surfaceCastOffset;
    float groundCheckRayLength;

    // Trail Renderer
    float wheelWidth;
    float wheelRadius;
    GameObject trailEmitterObject;
    Trails.TrailEmitter trailEmitter;

    Vector3 suspensionUpperLimit;
    Vector3 suspensionLowerLimit;

    private void Awake()
    {
        groundLayer = LayerMask.NameToLayer("Ground");
        waterLayer = LayerMask.NameToLayer("Water");

        surfaceIndex = groundLayer;
        lastSurfaceIndex = surfaceIndex;

        int groundMask = 1 << groundLayer;
        int waterMask = 1 << waterLayer;
        surfaceMask = groundMask | waterMask;

        wheelMeshxForm = this.transform.Find("Mesh");
        wheel = this.GetComponent<WheelCollider>();

        var themeInfo = ThemeInfo.current;

        var groundFXTransform = this.transform.Find("GroundFX");
        var groundFXObject = Instantiate(themeInfo.wheelGroundFX, groundFXTransform.position, groundFXTransform.rotation) as GameObject;
        groundFXObject.transform.parent = groundFXTransform;
        groundFXObject.transform.localPosition = Vector3.zero;
        groundFXObject.transform.localEulerAngles = Vector3.zero;
        groundFX = groundFXObject.GetComponent<ParticleSystem>();

        var waterFXTransform = this.transform.Find("WaterFX");
        var waterFXObject = Instantiate(themeInfo.wheelWaterFX, waterFXTransform.position, waterFXTransform.rotation) as GameObject;

        waterFXObject.transform.parent = waterFXTransform;
        waterFXObject.transform.localPosition = Vector3.zero;
        waterFXObject.transform.localEulerAngles = Vector3.zero;
        waterFX = waterFXObject.GetComponent<ParticleSystem>();

        activeFX = groundFX;

        surfaceCastOffset = new Vector3(0, 3f, 0);
        // The surface ray starts 3 units above the mesh, so its length covers that offset, the
        // collider radius and 0.25 more.
        groundCheckRayLength = wheel.radius + surfaceCastOffset.y + 0.25f;

        if (createTrails)
        {
            // Width and radius are measured from the first child renderer's world-space bounds
            // along X and Y, at the time Awake runs.
            wheelWidth = wheelMeshxForm.GetComponentInChildren<Renderer>().bounds.size.x;
            wheelRadius = wheelMeshxForm.GetComponentInChildren<Renderer>().bounds.size.y / 2;
            trailEmitterObject = new GameObject();
            trailEmitterObject.transform.eulerAngles = new Vector3(0, 0, 90);
            trailEmitterObject.name = "Trail";
            // The emitter is placed at the bottom of the wheel mesh and parented to it, so it
            // moves with the mesh.
            trailEmitterObject.transform.position = wheelMeshxForm.position + new Vector3(0, -wheelRadius, 0);
            trailEmitterObject.transform.parent = wheelMeshxForm;
            trailEmitterObject.AddComponent<Trails.TrailEmitter>();
            trailEmitter = trailEmitterObject.GetComponent<Trails.TrailEmitter>();
            trailEmitter.width = wheelWidth;
            trailEmitter.roughness = 2;
            trailEmitter.softSourceEnd = true;
            trailEmitter.material = ThemeInfo.current.wheelTrail;
        }

        // This runs even without trails, but the reduced radius is only read when placing the
        // trail.
        wheelRadius -= 0.025f;

        // Suspension extremes are collider centre ± half the travel; for example, centre 0 and
        // distance 0.4 give 0.2 and -0.2.
        suspensionUpperLimit.y = wheel.center.y + (wheel.suspensionDistance / 2f);
        suspensionLowerLimit.y = wheel.center.y - (wheel.suspensionDistance / 2f);
    }

    private void Start()
    {
        if (createTrails)
        {
            trailEmitter.decayTime = 3.0f;
            trailEmitter.roughness = 2;

            if (myVehicle.isBike)
            {
                // Bikes draw trails at half the wheel width.
                trailEmitter.width = wheelWidth / 2;
            }
        }
    }

    /// <summary>
    /// Remaps inputValue linearly from [minRange, maxRange] to [minOutputValue, maxOutputValue]
    /// without clamping. Equal range ends divide by zero and give infinity or NaN.
    /// </summary>
    public float GetNormalisedRangeValue(float minOutputValue, float maxOutputValue, float inputValue, float minRange, float maxRange)
    {
        return minOutputValue + (((inputValue - minRange) * (maxOutputValue - minOutputValue)) / (maxRange - minRange));
    }

    private void Update()
    {
        if (steeringWheel)
        {
            wheel.steerAngle = inverseSteering ? -myVehicle.steeringAngle : myVehicle.steeringAngle;
        }

        // get wheel collider state
        wheel.GetWorldPose(out wheelColliderPosition, out wheelColliderRotation);

        // translate/Rotate Wheel Meshes
        wheelMeshxForm.position = Vector3.Lerp(wheelMeshxForm.position, wheelColliderPosition, wheelPoseLerpRate * Time.deltaTime);

        if (calculatePosition)
        {
            // With limits -0.2 and 0.2, a mesh height of 0 maps to 0.5 and then adds 0.5, giving
            // 1. A height of -0.2 gives 0.5.
            suspensionPosition = GetNormalisedRangeValue(0, 1, wheelMeshxForm.localPosition.y, suspensionLowerLimit.y, suspensionUpperLimit.y) + 0.5f;
        }

        // Don't touch any of the following when in intro mode!
        if (GameManager.introMode)
        {
            return;
        }

        if (myVehicle.myDriver != null || myVehicle.testSteering)
        {
            // Under slowed time the rotation is smoothed; at normal time scale it matches the
            // collider exactly.
            if (Time.timeScale < 1f)
            {
                wheelMeshxForm.rotation = Quaternion.Slerp(wheelMeshxForm.rotation, wheelColliderRotation, wheelPoseLerpRate * Time.deltaTime);
            }
            else
            {
                wheelMeshxForm.rotation = wheelColliderRotation;
            }

            if (myVehicle.isBike && steeringWheel)
            {
                // Keeps only the local X rotation, zeroing the Y and Z rotation that comes from
                // the collider's pose.
                wheelMeshxForm.localEulerAngles = new Vector3(wheelMeshxForm.localEulerAngles.x, 0, 0);
            }
        }

        // Don't touch the following when in intro mode or when we're standing at the start grid
        if (!GameManager.gameStarted || myVehicle.myDriver == null)
        {
            return;
        }

        UpdateWheelFX();

        if (createTrails)
        {
            // only show trail if car is moving
            if (myVehicle.rBody.velocity.magnitude < 1f)
            {
                // Below 1 unit per second any active trail ends, and the early return also skips
                // the repositioning below.
                if (trailEmitter.Active)
                {
                    trailEmitter.EndTrail();
                }

                return;
            }

            // A trail starts only on a grounded wheel off water, and the next check ends it on
            // water or when the wheel leaves the ground.
            if (wheel.isGrounded && !trailEmitter.Active && surfaceIndex != waterLayer)
            {
                trailEmitter.NewTrail();
            }

            if (surfaceIndex == waterLayer || (!wheel.isGrounded && trailEmitter.Active))
            {
                trailEmitter.EndTrail();
            }

            // The emitter sits 0.025 above the hit point. When the ray misses, it falls back to
            // the bottom of the wheel mesh.
            if (trailEmitter.Active)
            {
                // cast ray down to find ground
                if (Physics.Raycast(wheelMeshxForm.position, Vector3.down, out trailHit, groundCheckRayLength, surfaceMask, QueryTriggerInteraction.Ignore))
                {
                    trailEmitterObject.transform.position = trailHit.point + new Vector3(0, 0.025f, 0);
                }
                else
                {
                    // set pos to bottom of wheel
                    trailEmitterObject.transform.position = wheelMeshxForm.position + new Vector3(0, -wheelRadius, 0);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (myVehicle.myDriver == null)
        {
            wheel.brakeTorque = 1000f;
        }

        // Before the race starts, the vehicle's current brake torque holds the wheel; once it
        // starts, brakes are released.
        if (!GameManager.gameStarted)
        {
            wheel.brakeTorque = myVehicle.currentBreakTorque;
        }
        else
        {
            wheel.brakeTorque = 0f;
        }

        if (myVehicle.crashed)
        {
            wheel.motorTorque = 0;
            return;
        }

        if (myVehicle.testSteering)
        {
            return;
        }

        if (wheel.isGrounded)
        {
            wheel.GetGroundHit(out wHit);

            if (driveWheel)
            {
                // Drive is applied both as a force at the contact point along the wheel's forward
                // axis and as motor torque on the collider, each scaled by driveWheelRatio.
                parentRigidbody.AddForceAtPosition(transform.forward * myVehicle.currentTorque * driveWheelRatio, wHit.point, ForceMode.Force);
                wheel.motorTorque = myVehicle.currentTorque * driveWheelRatio;

                // Only grounded drive wheels sample the surface, so on other wheels surfaceIndex
                // stays at the Ground layer.
                UpdateSurfaceLayerIndex();
            }
        }
    }

    /// <summary>
    /// A ray that misses counts as Ground. On a layer change, this stops the current effect,
    /// switches to the one for the new layer, and clears effectPlaying so UpdateWheelFX can start
    /// it again. Entering water also asks the hit object's WaterZone, if it has one, for a splash.
    /// </summary>
    private void UpdateSurfaceLayerIndex()
    {
        // cast ray down
        if (Physics.Raycast(wheelMeshxForm.position + surfaceCastOffset, Vector3.down, out surfaceHit, groundCheckRayLength, surfaceMask, QueryTriggerInteraction.Ignore))
        {
            surfaceIndex = surfaceHit.transform.gameObject.layer;
        }
        else
        {
            surfaceIndex = groundLayer;
        }

        if (surfaceIndex != lastSurfaceIndex)
        {
            activeFX.Stop();
            if (surfaceIndex == groundLayer)
            {
                activeFX = groundFX;
            }
            else if (surfaceIndex == waterLayer)
            {
                var waterZone = surfaceHit.collider.GetComponent<WaterZone>();
                if (waterZone != null)
                {
                    waterZone.CreateSplash(wheelMeshxForm);
                }

                activeFX = waterFX;
            }

            lastSurfaceIndex = surfaceIndex;
            effectPlaying = false;
        }
    }

    private void SetActiveFXState()
    {
        if (effectPlaying)
        {
            activeFX.Play();
        }
        else
        {
            activeFX.Stop();
        }
    }

    /// <summary>
    /// The effect plays only while there is a driver, the wheel is grounded and rpm is above 1.
    /// Play and Stop are called only when effectPlaying changes, not every frame.
    /// </summary>
    private void UpdateWheelFX()
    {
        if (myVehicle.myDriver == null)
        {
            effectPlaying = false;
            SetActiveFXState();

            return;
        }

        if (wheel.rpm < 1 && effectPlaying)
        {
            effectPlaying = false;
            SetActiveFXState();
        }

        if (wheel.isGrounded)
        {
            if (wheel.rpm > 1 && effectPlaying == false)
            {
                effectPlaying = true;
                SetActiveFXState();
            }
        }
        else
        {
            if (effectPlaying)
            {
                effectPlaying = false;
                SetActiveFXState();
            }
        }
    }

}
