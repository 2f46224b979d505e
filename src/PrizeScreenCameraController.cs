/*
 * Runs a three-crate prize pick. Init fills each crate with a randomly drawn, hidden car or
 * costume, then Update waits for a gamepad or touch choice and sets selectedPrizeIndex. That
 * choice starts PrizeOpeningSequece, which opens the picked crate first and the others after
 * delays. Alongside it, DelayEffects fires onPrizeRevealed, places the effects and chains into
 * FocusOnPrize to zoom the camera onto the winner. Animation events call Prize_0N_Revealed to
 * unhide each prize's meshes, and the focusing and sequenceComplete flags decide how
 * CalculateOrthoSize and SetPrizePositions react when GameManager reports an orientation change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Prize screen with three crates: the player picks one, all open in turn with the picked one first,
/// then the camera zooms onto the revealed car or costume and follows orientation changes.
/// </summary>
public class PrizeScreenCameraController : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake to the most recently woken instance.
    /// </summary>
    public static PrizeScreenCameraController instance;
    /// <summary>
    /// Sets every per-crate array size and the child-name lookups in Awake; prizeScalers is fixed
    /// at three entries, and the staggered opening order is used only when this equals 3.
    /// </summary>
    public static int PRIZE_COUNT = 3;

    // Members
    public float transitionTime = 1f;
    /// <summary>
    /// The defaults open the crates at 0, 5 and 5.5 seconds after the pick.
    /// </summary>
    public float secondCrateDelay = 5f;
    public float thirdCrateDelay = 0.5f;
    public float focusDelay = 1f;
    /// <summary>
    /// Counted from the pick: onPrizeRevealed and the effects come at FXDelay (3.5 s), then the
    /// camera focus starts focusDelay later (4.5 s) and lasts transitionTime.
    /// </summary>
    public float FXDelay = 3.5f;

    // Ortho Width
    private float orthoStartBase = 26.0f;
    /// <summary>
    /// Portrait only: the start width is orthoStartBase plus a Lerp between these two by aspect
    /// ratio, and Mathf.Lerp clamps the ratio to 0..1.
    /// </summary>
    public float orthoStartMin;
    public float orthoStartMax;
    public float orthographicStartBaseWidth = 1.0f;
    /// <summary>
    /// Recomputed by CalculateOrthoSize; FocusOnPrize blends the camera's orthographic size from
    /// startOrthoSize to endOrthoSize.
    /// </summary>
    public float startOrthoSize = 1.0f;
    public float endOrthoSize = 1.0f;
    public float minEndOrthoSize = 4.5f; // Min end ortho size for cars
    public float orthographicEndBaseWidth = 7.5f;
    

    // Costumes (portrait)
    public float minEndOrthoSizeCostumePortrait = 2.25f; // Min end ortho size for costumes in portrait
    public float orthoEndWidthCostumePortrait = 2.25f; // Different value to match the landscape screen for the viewport
    /// <summary>
    /// Added to the focus target for costumes only, picked by the orientation at the moment
    /// FocusOnPrize begins.
    /// </summary>
    private Vector3 camOffsetPortrait = new Vector3(0.0f, 1.0f, 0.0f);

    // Costumes (landscape)
    public float minEndOrthoSizeCostumeLandscape = 3.5f; // Min end ortho size for costumes in landscape
    public float orthoEndWidthCostumeLandscape = 3.5f; // Different value to match the portrait screen for the viewport
    private Vector3 camOffsetLandscape = new Vector3(0.0f, 0.75f, 0.0f);

    /// <summary>
    /// Maps normalized focus time 0..1 to the blend factor used for camera position, orthographic
    /// size and shrinking the unpicked prizes.
    /// </summary>
    public AnimationCurve transitionCurve;
    /// <summary>
    /// Layers the touch selection raycast in Update can hit.
    /// </summary>
    public LayerMask buttonMask;

    /// <summary>
    /// One entry per crate, allocated in Awake and filled by CreatePrizes with the drawn prize's
    /// index, type and MeshRenderers.
    /// </summary>
    public PrizeInfo[] prizeInfo; // For storing meshes on the prizes

    [SerializeField]
    private List<PrizeInfo> availablePrizes; // Prizes left to be picked (either cars or costumes)

    // UI Prize
    private GameObject currentUIPrize; // Prize displayed in the UI
    private GameObject currentUIVehicleRoot;

    // Members (prefab transforms)
    [SerializeField]
    private Transform[] LS_Pos;
    [SerializeField]
    private Transform[] PT_Pos;
    [SerializeField]
    private Transform[] prizeRoot;
    [SerializeField]
    private Animator[] prizeAnimator;
    [SerializeField]
    private Transform[] prizeOffset;
    [SerializeField]
    private Transform[] crateRoot;
    [System.NonSerialized]
    public int selectedPrizeIndex = -1;

    private Transform cameraXForm;
    private Camera cam;

    private GameObject audioSource;

    private Transform effects;

    private bool selectingEnabled;
    /// <summary>
    /// Set once the focus finishes; afterwards orientation changes snap the camera to endOrthoSize
    /// and keep it parented to the winner's offset transform.
    /// </summary>
    private bool sequenceComplete;

    /// <summary>
    /// True only while FocusOnPrize is blending; it stops CalculateOrthoSize from overwriting the
    /// animated size and keeps SetPrizePositions from reparenting the camera mid-move.
    /// </summary>
    private bool focusing;

    private bool prizeIsCar;

    int gamepadSelectedPrize = 1; // Used when gamepad is selected (to select the prize that's scaled up)
    bool gamepadActionNotHeldDownOnStart = true; // Bool to prevent the action button from triggering a prize selection when the screen shows up - when its already held down
    bool gamepadRepeatedInputBlocker; // Prevents player from scrolling left and right by holding down button

    Vector2 touchPos;
    
    /// <summary>
    /// Current uniform scale per crate, eased each FixedUpdate toward 1, or toward 1.1 and 0.9 for
    /// gamepad highlighting.
    /// </summary>
    private float[] prizeScalers = new float[3];

    /// <summary>
    /// The winning prize root; Update compares its facing with world forward to retrigger the
    /// costume jump.
    /// </summary>
    private Transform winningRoot;
    /// <summary>
    /// Latches after a jump trigger so it fires once per pass beyond 165 degrees.
    /// </summary>
    private bool playJumpBuffer = false;

    private void Awake()
    {
        instance = this;

        LS_Pos = new Transform[PRIZE_COUNT];
        PT_Pos = new Transform[PRIZE_COUNT];
        prizeRoot = new Transform[PRIZE_COUNT];
        prizeAnimator = new Animator[PRIZE_COUNT];
        prizeOffset = new Transform[PRIZE_COUNT];
        crateRoot = new Transform[PRIZE_COUNT];

        Transform myTransform = transform;

        // Children are found by name, e.g. i = 0 looks up LS_Pos_01, PT_Pos_01, PrizeRoot_01 and
        // Prize_01_xForm; each PrizeRoot needs a CarCrate child holding an Animator.
        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            LS_Pos[i] = myTransform.Find("LS_Pos_0" + (i+1));
            PT_Pos[i] = myTransform.Find("PT_Pos_0" + (i + 1));
            prizeRoot[i] = myTransform.Find("PrizeRoot_0" + (i + 1));

            crateRoot[i] = prizeRoot[i].gameObject.transform.Find("CarCrate");
            prizeAnimator[i] = crateRoot[i].GetComponent<Animator>();
            prizeOffset[i] = myTransform.Find("Prize_0" + (i + 1) + "_xForm");
        }

        effects = myTransform.Find("FX");

        // Get audio
        audioSource = myTransform.Find("Audio").gameObject;

        // Init Camera
        myTransform = transform.Find("CamRoot");
        cameraXForm = myTransform.Find("Camera");
        cam = cameraXForm.GetComponent<Camera>();

        // CalculateOrthoSize reads GameManager.instance, so GameManager must already be set up
        // when this object wakes.
        CalculateOrthoSize();

        // Empty entries so CreatePrizes can assign fields by index.
        prizeInfo = new PrizeInfo[PRIZE_COUNT];
        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            prizeInfo[i] = new PrizeInfo();
        }        
    }

    /// <summary>
    /// Must run after Awake; prepares the crates for the prize type and draws the prizes. With
    /// onlyGetReward, crate 0 is chosen at once and the opening sequence starts without waiting for
    /// input.
    /// </summary>
    public void Init(bool isCar, bool onlyGetReward = false)
    {
        selectingEnabled = true;

        prizeIsCar = isCar;

        // Crate shader resets on each scene switch, need to set it again
        if (!prizeIsCar)
        {
            // The costume crate resource supplies replacement meshes: its first MeshFilter goes to
            // every Floor and its second to every Roof, so the resource's child order matters.
            GameObject tempCrate = (GameObject)Instantiate(Resources.Load(Global.ResourceRoot + "/Costumes/CostumeCrate"));
            MeshFilter[] crateParts = tempCrate.GetComponentsInChildren<MeshFilter>();

            for (int i = 0; i < PrizeScreenCameraController.PRIZE_COUNT; i++)
            {
                crateRoot[i].Find("Floor").GetComponent<MeshFilter>().sharedMesh  = crateParts[0].mesh;
                crateRoot[i].Find("CraneAnchor/Roof").GetComponent<MeshFilter>().sharedMesh = crateParts[1].mesh;

                // Increase clickable collider for the crate
                var col = crateRoot[i].parent.Find("TouchCollider").GetComponent<BoxCollider>();
                // A 4-unit box centred at (-2, -0.5, 0) in the collider's local space widens the
                // area the selection raycast can strike.
                col.size = new Vector3(4, 4, 4);
                col.center = new Vector3(-2, -0.5f, 0f);
            }

            // Only its meshes were needed, so the temporary instance is removed.
            Destroy(tempCrate);
        }

        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            crateRoot[i].gameObject.SetActive(true);
        }

        // Needs prizeIsCar set above, since CreatePrizeList and CreatePrizes branch on it.
        CreatePrizes();

        // Used simply to load prize roots in memory when the timed crate would be selected, for a later use
        if (onlyGetReward)
        {
            // Crate 0 becomes the winner, so the opening order is 0, 1, 2.
            selectedPrizeIndex = 0;
            StartCoroutine(PrizeOpeningSequece());

            if (onPrizeSelected != null)
            {
                onPrizeSelected();
            }
        }
    }

    private void OnEnable()
    {
        // Resets pick, camera and gamepad state each time the screen is shown.
        selectedPrizeIndex = -1;
        sequenceComplete = false;
        focusing = false;

        gamepadSelectedPrize = 1;
        gamepadActionNotHeldDownOnStart = true;
        // Starts blocked, so a stick or d-pad already pushed when the screen opens cannot move the
        // highlight until it returns under the 0.25 dead zone.
        gamepadRepeatedInputBlocker = true;

        prizeScalers[0] = 1f;
        prizeScalers[1] = 1f;
        prizeScalers[2] = 1f;

        // Paired with the unsubscribe in OnDisable; the immediate call applies the current
        // orientation.
        GameManager.onOrientationChanged += UpdateOrientation;
        UpdateOrientation();
    }

    public static System.Action onPrizeRevealed;
    public static System.Action onPrizeSelected;

    /// <summary>
    /// Recomputes camera sizes and reattaches the crates to the orientation's anchors; FocusOnPrize
    /// also calls it every frame.
    /// </summary>
    private void UpdateOrientation()
    {
        CalculateOrthoSize();
        SetPrizePositions();

        if (!prizeIsCar && sequenceComplete && !focusing)
        {
            // Only LandscapeLeft counts as landscape; for costumes after the focus, the camera
            // gets a fixed local height of 0.7 there or 0.93 otherwise.
            cameraXForm.localPosition = GameManager.instance.orientation == ScreenOrientation.LandscapeLeft ? 
                new Vector3(0f, 0.7f, 0f) : new Vector3(0f, 0.93f, 0f);
        }
    }

    /// <summary>
    /// Derives start and end sizes from screen aspect. At landscape 1920x1080 (aspect 1.778) the
    /// start is 26 / 1.778 / 2 ≈ 7.31, and the car end is 7.5 / 1.778 / 2 ≈ 2.11, raised to the 4.5
    /// minimum. At portrait aspect 0.5625 the car end is 7.5 / 0.5625 / 2 ≈ 6.67 and is kept.
    /// </summary>
    private void CalculateOrthoSize()
    {
        float newStartOrtho = 0.0f;

        float screenWidth = (float)Screen.width;
        float screenHeight = (float)Screen.height;
        float aspectRatio = screenWidth / screenHeight;
        if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
        {
            orthographicStartBaseWidth = orthoStartBase;
            newStartOrtho = (orthographicStartBaseWidth / aspectRatio) / 2.0f;
        }
        else
        {
            orthographicStartBaseWidth = orthoStartBase + Mathf.Lerp(orthoStartMin, orthoStartMax, aspectRatio);
            // Portrait halves once more, so start = width / aspect / 4; at aspect 0.5625 that is
            // width / 2.25.
            newStartOrtho = (orthographicStartBaseWidth / 2.0f) / aspectRatio / 2.0f;
        }

        startOrthoSize = newStartOrtho;

        // For costumes end width should be calculated differently because it's so small
        if (!prizeIsCar)
        {
            // Landscape aspect 1.778 gives 3.5 / 1.778 / 2 ≈ 0.98, raised to 3.5; portrait aspect
            // 0.5625 gives 2.25 / 0.5625 / 2 = 2.0, raised to 2.25.
            if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
            {
                endOrthoSize = orthoEndWidthCostumeLandscape / aspectRatio / 2.0f;

                if (endOrthoSize < minEndOrthoSizeCostumeLandscape)
                {
                    endOrthoSize = minEndOrthoSizeCostumeLandscape;
                }
            }
            else
            {
                endOrthoSize = orthoEndWidthCostumePortrait / aspectRatio / 2.0f;

                if (endOrthoSize < minEndOrthoSizeCostumePortrait)
                {
                    endOrthoSize = minEndOrthoSizeCostumePortrait;
                }
            }
        }
        else
        {
            endOrthoSize = orthographicEndBaseWidth / aspectRatio / 2.0f;

            if (endOrthoSize < minEndOrthoSize)
            {
                endOrthoSize = minEndOrthoSize;
            }
        }

        // While focusing, neither branch touches the camera, so FocusOnPrize's blended size stays
        // in place.
        if (sequenceComplete)
        {
            cam.orthographicSize = endOrthoSize;
        }
        else
        {
            if (!focusing)
            {
                cam.orthographicSize = newStartOrtho;
            }
        }
    }

    private void SetPrizePositions()
    {
        // Each prize root is reparented to the matching anchor and its local position zeroed, so
        // the crates jump to the layout for the new orientation.
        var positions = GameManager.instance.orientation == ScreenOrientation.LandscapeLeft ? LS_Pos : PT_Pos;

        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            prizeRoot[i].parent = positions[i];
            prizeRoot[i].localPosition = Vector3.zero;
        }

        // Both flags are only set after a pick, so selectedPrizeIndex names the winner here; the
        // camera is reparented to the winner's offset only once focusing has ended.
        if (sequenceComplete || focusing)
        {
            effects.position = prizeRoot[selectedPrizeIndex].position;
            if (!focusing)
            {
                cameraXForm.parent = prizeOffset[selectedPrizeIndex];
            }
        }
    }

    private void OnDisable()
    {
        GameManager.onOrientationChanged -= UpdateOrientation;
    }

    private IEnumerator PrizeOpeningSequece()
    {
        // DelayEffects runs alongside the crate openings on its own timer.
        audioSource.SetActive(true);

        StartCoroutine(DelayEffects());

        if (PRIZE_COUNT == 3)
        {
            // Crate with a prize is triggered first
            var crateOrder = new int[][] { new int[] { 0, 1, 2 }, new int[] { 1, 0, 2 }, new int[] { 2, 1, 0 } };

            // crateOrder rows are indexed by the pick: pick 0 opens 0, 1, 2, pick 1 opens 1, 0, 2
            // and pick 2 opens 2, 1, 0.
            prizeAnimator[crateOrder[selectedPrizeIndex][0]].SetTrigger("Open");
            // Timed to the crate animation; the other two open secondCrateDelay and
            // secondCrateDelay + thirdCrateDelay after the winner.
            yield return new WaitForSeconds(secondCrateDelay);
            prizeAnimator[crateOrder[selectedPrizeIndex][1]].SetTrigger("Open");
            yield return new WaitForSeconds(thirdCrateDelay);
            prizeAnimator[crateOrder[selectedPrizeIndex][2]].SetTrigger("Open");
        }
        else
        {
            // With any other count only crate 0 opens, one frame later, whatever was picked.
            yield return null;
            prizeAnimator[0].SetTrigger("Open");
        }
    }

    /// <summary>
    /// Fires onPrizeRevealed, moves and shows the effects on the winner, enables its Rotator and,
    /// for costumes, triggers the doll's OnCostumeWon animation, then starts the camera focus.
    /// </summary>
    private IEnumerator DelayEffects()
    {
        yield return new WaitForSeconds(FXDelay);

        if (onPrizeRevealed != null)
        {
            onPrizeRevealed();
        }

        effects.position = prizeRoot[selectedPrizeIndex].position;
        effects.gameObject.SetActive(true);
        prizeRoot[selectedPrizeIndex].GetComponent<Rotator>().enabled = true;

        if (!prizeIsCar)
        {
            // The path resolves because CreatePrizes names the instantiated doll Doll and parents
            // it under CarCrate.
            prizeRoot[selectedPrizeIndex].Find("CarCrate/Doll").GetComponent<Animator>().SetTrigger("OnCostumeWon");
        }

        yield return new WaitForSeconds(focusDelay);
        StartCoroutine(FocusOnPrize());
    }

    /// <summary>
    /// Moves the camera in world space from its current position to the winner's offset transform
    /// while shrinking the other prizes toward zero.
    /// </summary>
    private IEnumerator FocusOnPrize()
    {
        focusing = true;

        var startPos = cameraXForm.position;
        var endPos = prizeOffset[selectedPrizeIndex].position;

        if (!prizeIsCar)
        {
            endPos += GameManager.instance.orientation == ScreenOrientation.LandscapeLeft ? camOffsetLandscape : camOffsetPortrait;
        }

        float t = 0f;
        // The body runs first at t = 0. Then t advances by deltaTime / transitionTime, about 0.016
        // per frame at 60 fps with 1 s, and the loop stops once t is clamped to 1.
        do
        {
            float eval = transitionCurve.Evaluate(t);

            for (int ii = 0; ii < PRIZE_COUNT; ii++)
            {
                if (ii != selectedPrizeIndex)
                    prizeRoot[ii].localScale = Vector3.Lerp(Vector3.one, Vector3.zero, eval);
            }

            cameraXForm.position = Vector3.Lerp(startPos, endPos, eval);
            cam.orthographicSize = Mathf.Lerp(startOrthoSize, endOrthoSize, eval);

            // Camera for costumes isn't the same for landscape and portrait like for cars is
            UpdateOrientation();

            yield return null;
            t = Mathf.Min(1f, t + (Time.deltaTime / transitionTime));
        } while (t < 1f);

        // The unpicked prizes, by now scaled near zero, are hidden.
        for (int ii = 0; ii < PRIZE_COUNT; ii++)
        {
            if (ii != selectedPrizeIndex)
                prizeRoot[ii].gameObject.SetActive(false);
        }

        focusing = false;
        // Clearing focusing and setting sequenceComplete makes the following UpdateOrientation
        // snap the size to endOrthoSize and parent the camera to the winner's offset.
        sequenceComplete = true;

        UpdateOrientation(); // To prevent an edge case where the orientaion would change during the focus
    }
    #region Prizes

    /// <summary>
    /// Rebuilds availablePrizes from GameData's eligible cars or costumes, storing only type and
    /// index.
    /// </summary>
    private void CreatePrizeList()
    {
        // We need a list of all unowned, eligible cars or costumes for prizes
        if (prizeIsCar)
        {
            // Cars
            var cars = GameData.GetEligiblePrizeCars();

            availablePrizes = new List<PrizeInfo>(cars.Length);
            for (int i = 0; i < cars.Length; i++)
            {
                PrizeInfo info = new PrizeInfo();
                info.isCar = true;
                info.index = cars[i].index;
                availablePrizes.Add(info);
            }
        }
        else
        {
            // Costumes
            CostumeItemInfo[] costumes = GameData.GetEligiblePrizeCostumes();
            availablePrizes = new List<PrizeInfo>(costumes.Length);

            for (int i = 0; i < costumes.Length; i++)
            {
                PrizeInfo info = new PrizeInfo();
                info.isCar = false;
                info.index = costumes[i].index;
                availablePrizes.Add(info);
            }
        }
    }

    /// <summary>
    /// Draws PRIZE_COUNT distinct prizes by removing each pick from availablePrizes, so at least
    /// that many must be eligible. For example, with 5 entries Range(0, 5) may return 3, which is
    /// removed, leaving 4 for the next draw. Each prize is instantiated at its crate, parented to
    /// it, moved to the UI layer and hidden until its reveal event.
    /// </summary>
    public void CreatePrizes()
    {
        CreatePrizeList();

        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            // 3 random selections from prizes to be available in the prize screen
            // Get the index of the prize car (prizes are straightforward like in car selection, costumes are segmented to parts)
            int car = Random.Range(0, availablePrizes.Count);

            prizeInfo[i].meshes = availablePrizes[car].meshes;
            prizeInfo[i].index = availablePrizes[car].index;
            prizeInfo[i].isCar = availablePrizes[car].isCar;

            availablePrizes.RemoveAt(car);

            // Set a new vehicle on the crate root
            if (!prizeIsCar)
            {
                // The temporary costume instance only supplies meshes, copied in order onto the
                // doll's MeshFilters except those under a Head parent, so the doll needs at least
                // as many such filters as the costume has.
                GameObject tempChar = Instantiate(CostumeInfoSet.instance.data[prizeInfo[i].index].LoadPrefab());

                MeshFilter[] charMeshFilters = tempChar.GetComponentsInChildren<MeshFilter>();
                CostumeItemInfo customInfo = CostumeInfoSet.instance.data[prizeInfo[i].index];

                GameObject resPrefab = Resources.Load<GameObject>(customInfo.GetDollPath());
                currentUIPrize = Instantiate(resPrefab, crateRoot[i].position, crateRoot[i].rotation);

                List<MeshFilter> instCharMeshFilter = new List<MeshFilter>();
                MeshFilter[] allMeshFilters = currentUIPrize.GetComponentsInChildren<MeshFilter>();
                for (int mf = 0; mf < allMeshFilters.Length; mf++)
                    if (allMeshFilters[mf].transform.parent.name != "Head")
                        instCharMeshFilter.Add(allMeshFilters[mf]);

                for (int mf = 0; mf < charMeshFilters.Length; mf++)
                    instCharMeshFilter[mf].sharedMesh = charMeshFilters[mf].mesh;

                // DelayEffects and Update find the doll by this name.
                currentUIPrize.name = "Doll";
                currentUIPrize.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(customInfo.GetAnimationPath());

                Destroy(tempChar);
            }
            else
            {
                string prefabPath = VehicleInfoSet.instance.data[prizeInfo[i].index].GetPrefabPath();
                GameObject resPrefab = Resources.Load<GameObject>(prefabPath);

                currentUIPrize = Instantiate(resPrefab, crateRoot[i].position, crateRoot[i].rotation);
                // A kinematic body with no interpolation keeps physics from moving the displayed
                // car.
                currentUIPrize.GetComponent<Vehicle>().rBody.isKinematic = true;
                currentUIPrize.GetComponent<Vehicle>().rBody.interpolation = RigidbodyInterpolation.None;
                currentUIPrize.GetComponent<Vehicle>().DisableEffects();
            }

            currentUIPrize.transform.parent = crateRoot[i];

            // Get new mesh sets
            prizeInfo[i].meshes = currentUIPrize.GetComponentsInChildren<MeshRenderer>();

            // Switch layers
            int newLayer = LayerMask.NameToLayer("UI");
            for (int j = 0; j < prizeInfo[i].meshes.Length; j++)
            {
                prizeInfo[i].meshes[j].gameObject.layer = newLayer;
                // Hidden until an animation event calls ShowPrizeMeshes for this crate.
                prizeInfo[i].meshes[j].enabled = false;
            }
        }
    }

    /// <summary>
    /// The scale written in a step is the one computed in the previous step. Each step closes 45%
    /// of the gap, so 1 heading for 1.1 goes to 1.045, then about 1.07 and 1.084. Highlighting
    /// applies only with a gamepad before a pick; otherwise every crate eases back to 1.
    /// </summary>
    private void UpdateSelectedScale()
    {
        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            prizeRoot[i].localScale = new Vector3(prizeScalers[i], prizeScalers[i], prizeScalers[i]);

            var scaleTarget = 1f;
            if (selectedPrizeIndex == -1 && Gamepad.UsingGamepad())
                scaleTarget = gamepadSelectedPrize == i ? 1.1f : 0.9f;

            prizeScalers[i] += ((scaleTarget - prizeScalers[i]) * 0.45f); 
        }
    }

    /// <summary>
    /// Running here ties the easing rate to the physics step rather than the frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateSelectedScale();
    }

    private void Update()
    {
        // Costume only, after the focus: the jump retriggers as the winner turns beyond 165
        // degrees from world forward, and the latch clears when it turns back under 165.
        if (!prizeIsCar && winningRoot != null && sequenceComplete)
        {
            var angle = Vector3.Angle(winningRoot.forward, Vector3.forward);

            if (!playJumpBuffer && angle > 165f)
            {
                // It feels better when the animation is synced up with the camera, hence the angle check
                winningRoot.Find("CarCrate/Doll").GetComponent<Animator>().SetTrigger("OnCostumeWon");
                playJumpBuffer = true;
            }

            if (angle < 165f)
            {
                playJumpBuffer = false;
            }
        }

        if (!selectingEnabled)
            return;

        // Handle selections here
        if (Gamepad.UsingGamepad() && selectedPrizeIndex == -1) // -1 means no selection, any other index means a valid selection
        {
            // D-pad and left stick are summed. A move needs the sum past 0.25 with the blocker
            // clear, and the blocker clears only when the sum drops under 0.25, so each push moves
            // one crate, clamped to 0..2.
            float joystickValue = Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X);

            if (!gamepadRepeatedInputBlocker && Mathf.Abs(joystickValue) > 0.25f)
            {
                if (joystickValue < 0)
                {
                    gamepadSelectedPrize--;
                }
                else
                {
                    gamepadSelectedPrize++;
                }

                gamepadSelectedPrize = Mathf.Clamp(gamepadSelectedPrize, 0, 2);

                gamepadRepeatedInputBlocker = true;
            }

            if (gamepadRepeatedInputBlocker && Mathf.Abs(joystickValue) < 0.25f)
            {
                gamepadRepeatedInputBlocker = false;
            }

            // The action press is ignored until the button has been released once after the screen
            // opens.
            if (!gamepadActionNotHeldDownOnStart && Gamepad.GetButtonDown(Gamepad.Button.ACTION))
            {
                selectedPrizeIndex = gamepadSelectedPrize;
                StartCoroutine(PrizeOpeningSequece());
                // Its parent is the winner's prize root, which holds the doll under CarCrate.
                winningRoot = crateRoot[selectedPrizeIndex].parent;

                if (onPrizeSelected != null)
                {
                    onPrizeSelected();
                }
            }

            if (gamepadActionNotHeldDownOnStart && Gamepad.GetButtonUp(Gamepad.Button.ACTION))
            {
                gamepadActionNotHeldDownOnStart = false;
            }
        }
        
        // Touch works alongside the gamepad; only the first touch's Began phase is checked.
        if (Input.touchCount > 0 && selectedPrizeIndex == -1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                // The ray starts at the touch point's world position and runs along the camera
                // forward for 200 units, hitting buttonMask layers including trigger colliders.
                if (Physics.Raycast(cam.ScreenToWorldPoint(Input.GetTouch(0).position), cameraXForm.forward, out RaycastHit hit, 200f, buttonMask, QueryTriggerInteraction.Collide))
                {
                    Touchable result = hit.transform.GetComponent<Touchable>();
                    if (result != null)
                    {
                        // The Touchable's touchID becomes the picked crate index.
                        selectedPrizeIndex = result.touchID;
                        StartCoroutine(PrizeOpeningSequece());
                        winningRoot = result.transform.parent;

                        if (onPrizeSelected != null)
                        {
                            onPrizeSelected();
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Enables every renderer that CreatePrizes stored for that crate.
    /// </summary>
    private void ShowPrizeMeshes(int index)
    {
        for (int j = 0; j < prizeInfo[index].meshes.Length; j++)
        {
            prizeInfo[index].meshes[j].enabled = true;
        }
    }

    // Called from animation events
    public void Prize_01_Revealed()
    {
        ShowPrizeMeshes(0);
    }

    public void Prize_02_Revealed()
    {
        ShowPrizeMeshes(1);
    }

    public void Prize_03_Revealed()
    {
        ShowPrizeMeshes(2);
    }
}
