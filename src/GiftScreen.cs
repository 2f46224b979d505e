/*
 * Runs the gift screen, which picks one random unowned prize, shows it, and grants it when the
 * player opens the gift. OnEnable spawns the gift scene and calls Init, which builds the prize
 * pool and spawns the prize hidden under the right spawn point. CollectGift starts the open
 * animation. OpenGift reveals and unlocks the prize, saves, and starts the camera zoom. UsePrize
 * equips the prize and leaves the screen. The collecting and collected flags gate input along this
 * sequence, and CalculateOrthoSize follows orientation changes while the screen is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GiftScreen : MonoBehaviour {

	/// <summary>
	/// Index into the vehicle or costume data arrays, chosen by Init; -1 until a prize is picked.
	/// </summary>
	private int selection = -1;
	/// <summary>
	/// Holds eligible vehicle indices first, then eligible costume indices, so the two kinds can be
	/// told apart by position.
	/// </summary>
	private List<int> prizePool = new List<int>();
	
	private Transform resultBanner;
	private Text giftLabel;
	private Button accept;
	private Button back;

	private bool collecting;
	private bool collected;
	private bool zoomed;
	private bool giftIsCar;

	public GameObject giftUIObj;
	
	private GameObject giftUI;
	private GameObject gift;
	private Animator giftAnim;
	private string giftName;

	private Camera cam;
	private Transform camXForm;
	
	/// <summary>
	/// Camera targets used by CalculateOrthoSize, picked by prize kind and orientation.
	/// </summary>
	private float vehicleOrthoPortrait = 7f;
	private float vehicleOrthoLandscape = 6f;

	private float vehicleYPosPortrait = 2f;
	private float vehicleYPosLandscape = 2.5f;

	private float costumeOrthoPortrait = 2.5f;
	private float costumeOrthoLandscape = 4f;

	private float costumeYPosPortrait = 1.9f;
	private float costumeYPosLandscape = 2.1f;

	public AnimationCurve zoomCurve;

	private GameObject greetingsBanner;

	private bool allVehiclesCollected;
	private bool allCostumesCollected;

	/// <summary>
	/// Targets that ZoomIn lerps toward; CalculateOrthoSize refreshes them every frame until the
	/// zoom ends.
	/// </summary>
	private float orthoSize;
	private float camYPos;

	void Awake(){

		resultBanner = transform.Find("ResultBanner");

		giftLabel = resultBanner.Find("Text").GetComponent<Text>();

		accept = transform.Find("Accept").GetComponent<Button>();
		accept.onClick.AddListener(()=>UsePrize());

		back = transform.Find("Back").GetComponent<Button>();
		back.onClick.AddListener(()=>OnBackPressed());

		Transform giftTransform = transform.Find("OpenGift");

		Button openGiftButton = giftTransform.GetComponent<Button>();
		openGiftButton.onClick.AddListener(()=>CollectGift());

		greetingsBanner = transform.Find("GreetingsBanner").gameObject;

	}

	void OnEnable(){

		giftUI = GameObject.Instantiate(giftUIObj) as GameObject;

		// When nothing is left to win, the season's present is marked collected and the end screen
		// is shown.
		if (!Init()){
			GameData.SetPresentForSeasonCollected();
			GameData.Save();
			HUDManager.instance.GoToEndScreen();
		}

		// Points the gift scene's animation message component at this screen.
		giftUI.GetComponentInChildren<AE_SendMessage>().reciever = gameObject;

		giftAnim = giftUI.GetComponentInChildren<Animator>();

		cam = giftUI.GetComponentInChildren<Camera>();
		camXForm = cam.transform;

		GameManager.onOrientationChanged += CalculateOrthoSize;

		CommonScreen.instance.ToggleDistances(false);
		CommonScreen.instance.endScreenfade.SetActive(false);

		Gamepad.SetFirstButtonForNavigation(accept);

		Fader.instance.FadeIn(0.2f, false);

	}

	void OnDisable(){

		if (giftUI){
			GameObject.Destroy (giftUI);
		}

		CommonScreen.instance.ToggleDistances(true);
		CommonScreen.instance.endScreenfade.SetActive(true);

		GameManager.onOrientationChanged -= CalculateOrthoSize;

	}

	/// <summary>
	/// Returns false when no vehicle or costume is eligible. Otherwise it sets giftIsCar,
	/// selection, giftName and gift.
	/// </summary>
	private bool Init(){

		collecting = collected = false;

		Transform spawnPoint = null;

		prizePool.Clear();

		VehicleInfo[] vs = VehicleInfoSet.instance.data;

		for (int i = 0; i < vs.Length; i++){

			// A vehicle qualifies when it is premium, not yet available, not the one in use, and
			// not index 0.
			if (!GameData.GetVehicleAvailable(i) && i != GameData.GetVehicle() && vs[i].premium && i != 0){
				prizePool.Add (i);
			}

		}

		// Number of vehicle entries at the front of prizePool; costume entries start at this
		// index.
		int prizesCount = prizePool.Count;

		allVehiclesCollected = (prizesCount == 0);
		
		CostumeItemInfo[] cs = CostumeInfoSet.instance.data;
		
		for (int i = 0; i < cs.Length; i++){

			// A costume qualifies when its index is above 1, it is neither purchased nor unlocked,
			// the current driver is not wearing it, and it has no special ability.
			if (i != 0 && i != 1 && !GameData.GetCostumePurchased(i) && !GameData.GetCostumeUnlocked(i) && GameData.GetCostume(GameData.GetDriver()) != i && CostumeInfoSet.instance.GetCostume(i).specialAbility == CrashEffect.Effect.None){
				prizePool.Add (i);
			}

		}

		// True when the costume loop added nothing, for example when the pool count after the loop
		// still equals prizesCount.
		allCostumesCollected = ((prizePool.Count - prizesCount) == 0);

		if (prizePool.Count == 0){
			return false;
		}
		else if (allVehiclesCollected){
			giftIsCar = false;
		}
		else if (allCostumesCollected){
			giftIsCar = true;
		}
		else{
			// When both kinds are available, each has an even chance.
			giftIsCar = (Random.value < 0.5f);
		}

		if (giftIsCar){
			
			// With, say, 3 vehicles and 5 costumes in the pool, Random.Range(0, 3) can only pick
			// entries 0 to 2, which are the vehicles.
			selection = prizePool[Random.Range(0, prizesCount)];
			
			VehicleInfo v = vs[selection];
			gift = GameObject.Instantiate(Resources.Load<GameObject>(v.GetPrefabPath())) as GameObject;

			Vehicle vehicle = gift.GetComponent<Vehicle>();
			vehicle.DisableEffects();
			// Frees the rigidbody so the car moves under physics until SetVehicleKinematic freezes
			// it.
			vehicle.rBody.constraints = RigidbodyConstraints.None;
			vehicle.rBody.interpolation = RigidbodyInterpolation.None;

			giftName = v.getVehicleName();

			spawnPoint = giftUI.transform.Find("FX/SpawnPointVehicles");
			
		}
		else{
				
			// Continuing the example, Random.Range(3, 8) picks only from the costume entries 3 to
			// 7.
			selection = prizePool[Random.Range(prizesCount, prizePool.Count)];
			
			CostumeItemInfo c = cs[selection];
			
			gift = c.ApplyCostume(GameObject.Instantiate(Resources.Load<GameObject>(c.GetDollPath())) as GameObject);
			
			gift.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(c.GetAnimationPath());
			
			giftName = c.label;
			
			spawnPoint = giftUI.transform.Find("FX/SpawnPointCostumes");

		}

		// Passing false keeps the prefab's local transform, so the prize sits relative to the
		// spawn point.
		gift.transform.SetParent(spawnPoint, false);

		MeshFilter[] meshFilters = gift.GetComponentsInChildren<MeshFilter>();
		
		foreach (MeshFilter meshFilter in meshFilters){
			// Moves each mesh object onto this screen's layer.
			meshFilter.gameObject.layer = gameObject.layer;
		}
		
		// Stays hidden until OpenGift reveals it.
		gift.SetActive(false);

		return true;

	}

	/// <summary>
	/// Ignored while the open animation is playing or after the prize is out, so repeated presses
	/// cannot restart it.
	/// </summary>
	public void CollectGift(){

		if (collecting || collected){ return; }

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		collecting = true;

		giftUI.transform.Find("Audio").GetComponent<AudioSource>().Play();

		giftAnim.SetTrigger("Open");

	}

	/// <summary>
	/// Clears collecting and sets collected, so further input is ignored and CalculateOrthoSize
	/// starts working. Then it unlocks and saves the prize and shows the result UI.
	/// </summary>
	private void OpenGift(){

		collecting = false;
		collected = true;

		gift.SetActive(true);
		// Turns on the Rotator found on the gift or a parent, which spins the prize.
		gift.GetComponentInParent<Rotator>().enabled = true;

		if (giftIsCar){

			StartCoroutine(SetVehicleKinematic(gift.GetComponent<Vehicle>().rBody));
			GameData.SetVehicleUnlocked(selection);

		}
		else{
			StartCoroutine(CostumeGiftJumpAnim());
			GameData.SetCostumeUnlocked(selection);
		}

		GameData.SetPresentForSeasonCollected();
		GameData.Save();

		transform.Find("Text_YouWon").gameObject.SetActive(true);

		greetingsBanner.SetActive(false);
		accept.gameObject.SetActive(true);
		back.gameObject.SetActive(true);
		giftLabel.gameObject.SetActive(true);
		resultBanner.gameObject.SetActive(true);

		// The label shows the prize name in upper case.
		giftLabel.text = giftName.ToUpper();

		StartCoroutine(ZoomIn());

	}

	void Update(){

		if (!collecting && !collected && Gamepad.GetButtonDown(Gamepad.Button.ACTION)){
			CollectGift();
		}

	}

	/// <summary>
	/// Lets the freed rigidbody move for about one second of game time, then makes it kinematic so
	/// it stops in place.
	/// </summary>
	IEnumerator SetVehicleKinematic(Rigidbody rb){
		
		float startTime = Time.time;
		
		while (Time.time - startTime < 1){
			yield return null;
		}
		
		rb.isKinematic = true;
		
	}

	IEnumerator CostumeGiftJumpAnim(){

		// Starts armed so the trigger cannot fire until the facing first drops below 150 degrees.
		bool playJumpBuffer = true;

		// Turns the spawn point so the costume starts about 90 degrees from world forward.
		gift.transform.parent.forward = Vector3.right;

		Animator anim = gift.GetComponent<Animator>();

		while (true){

			float angleFromForward = Vector3.Angle(Vector3.forward, gift.transform.forward);

			// Fires the jump once each time the spinning costume swings past 150 degrees from
			// world forward. It is re-armed only after the angle drops below 150 again.
			if (!playJumpBuffer && angleFromForward > 150){
				anim.SetTrigger("OnCostumeWon");
				playJumpBuffer = true;
			}

			if (angleFromForward < 150){
				playJumpBuffer = false;
			}
		
			yield return null;
		
		}

	}

	/// <summary>
	/// Eases the camera from its current size and height toward the targets over about one second,
	/// since t grows by deltaTime. The easing follows zoomCurve. Recalculating the targets each
	/// frame lets a mid-zoom rotation retarget smoothly.
	/// </summary>
	IEnumerator ZoomIn(){

		float orthoStart = cam.orthographicSize;
		float camYStart = camXForm.position.y;

		float t = 0;

		while (t < 1){

			CalculateOrthoSize();

			float lerpFactor = zoomCurve.Evaluate(t);

			cam.orthographicSize = Mathf.Lerp(orthoStart, orthoSize, lerpFactor);

			camXForm.position = new Vector3(camXForm.position.x, Mathf.Lerp(camYStart, camYPos, lerpFactor), camXForm.position.z);

			t+= Time.deltaTime;
			
			yield return null;
		
		}

		zoomed = true;

	}

	/// <summary>
	/// Does nothing before the prize is collected. During the zoom it only stores the targets for
	/// ZoomIn. After the zoom it applies them directly, which is how orientation changes are
	/// handled.
	/// </summary>
	void CalculateOrthoSize(){

		if (!collected){ return; }

		float orthoTarget, yPosTarget;

		if (GameManager.instance.orientation == ScreenOrientation.Landscape){
			orthoTarget = giftIsCar ? vehicleOrthoLandscape : costumeOrthoLandscape;
			yPosTarget = giftIsCar ? vehicleYPosLandscape : costumeYPosLandscape;
		}
		else{
			orthoTarget = giftIsCar ? vehicleOrthoPortrait : costumeOrthoPortrait;
			yPosTarget = giftIsCar ? vehicleYPosPortrait : costumeYPosPortrait;
		}

		if (!zoomed){
			orthoSize = orthoTarget;
			camYPos = yPosTarget;
			return;
		}

		cam.orthographicSize = orthoTarget;
		camXForm.position = new Vector3(camXForm.position.x, yPosTarget, camXForm.position.z);

	}

	private void UsePrize(){

		// Stops the spin-jump and zoom coroutines before leaving the screen.
		StopAllCoroutines();

		if (giftIsCar){
			GameData.CancelTrial();
			GameData.SetVehicle(selection);
			Analytics.VehicleSelected(selection);
		}
		else{
			// A costume belongs to a driver, so that driver is given the costume and made current.
			int driver = CostumeInfoSet.instance.data[selection].driver;
			GameData.SetCostume(driver, selection);
			GameData.SetDriver(driver);
			Analytics.CostumeSelected(selection);
		}

		GameData.Save();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		// A costume prize with a finished trial goes to vehicle selection. Every other case
		// restarts the game.
		if (!giftIsCar && GameData.IsTrialComplete()){

			GameManager.instance.LoadVehicleSelectionScene(true, false);

		}
		else{

			GameManager.instance.Restart(false, true, false);

			EvreToManager.Instance.HideBanner();

		}

	}

	private void OnBackPressed(){

		// Leaves without equipping the prize. It is already unlocked and saved by OpenGift if the
		// gift was opened.
		StopAllCoroutines();

		Destroy(giftUI);

		HUDManager.instance.GoToEndScreen();

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		AudioManager.instance.DipMusic();

	}

}
