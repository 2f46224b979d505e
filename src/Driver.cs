/*
 * Drives a ragdoll driver riding in a vehicle. While seated, the limbs follow the vehicle: an
 * Animator poses bikers, and other drivers use arm IK plus a clamped body lean and head pitch.
 * Eject turns every limb into a dynamic ragdoll, launches the torso, detaches from the vehicle in
 * the next LateUpdate and restores limb collisions a few frames later. Each LateUpdate then writes
 * distances to GameData, steers and spins the flying torso and checks for rest, which ends in
 * dizzy stars and possibly the game-over screen. Ghost drivers use a fixed costume and never write
 * GameData.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Driver : MonoBehaviour
{
	public enum FaceExpression
	{
		None,
		Happy,
		Shock,
		Wince,
		Relief
	}

	/// <summary>
	/// Raised by TorsoAtRest each time the torso slows to restMag. While it has a subscriber,
	/// LateUpdate clears rested instead of spawning dizzy stars, so the check and this event repeat
	/// every frame.
	/// </summary>
	public static System.Action OnBecameRested;
	public static System.Action OnBecameRestedForGhost;

	public CrashEffect.Effect crashEffect;
	public ObjectTrail.Trail objectTrail;
	public DriverInfo myInfo;
	public CostumeItemInfo costume;

	public MeshRenderer driversHead;
	public GameObject dizzyStars;
	public Transform dizzyStarsPos;
	public Vector3 ejectVector;
	public bool wasRammed;

	/// <summary>
	/// Scales the sideways steering force in RagdollSteer; the much smaller hamster-ball value is
	/// applied to the ball's rigidbody instead of the torso.
	/// </summary>
	private const float afterTouchForce = 40.0f;
	private const float afterTouchForceHamsterBall = 0.5f;

	public float maxBodyLeanAngle = 30.0f;
	[System.NonSerialized]
	public Vehicle myVehicle;

	/// <summary>
	/// Rest threshold, compared squared against velocity: 0.05 means sqrMagnitude must not exceed
	/// 0.0025.
	/// </summary>
	public float restMag = 0.05f;
	public float bodyPitchForce = 15.0f;
	public float ejectForce = 15.0f;
	public float bodyRollForce = 10000.0f;

	[System.NonSerialized]
	public ArmIK leftArmIK;
	[System.NonSerialized]
	public ArmIK rightArmIK;
	[System.NonSerialized]
	public Rigidbody pelvis;
	[System.NonSerialized]
	public Rigidbody mainBody;
	/// <summary>
	/// Torso position at the moment of ejection; thrownDistance and thrownHeight are measured from
	/// it.
	/// </summary>
	Vector3 ejectedPos = Vector3.zero;

	[System.NonSerialized]
	public bool rested;
	[System.NonSerialized]
	public bool starsCreated;
	[System.NonSerialized]
	public bool cliffed;

	[System.NonSerialized]
	public MeshFilter upperLegLeft, lowerLegLeft, footLeft, upperLegRight, lowerLegRight, footRight;

	Transform leftHand;
	Transform rightHand;

	/// <summary>
	/// Torso position taken in Awake and again at GameStarted; travelledDistance adds the torso's z
	/// offset from here.
	/// </summary>
	Vector3 startPos;

	bool ejected;

	public Rigidbody[] limbs;
	float headPitchAngle;
	Vector3 startBodyAngle;

	GameObject happyFace;
	GameObject shockFace;
	GameObject winceFace;
	GameObject reliefFace;
	GameObject lastFace;

	public FaceExpression currentExpresion = FaceExpression.Happy;
	/// <summary>
	/// Seconds a wince face stays before LateUpdate swaps it back to Relief or Shock.
	/// </summary>
	float winceDuration = 0.25f;

	public static event System.Action onStopRecordingGhost;

	/// <summary>
	/// After Awake, holds every child MeshFilter except the head's children and HeadShadow, in
	/// hierarchy order; ApplyCostume pairs it by index with the costume prefab's meshes.
	/// </summary>
	MeshFilter[] dollMeshes;
	float endWinceTime;
	GameObject lastCostume;

	Animator myAnimator;

	float currentRiderBlendValue;
	float currentRiderAirborneBlendValue;

	[System.NonSerialized]
	public bool bGhost;

	[System.NonSerialized]
	public bool bBigHead;
	/// <summary>
	/// Frames DelayCollision waits after ejection before limb collisions turn back on.
	/// </summary>
	int frameYields = 5;

	RaycastHit hit;

	void Awake()
	{
        // Find shadow head
        transform.Find("Pelvis/MiddleSpine/HeadShadow").GetComponent<MeshFilter>().mesh =  transform.Find("Pelvis/MiddleSpine/Head").GetComponent<MeshFilter>().mesh;

		myAnimator = GetComponent<Animator>();

		var driverTransform = transform;
		// Every Rigidbody under the driver; SetPhysicsState, SetCollisionState and BodyAtRest all
		// walk this array.
		limbs = GetComponentsInChildren<Rigidbody>();
		pelvis = transform.Find("Pelvis").GetComponent<Rigidbody>();
		mainBody = transform.Find("Pelvis/MiddleSpine").GetComponent<Rigidbody>();
		// Seated pose values; startBodyAngle is restored in cockpit view, headPitchAngle is the
		// base for head pitch.
		headPitchAngle = driversHead.transform.localEulerAngles.x;
		startBodyAngle = mainBody.transform.localEulerAngles;
		startPos = mainBody.transform.position;
		dizzyStarsPos = driversHead.transform.Find("DizzyStarsPos");

		leftHand = driverTransform.Find("Pelvis/MiddleSpine/UpperArmLeft/LowerArmLeft/HandLeft");
		rightHand = driverTransform.Find("Pelvis/MiddleSpine/UpperArmRight/LowerArmRight/HandRight");

		leftArmIK = driverTransform.Find("Pelvis/MiddleSpine/UpperArmLeft").GetComponent<ArmIK>();
		rightArmIK = driverTransform.Find("Pelvis/MiddleSpine/UpperArmRight").GetComponent<ArmIK>();

		myVehicle = driverTransform.GetComponentInParent<Vehicle>();

		var faceTransform = driversHead.transform;

		happyFace = faceTransform.Find("Face_Happy").gameObject;
		// ChangeExpression hides lastFace first, so it must point at a face object before the
		// first call.
		lastFace = happyFace;
		shockFace = faceTransform.Find("Face_Shock").gameObject;
		winceFace = faceTransform.Find("Face_Wince").gameObject;
		reliefFace = faceTransform.Find("Face_Relief").gameObject;

		upperLegLeft = driverTransform.Find("Pelvis/UpperLegLeft").GetComponent<MeshFilter>();
		lowerLegLeft = driverTransform.Find("Pelvis/UpperLegLeft/LowerLegLeft").GetComponent<MeshFilter>();
		footLeft = driverTransform.Find("Pelvis/UpperLegLeft/LowerLegLeft/FootLeft").GetComponent<MeshFilter>();

		upperLegRight = driverTransform.Find("Pelvis/UpperLegRight").GetComponent<MeshFilter>();
		lowerLegRight = driverTransform.Find("Pelvis/UpperLegRight/LowerLegRight").GetComponent<MeshFilter>();
		footRight = driverTransform.Find("Pelvis/UpperLegRight/LowerLegRight/FootRight").GetComponent<MeshFilter>();

		bBigHead = false;

		List<MeshFilter> meshFilters = new List<MeshFilter>();

		dollMeshes = gameObject.GetComponentsInChildren<MeshFilter>();

		foreach (MeshFilter mf in dollMeshes)
		{
			// Head children (the face objects) and the head shadow are left out so the costume
			// swap never overwrites them.
			if (mf.transform.parent.name != "Head" && mf.name != "HeadShadow")
				meshFilters.Add(mf);
		}

		dollMeshes = meshFilters.ToArray();

		// Runs after dollMeshes is filtered, because the costume swap depends on its count and
		// order.
		ApplyCostume();
	}

	/// <summary>
	/// Static events are subscribed here and removed in OnDisable. Clip arrays are handed to
	/// AudioManager here and again in Start, whenever an instance exists.
	/// </summary>
	void OnEnable()
	{
		StartScreen.onEasterEggHatched += BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode += BigHeadMode;
		GameManager.onGameStarted += GameStarted;
		GameManager.onStartCutScene += CutsceneStarted;
		if (AudioManager.instance != null)
		{
			AudioManager.instance.SetClipArray(myInfo.shortScreams, AudioManager.SoundType.ShortScream);
			AudioManager.instance.SetClipArray(myInfo.screams, AudioManager.SoundType.PlayerScream);
			AudioManager.instance.SetClipArray(myInfo.hurtSounds, AudioManager.SoundType.PlayerHurt);
		}
	}

	void Start()
	{
		// The ragdoll starts kinematic with collisions and interpolation off, so it simply rides
		// along with the vehicle.
		SetPhysicsState(true, myVehicle.rBody.velocity, false, false);

		// Bikes hand the pose to the vehicle's animator controller; an Airborne value of -1 is the
		// grounded end of the blend LateUpdate drives.
		if (myVehicle.isBike)
		{
			myAnimator.runtimeAnimatorController = myVehicle.vehicleInfo.characterAnimController;
			myAnimator.enabled = true;
			myAnimator.SetTrigger("Riding");
			leftArmIK.enabled = false;
			rightArmIK.enabled = false;
			SetCollisionState(false);
			myAnimator.SetFloat("Airborne", -1);
		}
		else
		{
			leftArmIK.enabled = true;
			rightArmIK.enabled = true;
		}

		if (AudioManager.instance != null)
		{
			AudioManager.instance.SetClipArray(myInfo.shortScreams, AudioManager.SoundType.ShortScream);
			AudioManager.instance.SetClipArray(myInfo.screams, AudioManager.SoundType.PlayerScream);
			AudioManager.instance.SetClipArray(myInfo.hurtSounds, AudioManager.SoundType.PlayerHurt);
		}

		// On a revive, distance continues from the saved total instead of restarting at zero.
		if (GameManager.reviving)
			startTravelledDistance = GameData.travelledDistance;
		else
			startTravelledDistance = 0;
	}

	void OnDisable()
	{
		StartScreen.onEasterEggHatched -= BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode -= BigHeadMode;
		GameManager.onGameStarted -= GameStarted;
		GameManager.onStartCutScene -= CutsceneStarted;
	}

	void CutsceneStarted()
	{}


	/// <summary>
	/// All four faces are hidden first because ChangeExpression only hides lastFace; this
	/// guarantees a single visible face.
	/// </summary>
	void GameStarted()
	{
		happyFace.SetActive(false);
		reliefFace.SetActive(false);
		shockFace.SetActive(false);
		winceFace.SetActive(false);

		ChangeExpression(FaceExpression.Shock);
		pelvis.transform.localPosition = Vector3.zero;

		if (myVehicle.isBike)
		{
			myAnimator.enabled = true;
			myAnimator.SetTrigger("Riding");
			leftArmIK.enabled = false;
			rightArmIK.enabled = false;
		}
		else
		{
			myAnimator.enabled = false;
			leftArmIK.enabled = true;
			rightArmIK.enabled = true;
		}

		// Distance counting restarts from the torso's position at game start.
		startPos = mainBody.transform.position;

		if (objectTrail != ObjectTrail.Trail.None)
			ObjectTrail.instance.Init(objectTrail);
	}

	public void BigHeadMode()
	{
		BigHeadMode(true);
	}


	/// <summary>
	/// Doubles the head scale; playAudio only controls the scream, the expression always switches
	/// to Shock.
	/// </summary>
	public void BigHeadMode(bool playAudio)
	{
		driversHead.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
		if (playAudio)
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, false, false, null);
		ChangeExpression(FaceExpression.Shock);
		bBigHead = true;
	}

	/// <summary>
	/// For a non-ghost, the costume index comes first from a queued replay, then from an active
	/// costume trial, then from the saved choice for this driver. A missing costume falls back to
	/// index 0 for driver 0, or else to index 1. Costume 0 on a vehicle with a locked driver uses
	/// that driver's prefab. The instance only supplies meshes and materials and is destroyed at
	/// once.
	/// </summary>
	public void ApplyCostume()
	{
		GameObject go;

		if (!bGhost)
		{
			int costumeIndex;

			if (BrakesReplayManager.bReplayNext)
				costumeIndex = BrakesReplayManager.currentReplay.costumeID;
			else if (CostumeTrialManager.CurrentTrialIndex != -1)
				costumeIndex = CostumeTrialManager.CurrentTrialIndex;
			else
				costumeIndex = GameData.GetCostume(myInfo.index);

			costume = CostumeInfoSet.instance.GetCostume(costumeIndex);
			if (costume == null)
				costume = CostumeInfoSet.instance.GetCostume(myInfo.index == 0 ? 0 : 1);

			VehicleInfo vehicleInfo = VehicleInfoSet.instance.data[GameData.GetVehicle()];
			go = Instantiate(costumeIndex == 0 && vehicleInfo.HasLockedDriver() ? vehicleInfo.LoadLockedDriverPrefab() : costume.LoadPrefab());
		}
		else
		{
			costume = CostumeInfoSet.instance.GetCostume(0);
			go = Instantiate(Resources.Load<GameObject>(Global.ResourceRoot + "/Ghosts/GhostBlue_M"));
		}

		MeshFilter[] costumeMeshes = go.GetComponentsInChildren<MeshFilter>();

		// On a mesh count mismatch the doll keeps its current look, and crashEffect and
		// objectTrail stay unchanged.
		if (costumeMeshes.Length != dollMeshes.Length)
		{
			Destroy(go);
			return;
		}

		for (int i = 0; i < costumeMeshes.Length; i++)
		{
			// Pairing is purely by index, so both hierarchies must list their meshes in the same
			// order.
			dollMeshes[i].mesh = costumeMeshes[i].mesh;
			dollMeshes[i].GetComponent<MeshRenderer>().material = costumeMeshes[i].GetComponent<MeshRenderer>().material;
		}

		Destroy(go);
		crashEffect = costume.specialAbility;
		objectTrail = costume.objectTrail;
	}

	/// <summary>
	/// The case for None only hides the current face, and lastFace keeps pointing at it. Wince also
	/// sets the time at which LateUpdate ends it.
	/// </summary>
	public void ChangeExpression(FaceExpression expression)
	{
		lastFace.SetActive(false);

		switch (expression)
		{
			case FaceExpression.Happy:
				happyFace.SetActive(true);
				lastFace = happyFace;
				break;
			case FaceExpression.Relief:
				reliefFace.SetActive(true);
				lastFace = reliefFace;
				break;
			case FaceExpression.Shock:
				shockFace.SetActive(true);
				lastFace = shockFace;
				break;
			case FaceExpression.Wince:
				winceFace.SetActive(true);
				lastFace = winceFace;
				endWinceTime = Time.time + winceDuration;
				break;
		}

		currentExpresion = expression;
	}

	/// <summary>
	/// Applies the same settings to every limb; passing the vehicle's velocity keeps limbs moving
	/// with it when they turn dynamic.
	/// </summary>
	public void SetPhysicsState(bool kinematic, Vector3 velocity, bool collision, bool interpolate = true)
	{
		foreach (Rigidbody oneLimbRigidbody in limbs)
		{
			if (interpolate)
				oneLimbRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			else
				oneLimbRigidbody.interpolation = RigidbodyInterpolation.None;

			oneLimbRigidbody.detectCollisions = collision;
			oneLimbRigidbody.velocity = velocity;
			oneLimbRigidbody.isKinematic = kinematic;
		}
	}

	/// <summary>
	/// The torso velocity is (ejectVector + lastvelocity) * ejectForce, with ejectForce times 1.15
	/// on bikes. With ejectVector (0,1,0), lastvelocity (0,0,2) and ejectForce 15, a car gives
	/// (0,15,30) and a bike (0,17.25,34.5). The other limbs keep the vehicle rigidbody's velocity.
	/// </summary>
	public void Eject(bool useEjectVector = true)
	{
		ejected = true;

		myAnimator.enabled = false;
		leftArmIK.enabled = false;
		rightArmIK.enabled = false;

		// With IK and animator off, the hands are set to fixed open angles.
		leftHand.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
		rightHand.localEulerAngles = new Vector3(0.0f, 0.0f, 270.0f);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, true, true, driversHead.gameObject.transform);

		// Detaching is left to LateUpdate; the flag stays set, so it unparents again every frame
		// after this.
		unparentNextFrame = true;

		// The crash effect fires for the player, and for a ghost only when not challenging a
		// replay.
		if (crashEffect != CrashEffect.Effect.None && (!bGhost || !BrakesReplayManager.ChallengingReplay()))
		{
			CrashEffect.Activate(crashEffect);
		}

		if (!bGhost)
		{
			// Limbs become dynamic with collisions off; DelayCollision turns collisions back on.
			SetPhysicsState(false, myVehicle.rBody.velocity, false);

			if (!myVehicle.isBike)
				mainBody.velocity = (useEjectVector ? (ejectVector + myVehicle.lastvelocity) * ejectForce : myVehicle.lastvelocity);
			else
				mainBody.velocity = (useEjectVector ? (ejectVector + myVehicle.lastvelocity) * (ejectForce * 1.15f) : myVehicle.lastvelocity);

			mainBody.AddTorque(mainBody.transform.right * bodyPitchForce, ForceMode.Impulse);

			ejectedPos = mainBody.transform.position;

			StartCoroutine(DelayCollision(useEjectVector));
		}
		else
		{
			// A ghost ragdoll starts from zero velocity, with no launch or spin.
			SetPhysicsState(false, Vector3.zero, false);
			ejectedPos = mainBody.transform.position;
			ejected = true;
			StartCoroutine(DelayCollision(useEjectVector));
		}
		ChangeExpression(FaceExpression.Shock);
	}

	void SetCollisionState(bool state)
	{
		foreach (Rigidbody oneLimbRigidbody in limbs)
		{
			oneLimbRigidbody.detectCollisions = state;
		}
	}

	/// <summary>
	/// The windscreen collider is turned off only when the eject vector is used, letting the body
	/// fly through. Each yield of 0 waits one frame, so the default waits 5 frames.
	/// </summary>
	IEnumerator DelayCollision(bool disableWindscreenCollision)
	{
		if (disableWindscreenCollision && myVehicle.windscreenCollider != null)
			myVehicle.windscreenCollider.SetActive(false);

		for (int i = 0; i < frameYields; i++)
			yield return 0;

		SetCollisionState(true);
	}

	/// <summary>
	/// Checks only the torso. Every call that passes raises both events, so repeated calls raise
	/// them repeatedly.
	/// </summary>
	public bool TorsoAtRest()
	{
		if (mainBody.velocity.sqrMagnitude > restMag * restMag)
			return false;

		if (OnBecameRested != null)
			OnBecameRested();

		if (OnBecameRestedForGhost != null)
			OnBecameRestedForGhost();

		rested = true;

		return true;
	}


	/// <summary>
	/// True only if every limb is under the threshold, so an empty limbs array counts as at rest.
	/// </summary>
	public bool BodyAtRest()
	{
		foreach (Rigidbody oneLimbRigidbody in limbs)
		{
			if (oneLimbRigidbody.velocity.sqrMagnitude > restMag * restMag)
				return false;
		}

		return true;
	}


	float rollChangeTime;
	bool rollingLeft;
	public float minRollDirectionDuration = 1;
	public float maxRollDirectionDuration = 4;

	/// <summary>
	/// A rollChangeTime of 0 means unset: the first call only schedules the switch. After that, the
	/// roll direction flips every 1–4 seconds with the defaults, each flip with a hurt sound and a
	/// wince.
	/// </summary>
	void RollAround()
	{
		if (rollChangeTime == 0)
			rollChangeTime = Time.time + UnityEngine.Random.Range(minRollDirectionDuration, maxRollDirectionDuration);
		else if (Time.time > rollChangeTime)
		{
			rollingLeft = !rollingLeft;
			rollChangeTime = Time.time + UnityEngine.Random.Range(minRollDirectionDuration, maxRollDirectionDuration);

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerHurt, true, true, driversHead.transform);

			ChangeExpression(FaceExpression.Wince);
		}

		if (rollingLeft)
		{
			pelvis.AddTorque(pelvis.transform.up * bodyRollForce, ForceMode.Force);
			mainBody.AddTorque(mainBody.transform.up * bodyRollForce, ForceMode.Force);
		}
		else
		{
			pelvis.AddTorque(pelvis.transform.up * -bodyRollForce, ForceMode.Force);
			mainBody.AddTorque(mainBody.transform.up * -bodyRollForce, ForceMode.Force);
		}
	}

	/// <summary>
	/// The push is along world x, scaled by forward speed: z speed 10 and tilt 0.5 give 200 on the
	/// torso. Inside a hamster ball the same input gives 2.5 on the ball.
	/// </summary>
	void RagdollSteer()
	{
		var hamsterBall = mainBody.GetComponentInParent<HamsterBall>();

		if (hamsterBall == null)
			mainBody.AddForce(mainBody.velocity.z * InputManager.tiltInput * afterTouchForce, 0, 0, ForceMode.Force);
		else
			hamsterBall.ballRB.AddForce(hamsterBall.ballRB.velocity.z * InputManager.tiltInput * afterTouchForceHamsterBall, 0, 0, ForceMode.Force);
	}

	/// <summary>
	/// Runs once, guarded by starsCreated. The player, unlike a ghost, also raises
	/// onStopRecordingGhost, and game over is queued only when the HUD shows Crashed or Screenshot.
	/// </summary>
	public void CreateDizzyStars()
	{
		if (!starsCreated)
		{
			GameObject stars = Instantiate(dizzyStars, driversHead.transform.position, Quaternion.identity);
			stars.GetComponent<DizzyStars>().head = dizzyStarsPos;

			ChangeExpression(FaceExpression.Relief);
			starsCreated = true;

			if (!bGhost && onStopRecordingGhost != null)
				onStopRecordingGhost();

			HUDManager.Screen currentScreen = HUDManager.instance.GetCurrentScreen();
			if (currentScreen == HUDManager.Screen.Crashed || currentScreen == HUDManager.Screen.Screenshot)
				HUDManager.instance.ShowDelayedGameOverScreen();
		}
	}

	bool unparentNextFrame;
	float startTravelledDistance;

	void LateUpdate()
	{
		if (unparentNextFrame)
			transform.SetParent(null, true);

		// A wince falls back to Relief once stars exist, or to Shock before that.
		if (currentExpresion == FaceExpression.Wince && Time.time > endWinceTime)
			ChangeExpression(starsCreated ? FaceExpression.Relief : FaceExpression.Shock);

		var torsoPos = mainBody.transform.position;

		if (!bGhost)
			GameData.travelledDistance = startTravelledDistance + (torsoPos.z - startPos.z);

		if (ejected)
		{
			if (!bGhost)
			{
				GameData.thrownDistance = torsoPos.z - ejectedPos.z;
				// thrownDistance is recomputed every frame, while thrownHeight keeps the highest
				// rise seen.
				GameData.thrownHeight = Mathf.Max(GameData.thrownHeight, torsoPos.y - ejectedPos.y);
			}
			if (!bGhost)
			{
				if (!rested)
					TorsoAtRest();
				// The return skips the steering, ground checks and everything below for this
				// frame.
				if (rested) //player stop flying in the air
				{
					if (OnBecameRested == null)
						CreateDizzyStars();
					else
						rested = false;
					return;
				}
				else
				{
					// While flying, a rammed driver tumbles about its right axis and any other
					// spins about its up axis.
					mainBody.AddTorque((wasRammed ? -mainBody.transform.right : mainBody.transform.up) * 100, ForceMode.Force);
					RagdollSteer();
				}

				if (Physics.Raycast(mainBody.position, Vector3.down, out hit))
				{
					// More than 25 units above the ground, the torso is pulled down with an extra
					// 1000 force each frame.
					if (hit.distance > 25)
						mainBody.AddForce(Vector3.down * 1000);
				}
				else
				{
					// With no ground below, the body is lifted 1.5 units, given velocity (x, 5, 5)
					// and collisions back on; with a crash effect, it also counts as rested.
					pelvis.transform.position += new Vector3(0, 1.5f, 0);
					SetPhysicsState(false, new Vector3(pelvis.velocity.x, 5, 5), true);

					if (crashEffect != CrashEffect.Effect.None)
						rested = true;
				}

				//fix ragdoll outside platform
				float dir = -Mathf.Sign(mainBody.position.x);
				if (!Physics.Raycast(mainBody.position, Vector3.down, out hit))
				{
					mainBody.position += new Vector3(dir * 10, 0, 0);
					SetPhysicsState(false, new Vector3(pelvis.velocity.x, 5, 5), true);
				}

			}
		}
		else //not ejected but in cockpit, copy the rotation of the body (except, pitch)
		{
			// The cockpit camera gets a neutral pose: the bike blend values are reset, or the
			// torso goes back to its start angle.
			if (CameraManager.instance == null)
				return;

			if (CameraManager.instance.cockpit)
			{
				if (myVehicle.isBike)
				{
					myAnimator.SetFloat("RiderPosition", 0);
					myAnimator.SetFloat("Airborne", -1);
				}
				else
				{
					mainBody.transform.localEulerAngles = startBodyAngle;
				}
			}
			else
			{
				if (myVehicle.isBike)
				{
					if (myVehicle.lastInputvalue < 0)
					{
						// With the blend rate of 10 at 60 fps, each frame moves about 0.167 of the
						// remaining gap toward ±1; returning to 0 uses half that rate.
						currentRiderBlendValue = Mathf.Lerp(currentRiderBlendValue, -1, Time.deltaTime * 10);
					}
					else if (myVehicle.lastInputvalue > 0)
					{
						currentRiderBlendValue = Mathf.Lerp(currentRiderBlendValue, 1, Time.deltaTime * 10);
					}
					else
					{
						currentRiderBlendValue = Mathf.Lerp(currentRiderBlendValue, 0, Time.deltaTime * 5);
					}

					myAnimator.SetFloat("RiderPosition", currentRiderBlendValue);
					if (myVehicle.airborne)
					{
						currentRiderAirborneBlendValue = Mathf.Lerp(currentRiderAirborneBlendValue, 1, Time.deltaTime * 5);
					}
					else
					{
						currentRiderAirborneBlendValue = Mathf.Lerp(currentRiderAirborneBlendValue, -1, Time.deltaTime * 5);
					}

					myAnimator.SetFloat("Airborne", currentRiderAirborneBlendValue);
				}
				else
				{
					// Vehicle yaw becomes body roll, clamped to [0, max] or [360 − max, 360). With
					// max 30, a yaw of 50 becomes 30, 300 becomes 330 and 350 stays.
					float headRot = myVehicle.rBody.transform.eulerAngles.y;
					if (headRot < 180)
					{
						if (headRot > maxBodyLeanAngle)
							headRot = maxBodyLeanAngle;
					}
					else if (headRot < (360 - maxBodyLeanAngle))
						headRot = 360 - maxBodyLeanAngle;
					mainBody.transform.localEulerAngles = new Vector3(mainBody.transform.localEulerAngles.x, mainBody.transform.localEulerAngles.y, headRot);

					if (GameManager.gameStarted)
					{
						// A vehicle pitch below the stored head pitch is added to it, otherwise
						// the head keeps its base pitch. With base 10, a pitch of 5 gives 15 and a
						// pitch of 20 gives 10.
						float headForwardRot = myVehicle.rBody.transform.eulerAngles.x;

						if (headForwardRot < headPitchAngle)
							headForwardRot = headPitchAngle + myVehicle.rBody.transform.eulerAngles.x;
						else
							headForwardRot = headPitchAngle;

						driversHead.transform.localEulerAngles = new Vector3(headForwardRot, mainBody.transform.localEulerAngles.y, headRot);
					}
				}
			}
		}
	}

    public void AddCrashEffect(string effectName, bool activateNow)
	{
		// Enum.Parse throws on a name that is not a CrashEffect.Effect member. The icon always
		// shows, but the effect activates only if asked to and before dizzy stars appear.
		crashEffect = (CrashEffect.Effect)System.Enum.Parse(typeof(CrashEffect.Effect), effectName);
		CommonScreen.instance.EnableCrashEffectIcon(crashEffect);
		if (activateNow)
			if (!starsCreated)
				CrashEffect.Activate(crashEffect);
	}
}
