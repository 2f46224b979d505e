/*
 * Runs the driver's ragdoll body. Awake caches bones, limb rigidbodies, face objects and leg
 * meshes, builds the list of body meshes a costume may replace, and applies the first costume.
 * GameStarted poses the driver either with the animator (bikes) or with arm IK (other vehicles).
 * Eject switches the limbs to physics with collisions off and launches the main body. It then
 * starts DelayCollision, which turns limb collisions back on after frameYields frames.
 * ChangeExpression keeps a single face object visible by tracking the last one shown.
 */
using System;
using UnityEngine;
using System.Collections;

public class PlayableDriver : MonoBehaviour
{
	[SerializeField]
	public CostumeItemInfo[] costumes;
	public DriverInfo myInfo;

	[NonSerialized]
	public Vehicle myVehicle;
	[NonSerialized]
	public ArmIK leftArmIK, rightArmIK;
	[NonSerialized]
	public Rigidbody pelvis, mainBody;
	[NonSerialized]
	public bool rested = false;
	[NonSerialized]
	public bool starsCreated;
	[NonSerialized]
    public bool cliffed = false;
	[NonSerialized]
    public MeshFilter upperLegLeft,lowerLegLeft, footLeft, upperLegRight, lowerLegRight, footRight;
	
	public CostumeItemInfo costume;

	public MeshRenderer driversHead;
	public GameObject dizzyStars;
	public Transform dizzyStarsPos;
	
    public Vector3 ejectVector;
	public bool wasRammed;

    public float maxBodyLeanAngle = 30f;
    public float restMag = 0.05f;
    public float bodyPitchForce = 15f;
    public float ejectForce = 15f;
    public float bodyRollForce = 10000f;
	private const float afterTouchForce = 40f;
	private const float afterTouchForceHamsterBall = 0.5f;

	private Transform leftHand, rightHand;
	private Vector3 startPos;
	private Vector3 ejectedPos = Vector3.zero;
	private bool ejected = false;
	public Rigidbody[] limbs;
    private float headPitchAngle;
	private Vector3 startBodyAngle;

    public FaceExpression currentExpresion = FaceExpression.Happy;
    public enum FaceExpression
    {
        None,
        Happy,
        Shock,
        Wince,
		Relief
    }

    private GameObject happyFace, shockFace, winceFace, reliefFace;
    private float winceDuration = 0.25f, endWinceTime;

    private GameObject lastFace;
    private GameObject lastCostume;

    private MeshFilter[] dollMeshes;
	private Animator myAnimator;
    private float currentRiderBlendValue;
    private float currentRiderAirborneBlendValue;
    
	[NonSerialized]
	public bool bGhost = false;
	//大头
	[NonSerialized]
	public bool bBigHead = false;
	bool unparentNextFrame = false;
	//车辆起点时的路程数
	float startTravelledDistance = 0.0f;
	public static event Action onStopRecordingGhost;
    private void Awake()
    {
	    // The head shadow reuses the head's mesh, so whatever mesh the head has at this point also
	    // appears on the shadow.
	    transform.Find("Pelvis/MiddleSpine/HeadShadow").GetComponent<MeshFilter>().mesh =
		    transform.Find("Pelvis/MiddleSpine/Head").GetComponent<MeshFilter>().mesh;
	    myAnimator = GetComponent<Animator>();

        Transform parent = transform;
        // Every Rigidbody under the driver counts as a limb, including pelvis and main body.
        // SetPhysicsState and SetCollisionState loop over this array.
        limbs = GetComponentsInChildren<Rigidbody>();
        pelvis = transform.Find("Pelvis").GetComponent<Rigidbody>();
		mainBody = transform.Find("Pelvis/MiddleSpine").GetComponent<Rigidbody>();
        headPitchAngle = driversHead.transform.localEulerAngles.x;
		startBodyAngle = mainBody.transform.localEulerAngles;
		startPos = mainBody.transform.position;
		dizzyStarsPos = driversHead.transform.Find("DizzyStarsPos");

        leftHand = parent.Find("Pelvis/MiddleSpine/UpperArmLeft/LowerArmLeft/HandLeft");
        rightHand = parent.Find("Pelvis/MiddleSpine/UpperArmRight/LowerArmRight/HandRight");
        leftArmIK = parent.Find("Pelvis/MiddleSpine/UpperArmLeft").GetComponent<ArmIK>();
        rightArmIK = parent.Find("Pelvis/MiddleSpine/UpperArmRight").GetComponent<ArmIK>();
        myVehicle = parent.GetComponentInParent<Vehicle>();

        Transform head = driversHead.transform;
        happyFace = head.Find("Face_Happy").gameObject;
        lastFace = happyFace;

        shockFace = head.Find("Face_Shock").gameObject;

        winceFace = head.Find("Face_Wince").gameObject;
        reliefFace = head.Find("Face_Relief").gameObject;
        
        upperLegLeft = transform.Find("Pelvis/UpperLegLeft").GetComponent<MeshFilter>();
        lowerLegLeft = transform.Find("Pelvis/UpperLegLeft/LowerLegLeft").GetComponent<MeshFilter>();
        footLeft = transform.Find("Pelvis/UpperLegLeft/LowerLegLeft/FootLeft").GetComponent<MeshFilter>();

        upperLegRight = transform.Find("Pelvis/UpperLegRight").GetComponent<MeshFilter>();
        lowerLegRight = transform.Find("Pelvis/UpperLegRight/LowerLegRight").GetComponent<MeshFilter>();
        footRight = transform.Find("Pelvis/UpperLegRight/LowerLegRight/FootRight").GetComponent<MeshFilter>();
        //20201013设置大头为假
        bBigHead = false;

        var dollMeshesTemp = new System.Collections.Generic.List<MeshFilter>();
	    dollMeshes = gameObject.GetComponentsInChildren<MeshFilter> ();
	    for(int i = 0; i < dollMeshes.Length; i++){
		    // Leaves out meshes whose parent is named Head (the face objects) and the HeadShadow
		    // mesh. The remaining order must line up index for index with the costume prefab's
		    // meshes.
		    if(dollMeshes[i].transform.parent.name != "Head"&&dollMeshes[i].name!= "HeadShadow"){
				dollMeshesTemp.Add(dollMeshes[i]);
            }
	    }
	    dollMeshes = dollMeshesTemp.ToArray();

	    ApplyCostume ();
    }

    private void GameStarted()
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

		startPos = mainBody.transform.position;
    }

    public void ApplyCostume()
    {
	    // Always takes costumes[0]. An empty array throws here, and because Awake calls this,
	    // setup of the driver fails.
	    costume = costumes[0];
        GameObject newCostume = Instantiate(costume.LoadPrefab());
        MeshFilter[] meshes = newCostume.GetComponentsInChildren<MeshFilter>();
	    // If the mesh counts differ, the costume copy is destroyed and the doll keeps its current
	    // meshes and materials.
	    if (meshes.Length != dollMeshes.Length)
	    {
		    Destroy(newCostume);
		    return;
	    }
	    for (int i = 0; i < meshes.Length; i++)
	    {
		    // Meshes are paired purely by position in the two GetComponentsInChildren results, so
		    // both hierarchies must list their parts in the same order.
		    dollMeshes[i].mesh = meshes[i].mesh;
		    dollMeshes[i].GetComponent<MeshRenderer>().material = meshes[i].GetComponent<MeshRenderer>().material;
	    }
	    Destroy(newCostume);
    }
    public void ChangeExpression(FaceExpression expression)
    {
        // The previous face is hidden first. Passing None matches no case, which leaves every face
        // hidden while lastFace still points to the one just hidden.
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
                // Sets the wince end time a quarter second ahead: at Time.time 10 it becomes
                // 10.25.
                endWinceTime = Time.time + winceDuration;
                break;
        }
        currentExpresion = expression;
    }

    /// <summary>
    /// Number of frames that limb collisions stay off after an ejection.
    /// </summary>
    int frameYields = 5;
    public void Eject(bool useEjectVector = true)
    {
        ejected = true;
        myAnimator.enabled = false;
        leftArmIK.enabled = false;
        rightArmIK.enabled = false;

        leftHand.localEulerAngles = new Vector3(0, 0, 90);
        rightHand.localEulerAngles = new Vector3(0, 0, 270);
        
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, true, true, driversHead.gameObject.transform);

        // All limbs turn non-kinematic, take the vehicle's velocity and stop detecting collisions
        // until DelayCollision runs.
        SetPhysicsState(false, myVehicle.rBody.velocity, false);
        if (myVehicle.isBike)
        {
	        // The vehicle's last velocity is added before scaling, so it is multiplied too. With
	        // ejectVector (0,1,0), lastvelocity (0,0,10) and ejectForce 15, a bike uses factor
	        // 17.25 and gets (0,17.25,172.5), while a car gets (0,15,150). Without the eject
	        // vector the body just keeps lastvelocity.
	        mainBody.velocity = useEjectVector ? (ejectVector + myVehicle.lastvelocity) * (ejectForce * 1.15f) : myVehicle.lastvelocity;
        }
        else
        {
			mainBody.velocity = useEjectVector ? (ejectVector + myVehicle.lastvelocity) * ejectForce : myVehicle.lastvelocity;
        }

        // Impulse torque around the body's own right axis pitches the driver as they fly off.
        mainBody.AddTorque(mainBody.transform.right * bodyPitchForce, ForceMode.Impulse);
        ejectedPos = mainBody.transform.position;

        StartCoroutine(DelayCollision(useEjectVector));
        
        ChangeExpression(FaceExpression.Shock);

    }

    IEnumerator DelayCollision(bool disableWindscreenCollision)
    {
	    // The windscreen collider is switched off only for ejections that use the eject vector.
	    if (disableWindscreenCollision && myVehicle.windscreenCollider != null)
	    {
		    myVehicle.windscreenCollider.SetActive(false);
	    }
		for (int i = 0; i < frameYields; i++)
	    {
		    // Each yield return 0 waits one frame, so with frameYields at 5 collisions resume on
		    // the fifth frame after Eject.
		    yield return 0;
	    }
		SetCollisionState(true);
	}

	void SetCollisionState(bool state)
	{
		int count = limbs.Length;
		for (int i = 0; i < count; i++)
		{
			limbs[i].detectCollisions = state;
		}
	}

	/// <summary>
	/// Every limb gets the same velocity, collision flag and kinematic state. The interpolation
	/// setting is applied before the kinematic flag.
	/// </summary>
	public void SetPhysicsState(bool kinematic, Vector3 velocity, bool collision, bool interpolate = true)
	{
		foreach (Rigidbody limb in limbs)
		{
			if (interpolate)
                limb.interpolation = RigidbodyInterpolation.Interpolate;
			else
                limb.interpolation = RigidbodyInterpolation.None;
            limb.detectCollisions = collision;
			limb.velocity = velocity;
			limb.isKinematic = kinematic;
		}
	}
}
