/*
 * Drives one player or ghost vehicle (car or bike) built on a Rigidbody: Awake caches the child
 * transforms, effects, sounds and wheels that every other method relies on, so it must run before
 * anything else touches them. Update reads steering input, turns it into a steering angle and
 * direction, sets motor or brake torque and checks for crashes, and FixedUpdate then applies
 * steering, downforce, drag, airborne pitch correction and bike leaning from those same shared
 * fields. Crashing, going over a cliff, flipping and exploding are one-way state changes, guarded
 * by the crashed, cliffed and flipped flags, that stop further driving. SetDriverIndex spawns or
 * reuses a driver model, and most driving code does nothing until a driver exists.
 */
using UnityEngine;

public class Vehicle : MonoBehaviour
{

    /// <summary>
    /// Set in Update from the sign of steeringAngle and read in FixedUpdate, so forces always use
    /// the direction of the latest frame.
    /// </summary>
    [System.NonSerialized] public SteeringDirection steerDirection;
    public bool testSteering;
    public VehicleInfo vehicleInfo;
    public bool orientationXConstraint = true;
    public bool orientationYConstraint = true;
    public bool orientationZConstraint = true;
    public float maxYawRange = 15.0f;
    public float maxPitchRange = 15.0f;
    public float maxRollRange = 15.0f;
    /// <summary>
    /// Recomputed in Update by Airborne(), so FixedUpdate acts on the value from the last rendered
    /// frame.
    /// </summary>
    [System.NonSerialized] public bool airborne;
    [System.NonSerialized] public bool crashed = false;
    [Header("Constraints")]
    public bool flipRoll;
    /// <summary>
    /// Set once by Cliffed(); after cliffedTimeDisable seconds Update explodes the vehicle.
    /// </summary>
    [System.NonSerialized] public bool cliffed;
    /// <summary>
    /// Set by CheckFlipOver after it forces a flip crash, so FixedUpdate stops checking and
    /// driving.
    /// </summary>
    [System.NonSerialized] public bool flipped;

    public enum Ability
    {
        None = -2,
        Money,
        Missiles,
        Shield,
        Armor,
        LMG,
        Hourglass
    }

    public enum SteeringDirection
    {
        None,
        Left,
        Right
    }

    [System.NonSerialized] public float steeringAngle;
    public const float crashVelocityLossMin = 8f;
    /// <summary>
    /// A driven vehicle whose speed falls below this many units per second crashes; CheckCrash
    /// compares against its square.
    /// </summary>
    public const float crashVelocityMin = 10.0f;


    public Color paintColor = Color.white;

    /// <summary>
    /// Squares are cached so speed can be compared with sqrMagnitude and no square root.
    /// </summary>
    private float sqrPeakPitchVelocity;
    private float sqrBasePitchVelocity;
    public AudioClip idleClip;
    public AudioClip runningClip;
    private AudioSource roadNoiseSoundSource;
    public AudioSource engineSoundSource;

    [Header("Sound Settings")]
    public float idleVolume = 0.25f;
    public float runningVolume = 0.25f;

    public float engineMinPitch = 0.8f;
    public float engineMaxPitch = 1.2f;
    /// <summary>
    /// EngineSound maps speeds between basePitchVelocity and peakPitchVelocity onto engineMinPitch
    /// to engineMaxPitch.
    /// </summary>
    public float peakPitchVelocity = 24.0f;
    public float basePitchVelocity = 15.0f;
    public float enginePitchChangeRate = 1.0f;
    public bool resetPitchOnStart = true;

    [Header("Bikes")]
    public bool isBike = false;
    private bool leaning;
    private bool leaningLeft;
    private bool leaningRight;
    public float maxAngularVelocity = 1;
    public float leanTorque = 200.0f;
    public float airborneLeanTorque = 100f;
    public float counterTorque = 3000.0f;
    public float autoSteerInputRange = 0.5f;
    [System.NonSerialized] public bool leanedLeft;
    [System.NonSerialized] public bool leanedRight;
    [System.NonSerialized] public float currentLeanAngle;

    private float sqrCrashVelocityMin;
    /// <summary>
    /// Above this speed Update cuts motor torque and FixedUpdate adds linear drag, capping top
    /// speed near 24.5.
    /// </summary>
    private const float maxVelocityCutoff = 24.5f;

    [System.NonSerialized] public Rigidbody rBody;

    [System.NonSerialized] public Vector3 lastContactPoint;
    [System.NonSerialized] public Vector3 lastvelocity;

    [System.NonSerialized] public Transform driverSeat;
    [System.NonSerialized] public Transform leftHandIKTarget;
    [System.NonSerialized] public Transform rightHandIKTarget;
    [System.NonSerialized] public Transform camTarget;
    [System.NonSerialized] public Transform cockpitCamPosition;

    private GameObject exhaustFX;
    private GameObject engineSmokeFX;
    private ParticleSystem crashFX;
    private GameObject explosionSmokeFX;
    private GameObject explosion;
    private GameObject explosionLight;
    private PropEjector propEjectFX;
    private GameObject windscreen;
    public GameObject windscreenCollider;
    private float initAngularDrag;
    private Transform steeringWheelRoot;

    /// <summary>
    /// Transform of the Rigidbody, which can be a child of this object; MoveVehicle places the root
    /// and resets this child.
    /// </summary>
    private Transform rBodyXform = null;

    [System.NonSerialized] public Wheel[] wheels;
    private MeshRenderer[] meshes;
    private Animator[] animators;
    private Rotator[] rotators;

    [System.NonSerialized] public Driver myDriver;

    [System.NonSerialized] public float inputvalue; // this can be anywhere between -1 and 1
    [System.NonSerialized] public float lastInputvalue;
    /// <summary>
    /// Time.time at which a cliffed vehicle explodes.
    /// </summary>
    private float timeToDisable;

    /// <summary>
    /// Rigidbody's local offset at Awake, restored by MoveVehicle so the body lines up with the
    /// root again.
    /// </summary>
    private Vector3 start_rBodyLocalPosition;

    private float sqrMaxVelocity;

    [Header("Physics & Handling")]
    public float maxSteeringAngle = 15.0f;
    public float steeringWheelMultiplier = 2.0f;
    public float startVelocity = 25.0f;
    public float motorTorque = 100f;
    public float currentTorque = 100f;
    public float currentBreakTorque = 100f;
    public float pitchTorque = 1;
    public float steerTorque = 1;
    public float afterTouchForce = 1;
    public float downForce = 1;
    public float airborneDownForce = 1;
    public float flipForce = 75000f;
    public Vector3 flipTorquesPerAxis;
    public float angularInertiaResistence = 5;
    public float angularResistenceYawAngle = 15f;

    private Vector3 initCom;
    [System.NonSerialized] public Transform comXForm;
    private Vector3 com;

    /// <summary>
    /// Local point on the body where bike lean forces are applied; only read when isBike.
    /// </summary>
    private Vector3 fap;
    public float cliffedTimeDisable = 7;


    /// <summary>
    /// Attract mode torque is motorTorque divided by these; Awake doubles both for bikes, halving
    /// their creep and brake torque.
    /// </summary>
    private float attractPowerDivider = 8.0f;
    private float attractBrakeDivider = 6.0f;
    public bool attractMode = true;
    /// <summary>
    /// Ghost vehicles skip input reading, crash checks and physics steering in FixedUpdate.
    /// </summary>
    [System.NonSerialized] public bool bGhost = false;
    [System.NonSerialized] public VehicleAbilityManager abilityManager;

    /// <summary>
    /// Static, so listeners hear from every vehicle; Crash raises onVehicleCrashed only for the
    /// player vehicle.
    /// </summary>
    public static event System.Action onVehicleCrashed;
    public static event System.Action onVehicleCliffed;
    public static event System.Action onVehicleCrashNotifyGhostRecording;

    /// <summary>
    /// Driver models cached by driver index, built lazily so switching back reuses the same
    /// instance.
    /// </summary>
    private GameObject[] driverList;
    public static event System.Action<Vector3> OnVehicleMove;
    /// <summary>
    /// -1 means no driver is active.
    /// </summary>
    private int driverIndex = -1;
    private EmojiManager emojiManager;
    private SteeringDirection lastSteeringDirection = SteeringDirection.None;

    /// <summary>
    /// Caches every child object the vehicle needs by fixed paths under "Body", so a prefab missing
    /// one of them throws here. It moves the Rigidbody's center of mass to the "Body/COM" marker,
    /// keeping the engine's own value in initCom for Crash to restore, and points each Wheel at
    /// this vehicle and its Rigidbody.
    /// </summary>
    void Awake()
    {
        // Resets the shared static roll flag whenever a vehicle is created.
        FlipCarTrigger.inRoll = false;

        if (isBike)
        {
            attractPowerDivider = 16;
            attractBrakeDivider = 12;
        }

        abilityManager = GetComponent<VehicleAbilityManager>();
        // Example: 24.5 squared is 600.25 and 10 squared is 100, the thresholds used against
        // velocity.sqrMagnitude.
        sqrMaxVelocity = maxVelocityCutoff * maxVelocityCutoff;
        sqrCrashVelocityMin = (crashVelocityMin * crashVelocityMin);

        sqrPeakPitchVelocity = peakPitchVelocity * peakPitchVelocity;
        sqrBasePitchVelocity = basePitchVelocity * basePitchVelocity;

        if (isBike)
        {
            fap = transform.Find("Body/FAP").localPosition;
        }
        comXForm = transform.Find("Body/COM");
        com = comXForm.localPosition;

        rBody = GetComponentInChildren<Rigidbody>();
        initCom = rBody.centerOfMass;
        rBody.centerOfMass = com;

        if (isBike)
        {
            // Bikes get a low spin cap; Update raises it to 7 during a roll and Crash sets 7
            // permanently.
            rBody.maxAngularVelocity = maxAngularVelocity;
        }

        start_rBodyLocalPosition = rBody.transform.localPosition;
        rBodyXform = rBody.transform;

        exhaustFX = transform.Find("Body/FX/ExhaustFX").gameObject;
        engineSmokeFX = transform.Find("Body/FX/EngineSmokeFX").gameObject;
        crashFX = transform.Find("Body/FX/CrashFX").GetComponent<ParticleSystem>();
        crashFX.GetComponent<ParticleSystemRenderer>().material = (Material)Resources.Load("Materials/CarPaint");
        crashFX.GetComponent<ParticleSystemRenderer>().material.SetColor("_Color", paintColor);


        propEjectFX = GetComponentInChildren<PropEjector>();

        explosion = transform.Find("Body/FX/Explosion").gameObject;
        explosionSmokeFX = transform.Find("Body/FX/ExplosionSmokeFX").gameObject;
        explosionLight = transform.Find("Body/FX/ExplosionLight").gameObject;
        engineSoundSource = transform.Find("Body/Sound/EngineSoundSource").GetComponent<AudioSource>();
        roadNoiseSoundSource = transform.Find("Body/Sound/RoadNoiseSoundSource").GetComponent<AudioSource>();

        // Adds TimeScalePitch to the road noise source when the prefab lacks one.
        if (!roadNoiseSoundSource.gameObject.GetComponent<TimeScalePitch>())
        {
            roadNoiseSoundSource.gameObject.AddComponent<TimeScalePitch>();
        }

        Transform trans;
        trans = transform.Find("Body/Mesh/Glass");
        if (trans)
        {
            windscreen = trans.gameObject;
        }

        trans = transform.Find("Body/Collision/COL_Glass");
        if (trans)
        {
            windscreenCollider = trans.gameObject;
        }

        initAngularDrag = rBody.angularDrag;

        wheels = GetComponentsInChildren<Wheel>();
        meshes = GetComponentsInChildren<MeshRenderer>();

        foreach (Wheel wheel in wheels)
        {
            wheel.parentRigidbody = rBody;
            wheel.myVehicle = this;
        }

        steeringWheelRoot = transform.Find("Body/DriverPosition/SteeringWheelRoot").transform;

        animators = GetComponentsInChildren<Animator>();
        rotators = GetComponentsInChildren<Rotator>();
    }

    /// <summary>
    /// Turns off exhaust, all animators and rotators and the engine sound object, leaving physics
    /// untouched.
    /// </summary>
    public void DisableEffects()
    {
        exhaustFX.SetActive(false);

        foreach (Animator animator in animators)
        {
            animator.enabled = false;
        }
        foreach (Rotator rotator in rotators)
        {
            rotator.enabled = false;
        }
        engineSoundSource.gameObject.SetActive(false);
    }

    public int GetDriverIndex()
    {
        return driverIndex;
    }

    /// <summary>
    /// Switches the visible driver: an index outside DriverInfoSet's data becomes -1, which hides
    /// the current driver and leaves myDriver null. Example: with three entries, index 5 hides the
    /// old driver and clears myDriver, so Update then holds the brake at 1000 and skips driving. A
    /// repeated index returns early, so a driver is never spawned twice.
    /// </summary>
    public void SetDriverIndex(int index)
    {
        if (index < 0 || index >= (DriverInfoSet.instance.data.Length))
        {
            index = -1;
        }

        if (index == driverIndex)
		{
			return;
		}

		if (driverIndex >= 0)
		{
			// The old driver is hidden, not destroyed, so it can be reactivated from driverList
			// later.
			driverList[driverIndex].SetActive(false);
            myDriver = null;
        }
        driverIndex = index;

		if (driverIndex < 0)
		{
			return;
		}

        if (driverList == null)
        {
            driverList = new GameObject[DriverInfoSet.instance.data.Length];
        }

        // First use of this index instantiates its prefab at the driver position and parents it
        // there, so it moves with the vehicle.
        if (driverList[driverIndex] == null)
		{
			Transform driverSpawnLocation = transform.Find("Body/DriverPosition");
            GameObject driver = Instantiate(DriverInfoSet.instance.data[driverIndex].prefab, driverSpawnLocation.position, driverSpawnLocation.rotation);
			myDriver = driver.GetComponent<Driver>();
			myDriver.myVehicle = this;
			myDriver.transform.parent = driverSpawnLocation;

            // Bikes snap the driver exactly onto the spawn point's local origin.
            if (isBike)
            {
                myDriver.transform.localPosition = Vector3.zero;
                myDriver.transform.localEulerAngles = Vector3.zero;
            }

            // Hands follow anchors on the steering wheel, which Update rotates for cars.
            myDriver.leftArmIK.target = steeringWheelRoot.Find("LeftHandAnchor");
			myDriver.rightArmIK.target = steeringWheelRoot.Find("RightHandAnchor");

            driverList[driverIndex] = driver;

        }
		else
		{
			myDriver = driverList[driverIndex].GetComponent<Driver>();
			driverList[driverIndex].SetActive(true);
		}
    }

    public void SetEmojiManager(EmojiManager manager)
    {
    }

    /// <summary>
    /// With testSteering on, the first driver is spawned so steering can be tried without a game
    /// flow.
    /// </summary>
    void OnEnable()
    {
        if (testSteering)
        {
            SetDriverIndex(0);
        }
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Moves every cached mesh renderer's object to the given layer; meshes are only those found in
    /// Awake.
    /// </summary>
    public void ChangeMeshLayer(int layer)
    {
        for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Engine sound starts on the running clip when a driver already exists and on the idle clip
    /// otherwise; GameStarted later switches to running.
    /// </summary>
    void Start()
    {
        if (AudioSourcePool.instance != null)
        {
            engineSoundSource.outputAudioMixerGroup = AudioSourcePool.instance.mixerGroup;
            roadNoiseSoundSource.outputAudioMixerGroup = AudioSourcePool.instance.mixerGroup;
        }

        if (myDriver)
        {
            engineSoundSource.clip = runningClip;
            if (resetPitchOnStart) engineSoundSource.pitch = 1;

            engineSoundSource.volume = runningVolume;
            engineSoundSource.Play();
        }
        else
        {
            engineSoundSource.clip = idleClip;
            engineSoundSource.pitch = 1;
            engineSoundSource.volume = idleVolume;
            engineSoundSource.Play();
        }
    }

    /// <summary>
    /// Teleports the vehicle: the root takes the position, the Rigidbody child goes back to its
    /// start offset and takes the rotation in world space.
    /// </summary>
    public void MoveVehicle(Vector3 newPosition, Quaternion rot)
    {
        transform.position = newPosition;
        rBodyXform.localPosition = start_rBodyLocalPosition;
        rBodyXform.rotation = rot;
    }

    public void ShowWindScreen(bool state)
    {
        if (windscreen != null)
            windscreen.SetActive(state);
    }

    //---------------------------------------------------------

    void AttractModeControl()
    {
        // Holds the vehicle near spawnPos.z in intro: above 1.5 units per second it brakes,
        // otherwise it creeps toward the spawn point, forward when behind and in reverse when
        // ahead. At exactly spawnPos.z neither branch runs and torques stay as they were.
        if (rBody.transform.position.z < GameManager.instance.spawnPos.z)
        {
            if (rBody.velocity.magnitude > 1.5f)
            {
                currentBreakTorque = motorTorque / attractBrakeDivider;
                currentTorque = 0;
            }
            else
            {
                currentBreakTorque = 0;
                currentTorque = motorTorque / attractPowerDivider;
            }
        }
        else if (rBody.transform.position.z > GameManager.instance.spawnPos.z)
        {
            if (rBody.velocity.magnitude > 1.5f)
            {
                currentBreakTorque = motorTorque / attractBrakeDivider;
                currentTorque = 0;
            }
            else
            {
                currentBreakTorque = 0;
                currentTorque = -(motorTorque / attractPowerDivider);
            }
        }
    }

    /// <summary>
    /// Airborne only if no wheel's WheelCollider touches the ground; a vehicle with no wheels
    /// counts as airborne.
    /// </summary>
    private bool Airborne()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].GetComponent<WheelCollider>().isGrounded)
            {
                return false;
            }
        }
        return true;
    }


    void ClampRotation()
    {
        if (orientationXConstraint)
        {
            float angleValue = rBody.transform.eulerAngles.x;
            if (angleValue > 180 && angleValue < (360 - maxPitchRange))
            {
                rBody.transform.eulerAngles = new Vector3((360 - maxPitchRange), rBody.transform.eulerAngles.y, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
            else if (angleValue < 180 && angleValue > maxPitchRange)
            {
                rBody.transform.eulerAngles = new Vector3(maxPitchRange, rBody.transform.eulerAngles.y, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
        }

        if (orientationYConstraint)
        {
            float angleValue = rBody.transform.eulerAngles.y;
            if (angleValue > 180 && angleValue < 360 - maxYawRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, (360 - maxYawRange), rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
            else if (angleValue < 180 && angleValue > maxYawRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, maxYawRange, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
        }

        if (orientationZConstraint)
        {
            float angleValue = rBody.transform.eulerAngles.z;
            if (angleValue > 180 && angleValue < 360 - maxRollRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, rBody.transform.eulerAngles.y, (360 - maxRollRange));
                rBody.angularVelocity = Vector3.zero;

                leanedLeft = false;
                leanedRight = true;

            }
            else if (angleValue < 180 && angleValue > maxRollRange)
            {
                leanedLeft = true;
                leanedRight = false;

                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, rBody.transform.eulerAngles.y, maxRollRange);
                rBody.angularVelocity = Vector3.zero;
            }
        }
    }

    //generic all purpose crash function which calls specific vehicle crash functions
    public void Crash(Vector3 pos, Quaternion rot, bool speedCrash = false, bool flipCrash = false)
    {
        if (crashed)
            return;

        // Restoring the engine-computed center of mass and a looser spin cap lets the wreck tumble
        // freely.
        rBody.maxAngularVelocity = 7;
        rBody.centerOfMass = initCom;

        if (GameManager.instance.playerVehicle == this)
        {
            //Actual crash code- takes the effect also into account if the player has already died
            if (!cliffed && !GameManager.instance.screenshotMode && !BrakesReplayManager.PlayingReplay())
            {
                TimeScaleController.instance.SetTimescale(0.25f, 1.5f);
            }
            crashed = true;

            if (onVehicleCrashed != null)
                onVehicleCrashed();

            // Ghost recording is only told about crashes of a non-ghost player.
            if (!bGhost)
            {
                if (onVehicleCrashNotifyGhostRecording != null)
                    onVehicleCrashNotifyGhostRecording();
            }

            AudioManager.instance.PlayOutro(true);

            // Flip crashes eject with false and, for a non-ghost, add to the flip count; other
            // crashes eject with true.
            if (flipCrash)
            {
                myDriver.Eject(false);

                if (!bGhost)
                {
                    GameData.carFlips++;
                }
            }
            else
            {
                myDriver.Eject(true);
            }

            engineSoundSource.Stop();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash, true, false, rBody.transform);

            if (speedCrash)
            {
                crashFX.transform.localPosition = pos;
                crashFX.transform.localRotation = rot;
            }
            else
            {
                crashFX.transform.position = pos;
                crashFX.transform.rotation = rot;
            }

            FXManager.instance.CreateFX(FXManager.FXType.Spark, crashFX.transform.position, crashFX.transform.rotation);

            exhaustFX.SetActive(false);
            engineSmokeFX.SetActive(true);
            crashFX.Play();

            if (propEjectFX)
            {
                propEjectFX.Eject(lastvelocity);
            }

            foreach (Animator animator in animators)
            {
                animator.enabled = false;
            }

            foreach (Rotator rotator in rotators)
            {
                rotator.enabled = false;
            }
        }
        else
        {
            //Ghost vehicle code
            crashed = true;
            myDriver.Eject(false);
            engineSoundSource.Stop();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash, true, false, rBody.transform);
            crashFX.transform.position = pos;
            crashFX.transform.rotation = rot;
            FXManager.instance.CreateFX(FXManager.FXType.Spark, crashFX.transform.position, crashFX.transform.rotation);
            exhaustFX.SetActive(false);
            engineSmokeFX.SetActive(true);
            crashFX.Play();
        }
    }

    /// <summary>
    /// Crashes the driven vehicle when it slows too much. Example: at 9 units per second
    /// sqrMagnitude is 81, below 100, so a speed crash fires. Ghosts, test steering, a missing
    /// driver or a game not yet started never crash here.
    /// </summary>
    public void CheckCrash()
    {
        if (crashed || testSteering || !myDriver || !GameManager.gameStarted)
            return;

        if (bGhost)
            return;

        if (rBody.velocity.sqrMagnitude < sqrCrashVelocityMin)
        {
            // Zero position and identity rotation in local space put the crash effect at its
            // parent's origin.
            Crash(Vector3.zero, Quaternion.identity, true);
        }
    }

    /// <summary>
    /// Pitch follows squared speed linearly between the base and peak speeds. Example with
    /// defaults: at 20 units per second, 0.8 + (400 - 225) * 0.4 / (576 - 225) is about 1.0. The
    /// result is clamped, held at minimum when airborne, scaled by time scale and eased in at
    /// enginePitchChangeRate per second; at time scale 0 it is set to 0 at once.
    /// </summary>
    private void EngineSound()
    {
        float pitch = 1f;
        if (airborne)
        {
            pitch = engineMinPitch;

        }
        else
        {
            pitch = engineMinPitch + ((rBody.velocity.sqrMagnitude - sqrBasePitchVelocity) * (engineMaxPitch - engineMinPitch) / (sqrPeakPitchVelocity - sqrBasePitchVelocity));
        }

        pitch = Mathf.Clamp(pitch, engineMinPitch, engineMaxPitch);
        if (Time.timeScale == 0)
        {
            engineSoundSource.pitch = 0;
        }
        else
        {
            engineSoundSource.pitch = Mathf.Lerp(engineSoundSource.pitch, pitch * Time.timeScale, enginePitchChangeRate * Time.deltaTime);
        }
    }

    /// <summary>
    /// Marks the vehicle as going over a cliff only once. For non-ghosts it also plays the outro,
    /// starts the explode timer and raises onVehicleCliffed.
    /// </summary>
    public void Cliffed()
    {
        if (cliffed)
            return;
        cliffed = true;

        if (bGhost)
            return;

        AudioManager.instance.PlayOutro(false);

        timeToDisable = Time.time + cliffedTimeDisable;

		if (onVehicleCliffed != null)
            onVehicleCliffed();
    }

    /// <summary>
    /// When flipRoll is on and the grounded vehicle yaws past maxYawRange, it adds an impulse roll
    /// torque whose sign follows the side of the yaw, drops drag and crashes with flipCrash.
    /// Example with 15: yaw 340 lies between 180 and 345, so the torque is about -forward.
    /// </summary>
    void CheckFlipOver()
    {
        if (flipRoll && !airborne && !crashed)
        {
            float angleValue = rBody.transform.eulerAngles.y;
            if (angleValue > 180 && angleValue < 360 - maxYawRange)
            {
                rBody.AddRelativeTorque(-Vector3.forward * flipForce, ForceMode.Impulse);
                rBody.drag = 0.1f;
                rBody.angularDrag = 0.05f;
                Crash(Vector3.zero, Quaternion.identity, true, true);
                flipped = true;
            }
            else if (angleValue < 180 && angleValue > maxYawRange)
            {
                rBody.AddRelativeTorque(Vector3.forward * flipForce, ForceMode.Impulse);
                rBody.drag = 0.1f;
                rBody.angularDrag = 0.05f;
                Crash(Vector3.zero, Quaternion.identity, true, true); flipped = true;
            }
        }
    }

    /// <summary>
    /// Starts running engine sound and road noise; bikes also lose all Rigidbody constraints here.
    /// </summary>
    public void GameStarted()
    {
        engineSoundSource.clip = runningClip;
        engineSoundSource.volume = runningVolume;
        engineSoundSource.Play();
        roadNoiseSoundSource.Play();
        if (isBike)
            rBody.constraints = RigidbodyConstraints.None;
    }


    /// <summary>
    /// Makes the Rigidbody kinematic, which also stops Update from calling this again, then swaps
    /// effects and hides every mesh. The driver is ejected only if no crash ejected him already.
    /// </summary>
    private void Explode()
    {
        if (!crashed)
        {
            myDriver.Eject(true);
        }
        rBody.isKinematic = true;
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.DistantExplosion, false);
        roadNoiseSoundSource.Stop();
        engineSoundSource.Stop();
        exhaustFX.SetActive(false);
        explosion.SetActive(true);
        explosionSmokeFX.SetActive(true);
        engineSmokeFX.SetActive(false);
        explosionLight.SetActive(true);

        foreach (MeshRenderer mesh in meshes)
            mesh.enabled = false;
    }

    /// <summary>
    /// Runs input and state per frame. Steering input becomes steeringAngle and steerDirection;
    /// bikes then adjust them by lean. After that the method returns early, in order, for no driver
    /// or test steering, intro attract mode, and crashed or cliffed. Only a driving vehicle reaches
    /// the crash check, the airborne update, engine sound and motor torque.
    /// </summary>
    void Update()
    {
        if (!bGhost)
        {
            // Ghosts keep whatever inputvalue was last assigned to them.
            inputvalue = InputManager.steeringInputValue;
        }

        // Stored before bike lean logic can zero or replace inputvalue.
        lastInputvalue = inputvalue;

        // Example: input -0.5 with maxSteeringAngle 15 gives -7.5, which reads as Left below.
        steeringAngle = maxSteeringAngle * inputvalue;
        if (inputvalue < 0)
        {
            steeringAngle = -(-maxSteeringAngle * inputvalue);
        }

        steerDirection = SteeringDirection.None;
        if (steeringAngle < 0)
        {
            steerDirection = SteeringDirection.Left;
        }
        else if (steeringAngle > 0)
        {
            steerDirection = SteeringDirection.Right;
        }

        if (inputvalue != 0)
        {
            leaning = true;
        }
        else
        {
            leaning = false;
        }

        if (isBike && !GameManager.introMode)
        {
            CheckLean();

            // A grounded bike cannot steer toward a side until it has leaned past maxRollRange on
            // that side, so input is cancelled until then.
            if ((steerDirection == SteeringDirection.Right && !leanedRight) || (steerDirection == SteeringDirection.Left && !leanedLeft))
            {
                if (!airborne)
                {
                    inputvalue = 0;
                    steeringAngle = 0;
                }
            }
            else if (steerDirection == SteeringDirection.None)
            {
                if (!FlipCarTrigger.inRoll && !airborne)
                {
                    // With no input, the lean angle steers: lean -70 to 70 maps to
                    // -autoSteerInputRange to autoSteerInputRange. Example: lean 35 with range 0.5
                    // gives -0.5 + 105 * 1 / 140 = 0.25, a 3.75 angle at max 15.
                    inputvalue = GetNormalisedRangeValue(-autoSteerInputRange, autoSteerInputRange, currentLeanAngle, -70f, 70f);

                    steeringAngle = maxSteeringAngle * inputvalue;
                    if (inputvalue < 0)
                    {
                        steeringAngle = -(-maxSteeringAngle * inputvalue);
                    }
                }
            }
        }

        if (!isBike)
        {
            // The wheel model turns opposite the steering angle, scaled; angle 7.5 with multiplier
            // 2 gives -15 on z.
            steeringWheelRoot.localEulerAngles = new Vector3(steeringWheelRoot.localEulerAngles.x, 0, -(steeringAngle * steeringWheelMultiplier));
        }

        if ((!myDriver) || testSteering)
        {
            // Without a driver the vehicle is held by a strong brake and nothing below runs.
            currentBreakTorque = 1000f;
            return;
        }

        if (GameManager.introMode && attractMode)
        {
            AttractModeControl();
            return;
        }

        if (cliffed)
        {
            if (Time.time > timeToDisable)
            {
                // Explode makes the body kinematic, so this check fires only once.
                if (!rBody.isKinematic)
                {
                    Explode();
                }
            }
        }

        if (crashed)
        {
            roadNoiseSoundSource.Stop();
        }
        else if (!airborne)
        {
            // Road noise plays only on the ground and is cut once crashed.
            roadNoiseSoundSource.volume = 0.35f;
        }
        else if (airborne)
        {
            roadNoiseSoundSource.volume = 0f;
        }

        if ((cliffed == true) || (crashed == true))
        {
            return;
        }

        CheckCrash();

        airborne = Airborne();
        EngineSound();

        // Full motor torque only while grounded and under the speed cap, so nothing accelerates
        // the vehicle in the air.
        if (rBody.velocity.sqrMagnitude < sqrMaxVelocity && !airborne)
        {
            currentTorque = motorTorque;
        }
        else
        {
            currentTorque = 0;
        }

        if (isBike)
        {
            // A roll needs freer spinning than normal bike handling allows.
            rBody.maxAngularVelocity = FlipCarTrigger.inRoll ? 7 : maxAngularVelocity;
        }
    }

    /// <summary>
    /// Damps spin to a third when steering changes direction since the last physics step;
    /// lastSteeringDirection is updated at the end of FixedUpdate.
    /// </summary>
    public void CheckDirectionChange()
    {
        if (lastSteeringDirection != steerDirection)
        {
            rBody.angularVelocity = rBody.angularVelocity * 0.33f;
        }
    }

    /// <summary>
    /// Rebuilds all four lean flags from the current roll. Unity gives z in 0 to 360, so above 180
    /// is a lean to one side, treated as right. Example with maxRollRange 15: z 340 is leaningRight
    /// and, being under 345, leanedRight. currentLeanAngle is then 20; z 10 gives -10.
    /// </summary>
    void CheckLean()
    {
        float angleValue = rBody.transform.eulerAngles.z;

        leanedLeft = false;
        leanedRight = false;
        leaningRight = false;
        leaningLeft = false;

        if (angleValue > 180)
        {
            leaningRight = true;

            if (angleValue < 360 - maxRollRange)
            {
                leanedRight = true;
            }
        }

        if (angleValue < 180)
        {
            leaningLeft = true;

            if (angleValue > maxRollRange)
            {
                leanedLeft = true;
            }
        }

        if (angleValue > 180)
        {
            currentLeanAngle = 360 - angleValue;
        }
        else
        {
            currentLeanAngle = -angleValue;
        }
    }

    /// <summary>
    /// Pushes sideways at the FAP point to roll the bike. With input it leans toward the steering
    /// side until leaned past maxRollRange, then pushes back with counterTorque to hold there.
    /// Without input it only acts when rolled past the range, pushing back toward it. Airborne lean
    /// uses airborneLeanTorque.
    /// </summary>
    private void FAPBikeLean()
    {
        float angleValue = rBody.transform.eulerAngles.z;
        float currentLeanTorque = leanTorque;

        if (crashed)
            return;

        if (airborne)
        {
            currentLeanTorque = airborneLeanTorque;
        }

        CheckLean();

        if (steerDirection == SteeringDirection.Left)
        {
            if (!leanedLeft)
            {
                // lean
                rBody.AddForceAtPosition(-(rBodyXform.right * currentLeanTorque), rBodyXform.TransformPoint(fap));
            }
            else
            {
                rBody.AddForceAtPosition(rBodyXform.right * counterTorque, rBodyXform.TransformPoint(fap));
            }
        }

        if (steerDirection == SteeringDirection.Right)
        {
            if (!leanedRight)
            {
                // lean
                rBody.AddForceAtPosition(rBodyXform.right * currentLeanTorque, rBodyXform.TransformPoint(fap));
            }
            else
            {
                rBody.AddForceAtPosition(-(rBodyXform.right * counterTorque), rBodyXform.TransformPoint(fap));
            }
        }

        if (steerDirection == SteeringDirection.None)
        {
            bool levelingBike = false;
            currentLeanTorque = counterTorque;

            if (angleValue > maxRollRange && angleValue < 180)
            {
                levelingBike = true;
            }
            else if (angleValue > 180 && angleValue < 360 - maxRollRange)
            {
                levelingBike = true;
            }

            if (!levelingBike)
                return;

            if (angleValue > 180 && angleValue < 360 - maxRollRange)
            {
                rBody.AddForceAtPosition(-(rBodyXform.right * currentLeanTorque), rBodyXform.TransformPoint(fap));
            }
            else if (angleValue > maxRollRange)
            {
                // Reached only for rolls between maxRollRange and 180, since levelingBike ruled
                // out the rest.
                rBody.AddForceAtPosition(rBodyXform.right * currentLeanTorque, rBodyXform.TransformPoint(fap));
            }
        }
    }

    /// <summary>
    /// Applies physics for a driven non-ghost vehicle after the game starts. The flip check runs
    /// before the crash gate so a flip can still end a live run. Steering forces, speed drag,
    /// airborne downforce and pitch correction or grounded yaw damping follow, then bike lean.
    /// </summary>
    void FixedUpdate()
    {
        if (!GameManager.gameStarted)
            return;

        if (!myDriver)
            return;

        if (bGhost)
            return;

        if (!flipped)
        {
            CheckFlipOver();
        }

        if (cliffed || crashed || flipped)
            return;

        if (!airborne)
        {
            CheckDirectionChange();
        }

        if (TimeScaleController.instance.slowTimeMode)
        {
            // Slow time doubles yaw torque and multiplies lateral push by six so steering still
            // responds.
            rBody.AddRelativeTorque(Vector3.up * (steerTorque * 2) * inputvalue);
            if (!airborne)
            {
                // -Vector3.left is world right, so a positive steering angle pushes the body along
                // world +x.
                rBody.AddForce(-Vector3.left * (afterTouchForce * 6) * steeringAngle);
            }
        }
        else
        {
            if (isBike)
            {
                if (airborne)
                {
                    if (!InputManager.instance.inFlip)
                        rBody.AddRelativeTorque(Vector3.up * (steerTorque) * inputvalue);
                }

                // Grounded or not, a bike gets lateral push only once leaned toward the way it
                // steers.
                if (leanedLeft && steerDirection == SteeringDirection.Left || leanedRight && steerDirection == SteeringDirection.Right)
                {
                    rBody.AddForce(-Vector3.left * afterTouchForce * steeringAngle);
                }
            }
            else
            {
                rBody.AddRelativeTorque(Vector3.up * (steerTorque) * inputvalue);
            }
        }


        // 0.25 drag above the speed cap, none below it.
        if (rBody.velocity.sqrMagnitude > sqrMaxVelocity)
        {
            rBody.drag = 0.25f;
        }
        else
        {
            rBody.drag = 0;
        }

        if (airborne && !flipped)
        {
            rBody.angularDrag = 2;
            rBody.AddForce(-(rBodyXform.up * airborneDownForce));

            if (TimeScaleController.instance.slowTimeMode)
            {
                rBody.AddForce(-Vector3.left * (afterTouchForce * 6) * steeringAngle);
            }
            else
            {
                rBody.AddForce(-Vector3.left * afterTouchForce * steeringAngle);
            }

            // Pitch is corrected by band: from 180 to 360 the torque about left is three times
            // pitchTorque, from 0 to 45 it is pitchTorque, and from 45 to 90 it reverses at
            // pitchTorque divided by crashVelocityMin, a tenth.
            if (rBodyXform.localEulerAngles.x > 180 && rBodyXform.localEulerAngles.x < 360)
            {
                rBody.AddRelativeTorque(Vector3.left * (pitchTorque * 3));
            }
            else if (rBodyXform.localEulerAngles.x >= 0 && rBodyXform.localEulerAngles.x < 45)
            {
                rBody.AddRelativeTorque(Vector3.left * pitchTorque);
            }
            else if (rBodyXform.localEulerAngles.x >= 45 && rBodyXform.localEulerAngles.x < 90)
            {
                rBody.AddRelativeTorque(Vector3.left * -(pitchTorque / crashVelocityMin));
            }
        }
        else
        {
            rBody.AddForce(-(rBodyXform.up * downForce));

            // Steering restores the original angular drag; without steering, yawing past
            // angularResistenceYawAngle either side raises it, and within that band drag keeps its
            // previous value.
            if (steeringAngle != 0)
            {
                rBody.angularDrag = initAngularDrag;
            }
            else
            {
                float angleValue = rBody.transform.eulerAngles.y;
                if (angleValue > 180 && angleValue < 360 - angularResistenceYawAngle)
                {
                    rBody.angularDrag = angularInertiaResistence;
                }
                else if (angleValue < 180 && angleValue > angularResistenceYawAngle)
                {
                    rBody.angularDrag = angularInertiaResistence;
                }
            }

        }

        // Saved for the next step's direction change check and for props thrown in Crash.
        lastSteeringDirection = steerDirection;
        lastvelocity = rBody.velocity;

        if (isBike)
        {
            FAPBikeLean();
        }
    }

    /// <summary>
    /// A ghost in a challenge replay never survives; otherwise an active Shield or Armor means a
    /// hit can be absorbed.
    /// </summary>
    public bool CouldSurviveHit()
    {
        if (bGhost && BrakesReplayManager.ChallengingReplay())
            return false;

        if (abilityManager.IsAbilityActive(Ability.Shield) || abilityManager.IsAbilityActive(Ability.Armor))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shield absorbs the hit and stays active; otherwise Armor is used up. With neither, this
    /// method does nothing more.
    /// </summary>
    public void TakeHit()
    {
        if (crashed)
            return;

        if (abilityManager.IsAbilityActive(Ability.Shield))
            return;

        if (abilityManager.IsAbilityActive(Ability.Armor))
        {
            abilityManager.DeactivateAbility(Ability.Armor);
        }
    }


    /// <summary>
    /// Linear map from minRange to maxRange onto the output range, unclamped, so inputs outside the
    /// range extrapolate. Example: (0, 1, 5, 0, 10) returns 0.5.
    /// </summary>
    public float GetNormalisedRangeValue(float minOutputValue, float maxOutputValue, float inputValue, float minRange, float maxRange)
    {
        return minOutputValue + (inputValue - minRange) * (maxOutputValue - minOutputValue) / (maxRange - minRange);
    }

    /// <summary>
    /// Runs after the frame's movement, reporting the driver's pelvis position to listeners while a
    /// driver with a pelvis exists.
    /// </summary>
    private void LateUpdate()
    {
        if (myDriver && myDriver.pelvis)
            OnVehicleMove?.Invoke(myDriver.pelvis.transform.position);
    }
}
