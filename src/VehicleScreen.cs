/*
 * Vehicle selection screen that sorts vehicle indices into four lists (standard, premium, special,
 * owned) and lets the player browse them with Next, Previous and the category buttons. Start
 * builds the lists, picks the first vehicle and calls GoToVehicle. GoToVehicle and SetCategory set
 * category and selection, and UpdateState redraws the whole panel from
 * categorySet[category][selection]. Buying goes through PurchaseDialog and then a delayed coin
 * transaction, and a reward video grants a trial. The inTransition and isTransacting flags keep
 * input off during fades and transactions. Back, Use and a granted trial all fade out to the Main
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;


public class VehicleScreen : MonoBehaviour
{
	Text label;

	/// <summary>
	/// Read once in Start and then reset to -1. It is ignored when a trial is complete.
	/// </summary>
	public static int showThisVehicle = -1;

	public Color standardBGColor = Color.green;
	public Color premiumBGColor = Color.yellow;
	public Color specialBGColor = Color.red;
	public Color mycarsBGColor = Color.blue;
	public Color standardBGHighlightedColor = Color.green;
	public Color premiumBGHighlightedColor = Color.yellow;
	public Color specialBGHighlightedColor = Color.red;
	public Color mycarsBGHighlightedColor = Color.blue;

	/// <summary>
	/// Stays -1 until the first SetCategory, and UpdateState does nothing while it or selection is
	/// negative.
	/// </summary>
	private int category = -1;
	private int currentVehicle = -1;

	private GameObject themeNote;
	private Text themeNoteTxt;
	private Image themeNoteImg;

	/// <summary>
	/// Vehicle indices for each category, indexed 0 standard, 1 premium, 2 special, 3 owned.
	/// categorySelection keeps the position last used in each category.
	/// </summary>
	private int [][] categorySet = new int[CATEGORY_COUNT][];
	private int [] categorySelection = new int[CATEGORY_COUNT]; 

	private VehicleInfoSet vehicles;

	/// <summary>
	/// Position within categorySet[category], not a vehicle index.
	/// </summary>
	private int selection;

	private Button useButton;
	private Button buyButton;
	private Button backButton;
	private Button nextButton;
	private Button prevButton;
	private const System.Int32 CATEGORY_COUNT = 4;
	private Button[] categoryButtons;
	private SelectionCategoryContainer[] selectionCategoryContainers;

	private GameObject buyButtonObj;
	private GameObject useButtonObj;

	private Text orderText;
	private Text priceText;

	private GameObject transactionStatus;
	private Text transactionStatusText;

	private GameObject specialWindow;

	private CopyTransform selectionHighlight;
	private Image carNameBG;

	/// <summary>
	/// Sized in Start to the vehicle count and indexed by vehicle index. Start calls GoToVehicle
	/// before allocating it, so UpdateState's null check covers that first draw.
	/// </summary>
	private string[] prices;

	/// <summary>
	/// Starts true so no input is handled before the fade-in callback clears it.
	/// </summary>
	private bool inTransition = true;
	private bool isTransacting = false;

	private GameObject trialNoteObject;
	private GameObject availabilityNote;
	private bool bShouldShowAvailabilityNote = false;
	private GameObject trialButtonBanner;
	private Button trialButton;
	/// <summary>
	/// Eased toward a target each FixedUpdate rather than set directly.
	/// </summary>
	private float trialButtonScale = 1f;

	private const string TRIAL_AD_PLACEMENT_NAME = "ad_test";

	/// <summary>
	/// When true, SetFirstButton focuses Use or Buy instead of Back.
	/// </summary>
	private bool bPostTrial; 

	private PurchaseDialog purchaseDialog;

	//related to pack infobox
	private GameObject packTab;
	/// <summary>
	/// Null or empty when the shown vehicle belongs to no pack, which hides packTab.
	/// </summary>
	private string currentVehiclePackID;
	private Button goToPack;
	private PackScreen packContentsScreen;
	private AllPacksScreen allPacksScreen;

	private GameObject bonusCoinsBox;
	private Text bonusCoinsBoxText;


	public UnityEngine.UI.Button noIAP_TrialBtn;
	public GameObject noAds;
	public GameObject hasAds;

	public VehicleForcedCostumePreview forcedCostumeManager;
	
	void Awake()
	{
		Transform xForm = transform;

		themeNote = xForm.Find("ThemeNote").gameObject;
		themeNoteTxt = xForm.Find("ThemeNote/BG/Text").GetComponent<Text>();
		themeNoteImg = xForm.Find("ThemeNote/BG/Icon").GetComponent<Image>();

		selectionHighlight = xForm.Find("SelectionHighlight").GetComponent<CopyTransform>();

		specialWindow = xForm.Find("SpecialWindow").gameObject;
		bonusCoinsBox = transform.Find("SpecialWindow/Coins").gameObject;
		bonusCoinsBoxText = transform.Find("SpecialWindow/Coins/Text").GetComponent<Text>();


		label = xForm.Find("CarName").GetComponent<Text>();
		carNameBG = xForm.Find("CarNameBG").GetComponent<Image>();

		backButton = xForm.Find("Back").GetComponent<Button>();
		backButton.onClick.AddListener(OnBackClicked);

		nextButton = xForm.Find("Next").GetComponent<Button>();
		nextButton.onClick.AddListener(() => 
		                               {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			// Wraps around: with 5 entries, selection 4 becomes 0.
			selection = (selection + 1) % categorySet[category].Length;
			trialNoteObject.SetActive(false);

			UpdateState();
		});

		prevButton = xForm.Find("Previous").GetComponent<Button>();
		prevButton.onClick.AddListener(() => 
		                               {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			// Wraps the other way: selection 0 becomes Length - 1.
			selection = (selection > 0) ? (selection - 1) : (categorySet[category].Length - 1);
			trialNoteObject.SetActive(false);

			UpdateState();
		});


		// Order must match the category numbers used by the colour array in SetCategory and by
		// GoToVehicle.
		categoryButtons = new Button[CATEGORY_COUNT]{	xForm.Find("StandardButton" ).GetComponent<Button>(),
														xForm.Find("PremiumButton" ).GetComponent<Button>(),
														xForm.Find("SpecialButton" ).GetComponent<Button>(),
														xForm.Find("MycarsButton").GetComponent<Button>()};

		selectionCategoryContainers = new SelectionCategoryContainer[CATEGORY_COUNT]{	xForm.Find("StandardButton" ).GetComponent<SelectionCategoryContainer>(),
			xForm.Find("PremiumButton" ).GetComponent<SelectionCategoryContainer>(),
			xForm.Find("SpecialButton" ).GetComponent<SelectionCategoryContainer>(),
			xForm.Find("MycarsButton").GetComponent<SelectionCategoryContainer>()};
		selectionCategoryContainers[0].BGColor = standardBGColor;
		selectionCategoryContainers[0].BGHighlightedColor = standardBGHighlightedColor;
		selectionCategoryContainers[1].BGColor = premiumBGColor;
		selectionCategoryContainers[1].BGHighlightedColor = premiumBGHighlightedColor;
		selectionCategoryContainers[2].BGColor = specialBGColor;
		selectionCategoryContainers[2].BGHighlightedColor = specialBGHighlightedColor;
		selectionCategoryContainers[3].BGColor = mycarsBGColor;
		selectionCategoryContainers[3].BGHighlightedColor = mycarsBGHighlightedColor;


		for (int i = 0; i < CATEGORY_COUNT; i ++)
		{
			// The copy gives each handler its own value; the for variable is shared by all
			// iterations, so every handler would otherwise see 4.
			int iCopy = i;

			categoryButtons[i].onClick.AddListener(delegate()
				{
					AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
					SetCategory(iCopy);
					trialNoteObject.SetActive(false);
				});
		}

	    useButtonObj    = xForm.Find("Use").gameObject;
	    useButton       = useButtonObj.GetComponent<Button>();
	    useButton.onClick.AddListener(OnUseClicked);

	    buyButtonObj    = xForm.Find("Buy").gameObject;
	    buyButton       = buyButtonObj.GetComponent<Button>();
	    buyButton.onClick.AddListener(OnBuyClicked);

		orderText = xForm.Find("Order").GetComponent<Text>();
		// The price label is the first child of the Buy button.
		priceText = buyButtonObj.transform.GetChild(0).GetComponent<Text>();

		trialNoteObject = xForm.Find("TrialNote").gameObject;


		trialButtonBanner = xForm.Find ("TrialBanner").gameObject;
		trialButton = trialButtonBanner.GetComponentInChildren<Button> ();
		trialButton.onClick.AddListener (OnTrialClick);

		noIAP_TrialBtn.onClick.AddListener (OnTrialClick);


		// PurchaseDialog, PackScreen and AllPacksScreen are looked up as siblings of this screen
		// under its parent.
		purchaseDialog = xForm.parent.Find("PurchaseDialog").GetComponent<PurchaseDialog>();

		Transform transactionStatusTransform = xForm.Find("TransactionStatus");
		transactionStatus = transactionStatusTransform.gameObject;
		transactionStatusText = transactionStatusTransform.GetChild(0).GetComponent<Text>();

		availabilityNote = xForm.Find("AvailabilityNote").gameObject;
		availabilityNote.SetActive(false);

		packContentsScreen = xForm.parent.GetComponentInChildren<PackScreen>(true);
		allPacksScreen = xForm.parent.Find ("AllPacksScreen").GetComponent<AllPacksScreen>();

		packTab = xForm.Find ("PackWindow").gameObject;
		goToPack = packTab.transform.Find("Button").GetComponent<Button>();
		goToPack.onClick.AddListener(GoToPack);

	}

	/// <summary>
	/// Does nothing unless a reward video is ready. Callbacks are set before the video is shown.
	/// Success calls OnTrialAdReward with duration 1, and cancel only unmutes the game.
	/// </summary>
	void OnTrialClick()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		if (EvreToManager.Instance.IsRewardVideoAvailable) {
			EventPush.PushEvent ("click_try");

			EvreToManager.Instance.rewardVideoCallBack = () => {
				OnTrialAdReward ("Trial", 1);
				EventPush.PushEvent ("video_try_success");
			};

			EvreToManager.Instance.rewardVideoCancelCallBack = OnTrialAdClosed;

			EvreToManager.Instance.rewardVideoShowCallback = () => {
				EventPush.PushEvent ("video_try_show");
			};

			EnableInteraction(false);
			GameManager.MuteGame ();
			EvreToManager.Instance.ShowRewardVideo (null);
		}
	}

	void Start()
	{
		// A finished trial starts the screen in post-trial mode, which changes which button
		// gamepad navigation starts on. It is set here, not in Awake, because OnEnable comes
		// first and the vehicle is only chosen below.
		bPostTrial = GameData.IsTrialComplete();

		// Start sets these flags again so input stays off until the fade-in completes.
		inTransition = true;
		isTransacting = false;

		EnableInteraction(false);
		Fader.instance.FadeIn(0.15f, true, delegate()
		                      {
			inTransition = false;
			// Input comes back only if no transaction started during the fade.
			EnableInteraction(!inTransition && !isTransacting);
		});

		vehicles = VehicleInfoSet.instance;

		// The lists must exist before the owned-list lookup and GoToVehicle below.
		PopulateCarCategories();

		int index = GameData.GetVehicle();
		trialNoteObject.SetActive(false);

		// A completed trial takes precedence over showThisVehicle and also shows the trial note.
		if (GameData.IsTrialComplete ()) {
			index = GameData.GetTrialVehicle ();
			trialNoteObject.SetActive (true);
		}
		else if (showThisVehicle >= 0)
		{
			index = showThisVehicle;
		}
		showThisVehicle = -1;


		int primaryVehicle = GameData.GetPrimaryVehicle();
		// FindIndex gives -1 when the primary vehicle is not in the owned list.
		categorySelection[3] = System.Array.FindIndex(categorySet[3], idx => idx == primaryVehicle);

		GoToVehicle(index);


		int totalVehicles = vehicles.data.Length;
		prices = new string[totalVehicles];

		bShouldShowAvailabilityNote = false;


		if (GameData.HasInAppPurchasedAnything ()) {
			//kill the banner
			GameObject purchaseNote = transform.Find ("PurchaseNote").gameObject;
			purchaseNote.SetActive (false);
		}

		EventPush.PushEvent ("try_show");
	}

	int [] MakeCarIndexList(VehicleInfo[] cars, bool inverseResult = false)
	{
		// Reduces VehicleInfo entries to their index fields, then filters them like the int
		// overload.
		return MakeCarIndexList(System.Array.ConvertAll(cars, info => info.index), inverseResult);
	}

	int [] MakeCarIndexList(int [] cars, bool inverseResult = false)
	{
		// With inverseResult true this keeps unowned vehicles that have available_store set. With
		// false it keeps every owned vehicle, because the second test is then always true.
		return System.Array.FindAll(cars, info => 
			(inverseResult != GameData.GetVehicleAvailable(info)) && 
			(vehicles.data[info].available_store || GameData.GetVehicleAvailable(info))
			);
	}

	void PopulateCarCategories()
	{
		categorySet[0] = MakeCarIndexList(vehicles.standardSet, true);
		categorySet[1] = MakeCarIndexList(vehicles.premiumSet, true);
		categorySet[2] = MakeCarIndexList(vehicles.specialSet, true);
		categorySet[3] = MakeCarIndexList(vehicles.data);
			
		// Empty categories hide their button, so the player cannot open a category with no
		// entries.
		for (int i = 0; i < CATEGORY_COUNT; i ++)
		{
			categoryButtons[i].gameObject.SetActive(categorySet[i].Length > 0);
		}
	}

	void OnEnable()
	{
		// Also runs when the screen is reactivated after GoToPack hid it, restoring gamepad focus
		// and hiding the banner ad.
		SetFirstButton();

		EvreToManager.Instance.HideBanner ();
	}

	void OnDisable()
	{
		
	}

	void Update()
	{
		// Gamepad Back acts like the Back button, except during a fade, during a transaction or
		// while the pack contents screen is open.
		if(!(inTransition || isTransacting) 
			&& !packContentsScreen.gameObject.activeSelf
			&& Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			OnBackClicked();
		}
	}

	void FixedUpdate()
	{
		float targetScale = 1f;
		if(Gamepad.UsingGamepad())
		{
			if(Gamepad.GetCurrentlySelected() == trialButton.gameObject)
			{
				targetScale = 1.125f;
			}
			else
			{
				targetScale = 0.875f;
			}
		}
		else
		{
			targetScale = 1.0f;
		}

		// Moves 45% of the remaining gap each step: from 1 toward 1.125 the scale becomes 1.05625,
		// then about 1.0872.
		trialButtonScale += (targetScale - trialButtonScale) * 0.45f;
		trialButtonBanner.transform.localScale = new Vector3(trialButtonScale, trialButtonScale, trialButtonScale);
	}

	void EnableInteraction(bool enable)
	{
		// Enabling also resets gamepad focus through SetFirstButton.
		buyButton.interactable = useButton.interactable = backButton.interactable = nextButton.interactable = prevButton.interactable = trialButton.interactable = enable;
		foreach (Button b in categoryButtons)
		{
			b.interactable = enable;
		}

		if(enable)
		{
			SetFirstButton();
		}
	}

	void SetFirstButton()
	{
		if(bPostTrial)
		{
			// Focuses Use if the shown vehicle is owned, otherwise Buy.
			Gamepad.SetFirstButtonForNavigation(GameData.GetVehicleAvailable(currentVehicle) ? useButton : buyButton);
		}
		else
		{
			Gamepad.SetFirstButtonForNavigation(backButton);
		}
	}

	void SetCategory(int index, bool force = false)
	{
		// force skips saving the outgoing position. GoToVehicle needs this because it has just
		// written categorySelection for the target, and when the target is the current category a
		// save would overwrite that value with the old selection.
		if (!force && category >= 0)
			categorySelection[category] = selection;	

		category = index;
		selection = categorySelection[category];


		// Colour order matches the category numbers.
		Color[] colorArray = { standardBGColor, premiumBGColor, specialBGColor, mycarsBGColor};
		carNameBG.color = colorArray[category];

		selectionHighlight.target = categoryButtons[category].transform;

		// Passing true stops UpdateState from jumping to the owned category. Otherwise
		// UpdateState's own SetCategory(3, true) call could loop back here.
		UpdateState(true);
	}

	UnityEngine.Events.UnityAction GetCategoryClickHandler(int index)
	{
		// Same handler that Awake attaches inline to each category button.
		return delegate()
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			SetCategory(index);
			trialNoteObject.SetActive(false);
		};
	}

	void OnBackClicked()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		ReturnToMain();
	}

	void OnUseClicked()
	{
		// Use only acts on owned vehicles.
		if(!GameData.GetVehicleAvailable(currentVehicle))
		{
			return;
		}
		int oldCurrentVehicle = GameData.GetVehicle();
		if(currentVehicle != oldCurrentVehicle)
		{
			// Choosing a different vehicle ends any running trial before the new choice is saved.
			GameData.CancelTrial();
			
			GameData.SetVehicle(currentVehicle);
			GameData.Save ();
			Analytics.VehicleSelected (currentVehicle);

		}
		// Vehicles with a locked driver reset the saved costume to 0, 0.
		if(VehicleInfoSet.instance.data [currentVehicle].HasLockedDriver ())
		{
			GameData.SetCostume (0, 0);
			GameData.Save ();
		}

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		ReturnToMain();
	}

	void ReturnToMain()
	{
		// Once a trial has finished, the stored trial vehicle is cleared and saved before leaving.
		if(GameData.IsTrialComplete())
		{
			GameData.ClearTrialVehicle();
			GameData.Save ();
		}


		// Input stays off after this because the scene is replaced in the fade-out callback.
		inTransition = true;
		EnableInteraction(false);
		Fader.instance.FadeOut(0.15f, true, () =>
		{
			GameManager.ConfigureNextScene(false);
			SkyboxRenderer.LoadFromResources();
			SceneManager.LoadScene(SceneEnum.Main.ToString());
		});

	}

	void OnBuyClicked()
	{
		// Buy is ignored for vehicles that are already owned.
		if(GameData.GetVehicleAvailable(currentVehicle))
		{
			return;
		}
		VehicleInfo vinfo = vehicles.data[currentVehicle];
		System.Action<int> action = delegate(int result)
		{
			// Runs for any result. Only result 1 starts the coin transaction, and bPostTrial makes
			// later focus start on Use or Buy.
			trialNoteObject.SetActive(false);

			bPostTrial = true;

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			if(result == 1)
			{
				CoinsForProductTransaction(vinfo.index);
			}
		};

		// Always false here, so the dialog is told IAP failed and gets "ERROR" as its price text;
		// only the coin path is offered.
		bool iapSuccess = false;
		bool canPurchaseWithCoins = vinfo.GetCanPurchaseWithCoins();
		purchaseDialog.Show(canPurchaseWithCoins, iapSuccess, vinfo.GetCoinsCost(), iapSuccess?prices[vinfo.index]:"ERROR", vinfo.getVehicleName(), action);
	}

	public void GoToVehicle(int id)
	{
		VehicleInfo vinfo = VehicleInfoSet.instance.data[id];
		// Owned vehicles go to category 3. Otherwise special is checked before premium: an unowned
		// vehicle marked both special and premium lands in 2.
		int newCategory = (GameData.GetVehicleAvailable(id))?3:(vinfo.special ? 2 : (vinfo.premium ? 1 : 0));
		// Gives -1 if the vehicle is not in that list, for example an unowned vehicle not sold in
		// the store, and UpdateState then draws nothing.
		categorySelection [newCategory] = System.Array.FindIndex (categorySet [newCategory], idx => idx == id);
		
		SetCategory (newCategory, true);

	}

	void GoToPack() 
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		allPacksScreen.GoToPack(currentVehiclePackID);
		// Deactivating the screen lets OnEnable restore focus when it is shown again.
		gameObject.SetActive(false);
	}

	public void Refresh()
	{
		// Rebuilds the lists from current ownership. After a purchase the bought vehicle counts as
		// owned, so UpdateState moves to category 3.
		PopulateCarCategories();
		UpdateState();
	}

	void UpdateState(bool ignoreCategoryHijack = false)
	{
		if(category < 0 || selection < 0)
			return;

		//jump to my cars if a car becomes purchased
		if (!ignoreCategoryHijack && GameData.GetVehicleAvailable(currentVehicle) && category != 3) {
			categorySelection[3] = System.Array.FindIndex (categorySet [3], (int idx) => idx == currentVehicle);
	
			SetCategory (3, true); 
			return;
		}

		int prevVehicle = currentVehicle;
		currentVehicle = categorySet[category][selection];

		VehicleInfo info = vehicles.data[currentVehicle];

		// The driver preview is rebuilt only when the shown vehicle changes, not on every redraw.
		if(prevVehicle != currentVehicle)
		{
			if(info.HasLockedDriver())
			{
				forcedCostumeManager.SetCostume (0, Instantiate(info.LoadLockedDriverPrefab()));
			}
			else
			{
				forcedCostumeManager.Clear();
			}

		}

		currentVehiclePackID = allPacksScreen.GetPackID(info.id);
		if(currentVehiclePackID != null && currentVehiclePackID != "")
		{
			packTab.transform.Find("Text").GetComponent<Text>().text = Translation.Format("pack.partof", allPacksScreen.GetPackName(currentVehiclePackID));			
			packTab.SetActive(true);
		}
		else
		{
			packTab.SetActive(false);
		}

		// Shown 1-based: selection 0 in a list of 7 reads "1/7".
		orderText.text = string.Format("{0}/{1}", selection + 1, categorySet[category].Length);

		int themeIndex = GameManager.GetThemeOverrideForVehicle (currentVehicle);
		// An index of -1 means the vehicle has no theme override, which hides the note.
		themeNote.SetActive (themeIndex != -1);
		if (themeIndex >= 0)
		{
			ThemeInfo tinfo = ThemeInfoSet.instance.data[themeIndex];
			themeNoteImg.sprite = tinfo.themeIcon;
			themeNoteTxt.text = Translation.Get(tinfo.themeUIname);
		}
			
		if(CarSelection.instance)
		{
			CarSelection.instance.SetCar(info.index);
		}

		label.text = info.getVehicleName();

		specialWindow.SetActive(info.special);
		if(info.special)
		{
			SpecialWindow.selectedAbility = info.specialAbility;
		}

		if(info.bonusCoins > 0)
		{
			bonusCoinsBox.SetActive(true);
			bonusCoinsBoxText.text = Translation.Format("costumes.coins", info.bonusCoins);
		}
		else
		{
			bonusCoinsBox.SetActive(false);
		}


		// Three outcomes: owned shows Use; unowned but coin-buyable shows Buy; otherwise only the
		// availability note, which also needs bShouldShowAvailabilityNote, and Start sets that
		// false.
		bool bShowUseButton = GameData.GetVehicleAvailable(info.index);
		bool canPurchase = info.GetCanPurchaseWithCoins();

		buyButtonObj.SetActive(!bShowUseButton && canPurchase);
		availabilityNote.SetActive(!bShowUseButton && !canPurchase && bShouldShowAvailabilityNote);

		useButtonObj.SetActive(bShowUseButton);

		if(prices != null)
		{
			priceText.text = canPurchase ? prices[info.index] : "";
		}

		// Hides any status message and recomputes the trial and ad buttons for the new vehicle.
		ToggleTransactionStatusText(false);
	}



	void CoinsForProductTransaction(int vehicleIndex)
	{
		isTransacting = true;
		EnableInteraction(false);
		ToggleTransactionStatusText(true);
		transactionStatusText.text = Translation.Get("iap.purchasing");

		// The outcome is decided after a fixed 3-second wait, using the coin total at that moment.
		Global.After(new WaitForSeconds(3f), () =>
		{
			isTransacting = false;
			// Uses !inTransition so input stays off if an exit fade began during the wait.
			EnableInteraction(!inTransition);

			VehicleInfo vinfo = vehicles.data[vehicleIndex];
			if(vinfo.GetCoinsCost() > GameData.GetTotalCoinCount())
			{
				transactionStatusText.text = Translation.Get("coinsforcars.notenough");
			}
			else
			{
				transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
				// Coins are spent, the vehicle unlocked and its bonus coins added before one Save.
				GameData.SpendCoinsOnProduct(vinfo.GetCoinsCost());
				GameData.SetVehicleUnlocked(vehicleIndex);
				GameData.AddCoinsByCoinsForCars(vinfo.bonusCoins);
				GameData.Save();
									
				Analytics.CoinsForProductEvent("Purchased", vinfo.id);
			}
			// Refresh ends in UpdateState, which hides the status text, so the next line shows it
			// again.
			Refresh();
			ToggleTransactionStatusText(true);
		});
	}

	void ToggleTransactionStatusText(bool active)
	{
		// True when the shown vehicle is owned.
		bool afford = GameData.GetVehicleAvailable (vehicles.data [currentVehicle].index);
		trialButtonBanner.SetActive (!active && !afford && !trialNoteObject.activeSelf && EvreToManager.Instance.IsRewardVideoAvailable);
		trialButtonBanner.SetActive (false);

		// The non-ad trial button shows only when no status message is up, the vehicle is not
		// owned and the trial note is hidden.
		noIAP_TrialBtn.gameObject.SetActive (!active && !afford && !trialNoteObject.activeSelf);
	
		// Exactly one of these two objects is active, depending on whether a reward video is
		// ready.
		noAds.SetActive (!EvreToManager.Instance.IsRewardVideoAvailable);
		hasAds.SetActive (EvreToManager.Instance.IsRewardVideoAvailable);
	}

	void OnTrialAdClosed() {
		GameManager.UnmuteGame ();
	}

	void OnTrialAdReward(string str, int duration) {
		// A duration of 0 or less grants nothing and just restores input and the panel.
		if (duration <= 0) {
			EnableInteraction(true);
			UpdateState();
			return;
		}
		GameManager.DelayInterstitialAd ();
		// The trial applies to the vehicle on screen when the reward arrives, and it is saved
		// before returning to Main.
		GameData.ActivateTrial (currentVehicle);
		GameData.Save();
		Analytics.FreeTrial(currentVehicle, true, true);
		ReturnToMain ();
	}

	/// <summary>
	/// Has an empty body, so calling it has no effect.
	/// </summary>
	public static void RegisterDeeplinkHandlers() {
	}
}
