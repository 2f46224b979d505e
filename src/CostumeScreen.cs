/*
 * Runs the costume selection screen. Costumes are split into three lists: unowned costumes for
 * each of the two driver dolls, and owned costumes. The player pages through the current list, and
 * the selected costume is previewed by copying its meshes and textures onto one of two scene
 * dolls. Start builds the lists, picks the starting list and position, and fades in. Every change
 * of list or position goes through SetCategory or SelectionCycle into UpdateState, which refreshes
 * labels, buttons and the preview. A coin purchase ends by rebuilding the lists with Refresh;
 * equipping a costume or starting a trial ends by fading to the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using TMPro;

public class CostumeScreen : MonoBehaviour
{
	CostumeInfoSet costumes;

	Transform xForm;

	/// <summary>
	/// Index into categorySet of the list being shown: 0 and 1 hold each driver's unowned costumes,
	/// and 2 holds owned costumes. It is -1 until the first SetCategory, so no position is saved
	/// back on that first call.
	/// </summary>
	int category = -1;

	/// <summary>
	/// True while fading in or out. It blocks the gamepad back button in Update and keeps the
	/// buttons disabled when a coin purchase finishes during a fade.
	/// </summary>
	bool inTransition = true;

	Text label;
	Text order;

	Button nextButton;
	Button prevButton;
	Button useButton;
	Button buyButton;
	Button exitButton;

	CopyTransform selectionHighlight;

	/// <summary>
	/// Position within categorySet[category]. A value of -1 from a failed FindIndex makes
	/// UpdateState do nothing.
	/// </summary>
	int selection;

	/// <summary>
	/// Costume whose meshes are currently on the preview doll. UpdateState skips reloading the
	/// model when the selected costume equals it.
	/// </summary>
	int currentCostume = -1;

	/// <summary>
	/// Remembered position for each list, so switching back to a list restores where the player
	/// was.
	/// </summary>
	int[] categorySelection = new int[CATEGORY_COUNT];
	/// <summary>
	/// Costume indices for each list, rebuilt by PopulateCostumeCategories.
	/// </summary>
	int[][] categorySet = new int[CATEGORY_COUNT][];
	const int CATEGORY_COUNT = 3;
	Button[] categoryButtons;

	Animator[] driverModels;

	MeshFilter[][] driverMeshes;

	/// <summary>
	/// Set before this screen starts to open it directly on a costume. Start consumes it and resets
	/// it to -1.
	/// </summary>
	public static int showThisCostume = -1;

	GameObject specialWindow;

	CostumeSpecialEffectsWindow costumeEffectsWindow;

	GameObject coinTab;
	Text coinAmountText;

	string[] prices;
	Text priceText;

	GameObject transactionStatus;
	Text transactionStatusText;

	bool isTransacting = false;

	Image labelBackground;

	bool bPostPurchase = false;

	SelectionCategoryContainer[] selectionCategoryContainers;

	Text currentCoinsText;
	GameObject currentCoins;

	PurchaseDialog purchaseDialog;
	GameObject availabilityNote;
	bool bShouldShowAvailabilityNote = false;

	GameObject packTab;
	Button goToPack;

	PackScreen packContentsScreen;
	AllPacksScreen allPacksScreen;

	/// <summary>
	/// Must be assigned in the Inspector, because Awake adds a listener to it without a null check.
	/// </summary>
	public Button noIAP_TrialBtn = null;
	public GameObject noAds = null;
	public GameObject hasAds = null;

	string currentCostumeBundleID;

	void Awake()
	{
		xForm = transform;

		driverModels = new Animator[]{
			GameObject.Find("DollMale").GetComponent<Animator>(),
			GameObject.Find("DollFemale").GetComponent<Animator>()
		};

		driverMeshes = new MeshFilter[][]{
			driverModels[0].GetComponentsInChildren<MeshFilter>(),
			driverModels[1].GetComponentsInChildren<MeshFilter>()
		};

		for (int i = 0; i < driverMeshes.Length; i++)
		{
			// Head meshes are dropped so that costume swaps in UpdateState replace only body
			// meshes. The remaining order must line up with the mesh order of each costume prefab.
			driverMeshes[i] = Array.FindAll(driverMeshes[i], mesh => mesh.transform.parent.name != "Head");
		}

		label = xForm.Find("CostumeName").GetComponent<Text>();
		order = xForm.Find("CostumeName/Order").GetComponent<Text>();

		labelBackground = xForm.Find("Gradient").GetComponent<Image>();

		exitButton = xForm.Find("Back").GetComponent<Button>();
		exitButton.onClick.AddListener(OnBackClicked);
		useButton = xForm.Find("Use").GetComponent<Button>();
		useButton.onClick.AddListener(OnUseClicked);

		// Button order matches the list numbers used everywhere: ToMale is 0, ToFemale is 1,
		// ToOwned is 2.
		categoryButtons = new Button[]{
			xForm.Find("ToMale").GetComponent<Button>(),
			xForm.Find("ToFemale").GetComponent<Button>(),
			xForm.Find("ToOwned").GetComponent<Button>()
		};

		categoryButtons[0].onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			SetCategory(0);
		});

		categoryButtons[1].onClick.AddListener(() =>
									{
										AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
										SetCategory(1);
									});

		categoryButtons[2].onClick.AddListener(() =>
											  {
													AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
													SetCategory(2);
											  });

		selectionHighlight = xForm.Find("SelectionHighlight").GetComponent<CopyTransform>();

		nextButton = xForm.Find("BodyNext").GetComponent<Button>();
		nextButton.onClick.AddListener(() =>
										{
											AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
											SelectionCycle(1);
										});

		prevButton = xForm.Find("BodyPrevious").GetComponent<Button>();
		prevButton.onClick.AddListener(() =>
										{
											AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
											SelectionCycle(-1);
										});

		buyButton = xForm.Find("Buy").GetComponent<Button>();
		buyButton.onClick.AddListener(OnBuyClicked);
		priceText = buyButton.transform.GetChild(0).GetComponent<Text>();

		var transactionStatusTransform = xForm.Find("TransactionStatus");
		transactionStatus = transactionStatusTransform.gameObject;
		transactionStatusText = transactionStatusTransform.GetChild(0).GetComponent<Text>();

		costumes = CostumeInfoSet.instance;

		selectionCategoryContainers = new SelectionCategoryContainer[CATEGORY_COUNT];
		selectionCategoryContainers[0] = categoryButtons[0].GetComponent<SelectionCategoryContainer>();
		selectionCategoryContainers[1] = categoryButtons[1].GetComponent<SelectionCategoryContainer>();
		selectionCategoryContainers[2] = categoryButtons[2].GetComponent<SelectionCategoryContainer>();

		bPostPurchase = false;

		costumeEffectsWindow = GetComponentInChildren<CostumeSpecialEffectsWindow>();

		specialWindow = xForm.Find("SpecialWindow").gameObject;
		coinTab = specialWindow.transform.Find("CoinTab").gameObject;
		coinAmountText = coinTab.transform.Find("Coins").GetComponent<Text>();

		currentCoinsText = xForm.Find("Coins/Text").gameObject.GetComponent<Text>();
		currentCoins = xForm.Find("Coins").gameObject;
		currentCoins.SetActive(false);

		purchaseDialog = xForm.parent.Find("PurchaseDialog").GetComponent<PurchaseDialog>();
		availabilityNote = xForm.Find("AvailabilityNote").gameObject;
		availabilityNote.SetActive(false);

		packContentsScreen = xForm.parent.GetComponentInChildren<PackScreen>(true);
		allPacksScreen = xForm.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

		packTab = xForm.Find("PackWindow").gameObject;
		goToPack = packTab.transform.Find("Button").GetComponent<Button>();
		goToPack.onClick.AddListener(GoToPack);

		noIAP_TrialBtn.onClick.AddListener(OnTrialClick);
	}

	void GoToPack()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		// Opens the pack that UpdateState found for the last shown costume, then hides this
		// screen.
		allPacksScreen.GoToPack(currentCostumeBundleID);
		this.gameObject.SetActive(false);
	}

	public void UpdateCoinDisplay()
	{
		string coins = GameData.GetTotalCoinCount().ToString();
		currentCoinsText.text = coins;
	}

	void OnEnable()
	{
		SetFirstButton();

		EvreToManager.Instance.HideBanner();
	}

	void OnDisable()
	{

	}

	void Start()
	{
		inTransition = true;
		// Buttons stay disabled until the fade-in callback clears inTransition.
		EnableInteraction(false);

		Fader.instance.FadeIn(0.15f, true, () =>
		{
			inTransition = false;
			EnableInteraction(!inTransition);
		});

		QualitySettings.shadowDistance = 10.0f;

		PopulateCostumeCategories();

		int[] initialCostumes;

		try
		{
			// If a driver has no unowned costumes, indexing [0] throws, and the catch falls back
			// to 0 for that driver only.
			initialCostumes = new int[]{
				categorySet[0][0],
				categorySet[1][0],
				GameData.GetCostume(GameData.GetDriver())
			};
		}
		catch (Exception)
		{
			initialCostumes = new int[]{
				categorySet[0].Length > 0 ? categorySet[0][0] : 0,
				categorySet[1].Length > 0 ? categorySet[1][0] : 0,
				GameData.GetCostume(GameData.GetDriver())
			};
		}

		// Starting positions are the first unowned costume of each driver and the equipped costume
		// in the owned list. FindIndex yields -1 when the costume is absent, for example the 0
		// fallback for an empty list.
		for (int i = 0; i < CATEGORY_COUNT; i++)
		{
			categorySelection[i] = Array.FindIndex(categorySet[i], costume => costume == initialCostumes[i]);
		}

		// A pending costume request takes priority over an active trial costume. If neither
		// exists, the owned list opens.
		if (showThisCostume > -1)
		{
			GoToCostume(showThisCostume);
			showThisCostume = -1;
		}
		else if (CostumeTrialManager.CurrentTrialIndex != -1)
		{
			GoToCostume(CostumeTrialManager.CurrentTrialIndex);
		}
		else
		{
			SetCategory(2);
		}

		UpdateState();

		// One slot per costume. Entries stay null unless filled, and OnBuyClicked treats a null
		// entry as having no money price.
		prices = new string[costumes.data.Length];
		bShouldShowAvailabilityNote = false;

		if (GameData.HasInAppPurchasedAnything())
		{
			this.transform.Find("PurchaseNote").gameObject.SetActive(false);
		}
	}

	int[] MakeCostumeIndexList(CostumeItemInfo[] costumes, bool inverseResult = false)
	{
		return MakeCostumeIndexList(Array.ConvertAll(costumes, info => info.index), inverseResult);
	}

	int[] MakeCostumeIndexList(int[] costumes, bool inverseResult = false)
	{
		// Precedence groups this as (!inverseResult == owned) && (available_store || owned). With
		// inverseResult false it keeps owned costumes; with true it keeps unowned costumes flagged
		// available_store. Here info is a costume index, and this.costumes is needed because the
		// parameter hides the field.
		return Array.FindAll(costumes, info => !inverseResult ==
											   GameData.GetCostumeAvailable(info) && (this.costumes.data[info].available_store || GameData.GetCostumeAvailable(info)));
	}

	void SelectionCycle(int direction)
	{
		int max = categorySet[category].Length;

		selection += direction;

		// Wraps around at both ends: with 5 costumes, 4 + 1 becomes 0 and 0 - 1 becomes 4.
		if (selection >= max)
		{
			selection = 0;
		}
		else if (selection <= -1)
		{
			selection = max - 1;
		}

		UpdateState();
	}

	void SetCategory(int index, bool force = false)
	{
		// force skips saving the old position. GoToCostume relies on this: it has just written
		// categorySelection for the target list, and a save would overwrite that when the target
		// is already the current list.
		if (force == false)
		{
			if(category >= 0)
			{
				categorySelection[category] = selection;
			}

		}
		category = index;
		selection = categorySelection[category];
		labelBackground.color = selectionCategoryContainers[category].BGColor;

		selectionHighlight.target = categoryButtons[category].transform;

		// Passing true skips the jump to the owned list, so an explicit list choice sticks.
		UpdateState(true);
	}

	void OnBackClicked()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		ReturnToMain();
	}

	void OnUseClicked()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		var selectedCostume = costumes.data[categorySet[category][selection]];

		// Equipping any costume ends a running trial first.
		if (CostumeTrialManager.HasTrial())
		{
			CostumeTrialManager.Reset();
		}

		// The driver is taken from the costume, so equipping also switches to that costume's
		// driver.
		GameData.SetCostume(selectedCostume.driver, selectedCostume.index);
		GameData.SetDriver(selectedCostume.driver);
		GameData.Save();

		ReturnToMain();
	}

	void ReturnToMain()
	{
		inTransition = true;
		EnableInteraction(false);

		Fader.instance.FadeOut(0.15f, true, () =>
		{
			SceneManager.LoadScene(SceneEnum.Main.ToString());
		});
	}

	void Update()
	{
		// Back is ignored during fades, during coin purchases and while the pack contents screen
		// is open.
		if (!inTransition && !isTransacting && !packContentsScreen.gameObject.activeSelf)
		{
			if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
			{
				OnBackClicked();
			}
		}
	}

	void EnableInteraction(bool enable)
	{
		buyButton.interactable = enable;
		useButton.interactable = enable;
		exitButton.interactable = enable;
		nextButton.interactable = enable;
		prevButton.interactable = enable;

		foreach (var button in categoryButtons)
		{
			button.interactable = enable;
		}

		// Gamepad focus is only set when the buttons become usable again.
		if (enable)
		{
			SetFirstButton();
		}
	}

	void SetFirstButton()
	{
		// Reads as bPostPurchase ? (current costume owned ? useButton : buyButton) : exitButton.
		Gamepad.SetFirstButtonForNavigation(bPostPurchase ? GameData.GetCostumeAvailable(currentCostume) ? useButton : buyButton : exitButton);
	}

	public void GoToCostume(int id)
	{
		CostumeItemInfo info = CostumeInfoSet.instance.data[id];

		// Owned costumes are found in list 2; unowned ones in the list numbered by their driver.
		int category = GameData.GetCostumeAvailable(id) ? 2 : info.driver;
		categorySelection[category] = Array.FindIndex(categorySet[category], idx => idx == id);
		SetCategory(category, true);
	}

	public void Refresh()
	{
		PopulateCostumeCategories();
		UpdateState();
	}

	public void PopulateCostumeCategories()
	{
		categorySet[0] = MakeCostumeIndexList(costumes.driverSet[0], true);
		categorySet[1] = MakeCostumeIndexList(costumes.driverSet[1], true);
		categorySet[2] = MakeCostumeIndexList(costumes.data);

		for (int i = 0; i < CATEGORY_COUNT; i++)
		{
			// An empty list hides its category button.
			categoryButtons[i].gameObject.SetActive(categorySet[i].Length > 0);
		}
	}

	void UpdateState(bool ignoreCategoryHijack = false)
	{
		// Returns early for position -1, which FindIndex gives when a costume is missing from the
		// list.
		if (selection < 0)
		{
			return;
		}

		// After a purchase, Refresh calls this without the flag. The costume on the doll is now
		// owned and gone from its unowned list, so the screen jumps to it in the owned list
		// instead.
		if (!ignoreCategoryHijack && GameData.GetCostumeAvailable(currentCostume) && category != 2)
		{
			categorySelection[2] = Array.FindIndex(categorySet[2], idx => idx == currentCostume);
			SetCategory(2, true);
			return;
		}

		int costume = categorySet[category][selection];
		CostumeItemInfo info = costumes.data[costume];
		int driver = info.driver;

		string costumeId = info.GetId();
		currentCostumeBundleID = allPacksScreen.GetPackID(costumeId);

		if (!String.IsNullOrEmpty(currentCostumeBundleID))
		{
			packTab.transform.Find("Text").GetComponent<Text>().text = Translation.Format("pack.partof", allPacksScreen.GetPackName(currentCostumeBundleID));

			packTab.SetActive(true);
		}
		else
		{
			packTab.SetActive(false);
		}

		costumeEffectsWindow.UpdateState(info.specialAbility, info.objectTrail);

		if (info.bonusCoins > 0)
		{
			coinTab.SetActive(true);
			coinAmountText.text = Translation.Format("costumes.coins", info.bonusCoins);
		}
		else
		{
			coinTab.SetActive(false);
		}

		label.text = info.label;

		// For example, the third of seven costumes shows 3/7.
		order.text = string.Format("{0}/{1}", selection + 1, categorySet[category].Length);

		bool isAvailable = GameData.GetCostumeAvailable(info.index);

		bool canPurchase = false;
		// Only coin purchases set canPurchase here.
		canPurchase |= info.GetCanPurchaseWithCoins();

		// Buy shows for unowned costumes that can be bought with coins. The availability note
		// shows, when enabled, for unowned ones that cannot. Use shows for owned costumes, and the
		// trial button for any unowned one.
		buyButton.gameObject.SetActive(!isAvailable && (canPurchase));
		availabilityNote.SetActive(!isAvailable && !canPurchase && bShouldShowAvailabilityNote);
		useButton.gameObject.SetActive(isAvailable);
		noIAP_TrialBtn.gameObject.SetActive(!isAvailable);
		hasAds.SetActive(EvreToManager.Instance.IsRewardVideoAvailable);
		noAds.SetActive(!EvreToManager.Instance.IsRewardVideoAvailable);

		ToggleTransactionStatusText(false);

		// The text and buttons above refresh on every call; the preview below is rebuilt only when
		// the costume changes.
		if (costume == currentCostume)
		{
			return;
		}

		for (int i = 0; i < driverModels.Length; i++)
		{
			driverModels[i].gameObject.SetActive(driver == i);
		}

		VehicleInfo vehicle = VehicleInfoSet.instance.data[GameData.GetVehicle()];

		// Costume 0 uses the current vehicle's locked-driver prefab when that vehicle has one. The
		// instance is only a temporary source of meshes and textures and is destroyed after
		// copying.
		GameObject model = UnityEngine.Object.Instantiate(costume == 0 && vehicle.HasLockedDriver() ? vehicle.LoadLockedDriverPrefab() : info.LoadPrefab());
		MeshFilter[] modelMeshes = model.GetComponentsInChildren<MeshFilter>();

		// Prefab mesh i overwrites doll mesh i, so the doll needs at least as many non-head meshes
		// as the prefab has meshes.
		for (int i = 0; i < modelMeshes.Length; i++)
		{
			driverMeshes[driver][i].sharedMesh = modelMeshes[i].mesh;
			driverMeshes[driver][i].GetComponent<MeshRenderer>().material.mainTexture = modelMeshes[i].GetComponent<MeshRenderer>().material.mainTexture;
		}

		UnityEngine.Object.Destroy(model);

		// A new animator controller loads only when the name differs, but the costume trigger
		// fires either way.
		if (driverModels[driver].runtimeAnimatorController.name != info.animName)
		{
			driverModels[driver].runtimeAnimatorController = Resources.Load(info.GetAnimationPath()) as RuntimeAnimatorController;
		}
		driverModels[driver].SetTrigger("OnNewCostume");

		currentCostume = costume;

		// The coin display updates only when the preview changes.
		UpdateCoinDisplay();
	}

	void OnBuyClicked()
	{
		int index = categorySet[category][selection];

		// Buying an already owned costume does nothing.
		if (GameData.GetCostumeAvailable(index))
		{
			return;
		}

		CostumeItemInfo info = costumes.data[index];

		int coinCost = info.GetCoinsCost();
		int totalCoins = GameData.GetTotalCoinCount();

		// A money price exists only when prices has been allocated by Start and holds an entry for
		// this costume.
		bool purchaseWithMoney = prices != null && prices[info.index] != null ? true : false;
		bool purchaseWithCoins = info.GetCanPurchaseWithCoins();

		purchaseDialog.Show(purchaseWithCoins, purchaseWithMoney, info.GetCoinsCost(), purchaseWithMoney ? prices[info.index] : "ERROR", info.label, result =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			// A result of 1 from the dialog starts the coin purchase; any other result does
			// nothing here.
			if (result == 1)
			{
				CoinsForProductTransaction(info.index);
			}
      });
	}

	void StartTransaction(string product)
	{
		isTransacting = true;
		EnableInteraction(false);
	}

	void CoinsForProductTransaction(int costumeIndex)
	{
		isTransacting = true;
		EnableInteraction(false);

		ToggleTransactionStatusText(true);
		transactionStatusText.text = Translation.Get("iap.purchasing");

		// Coins are checked after the 3-second wait, so the count at that moment decides success,
		// not the count when the dialog closed.
		Global.After(new WaitForSeconds(3.0f), () =>
		{
			isTransacting = false;
			// Buttons stay disabled if a fade started during the wait.
			EnableInteraction(!inTransition);

			CostumeItemInfo info = costumes.data[costumeIndex];

			if (info.GetCoinsCost() > GameData.GetTotalCoinCount())
			{
				transactionStatusText.text = "Not enough coins";
			}
			else
			{
				transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
				GameData.SpendCoinsOnProduct(info.GetCoinsCost());
				GameData.SetCostumeUnlocked(costumeIndex);
				GameData.Save();
				Analytics.CoinsForProductEvent("Purchased", info.GetId());
			}
			// Refresh rebuilds the lists, which moves a bought costume to the owned list through
			// UpdateState. UpdateState hides the status text, so it is shown again afterwards.
			Refresh();
			ToggleTransactionStatusText(true);
		}
		);
	}

	void ToggleTransactionStatusText(bool active)
	{
		transactionStatus.SetActive(active);
	}

	public static void RegisterDeeplinkHandlers()
	{
	}

	private void OnTrialClick()
    {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		// Nothing happens when no reward video is available.
		if (EvreToManager.Instance.IsRewardVideoAvailable)
        {
			EventPush.PushEvent("click_try");
			EvreToManager.Instance.rewardVideoCallBack = () =>
			{
				OnTrialAdReward();
				EventPush.PushEvent("video_try_success");
			};
			EvreToManager.Instance.rewardVideoCancelCallBack = OnTrialAdClosed;
			EvreToManager.Instance.rewardVideoShowCallback = () => { EventPush.PushEvent("video_try_show"); };
			EnableInteraction(false);
			// The game is muted while the video plays; both the reward and close callbacks unmute
			// it.
			GameManager.MuteGame();
			EvreToManager.Instance.ShowRewardVideo(null);
		}
			
	}

	private void OnTrialAdReward()
    {
		CostumeItemInfo info = costumes.data[categorySet[category][selection]];
		GameManager.UnmuteGame();
		// The trial is recorded for currentCostume, the costume on the preview doll, with the
		// selected costume's driver. The main scene then loads.
		CostumeTrialManager.Activate(currentCostume, info.driver);
		PlayerPrefs.Save();
		ReturnToMain();
	}

	private void OnTrialAdClosed()
    {
		GameManager.UnmuteGame();
	}
}
