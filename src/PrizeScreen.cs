/*
 * Runs a prize screen where the player picks a car or a costume, watches it revealed and then
 * equips it or backs out. Enabling spawns a prize system prefab and shows a banner with one button
 * per prize type that has eligible items, or skips the banner when OnlyGetReward is set. Init
 * subscribes to the camera controller's reveal and select events and passes it the car flag. The
 * select event leads to CollectPrize, which unlocks, charges and saves, and the reveal event shows
 * the name with a Use or Continue button. UsePrize equips the prize and moves on, while back
 * destroys the prefab and returns to an earlier screen.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class PrizeScreen : MonoBehaviour
{
    /// <summary>
    /// Being a struct, an element read from the list is a copy, so changes must be written back
    /// into the list.
    /// </summary>
    private struct PrizeButtonPair
    {
        public Button button;
        public Transform parent;
        public float scaler;

        public static PrizeButtonPair Create(Button _button, Transform _parent)
        {
            PrizeButtonPair p;

            p.button = _button;
            p.parent = _parent;
            p.scaler = 1.0f;

            return p;
        }
    }

    public static System.Action onCoinsChanged;
    public static System.Action onPrizeScreenOpened;
    public static event System.Action onPrizeScreenClosed;

    GameObject prizeScreenSystem;
    Button useButton;
    Button backButton;
    public Button continueBtn;
    GameObject labelBanner;
    GameObject text_youWon;
    GameObject text_pick;
    Text text_carName;
    Text coinsLabel;
    Transform pickBanner;
    Button pickCarButton;
    Button pickCostumeButton;

	/// <summary>
	/// Eases each pick button's parent toward a target scale: with a gamepad, 1.25 for the selected
	/// button and 0.875 for the others, otherwise 1.0. Each call covers 45% of the remaining gap,
	/// so going from 1.0 toward 1.25 the first step gives 1.1125.
	/// </summary>
	void UpdateButtonPairs()
	{
		for(int i = 0; i < prizeButtons.Count; i++)
		{
			float destinationScale = 1.0f;

			if(Gamepad.UsingGamepad())
			{
				if(Gamepad.GetCurrentlySelected() == prizeButtons[i].button.gameObject)
				{
					destinationScale = 1.25f;
				}
				else
				{
					destinationScale = 0.875f;
				}
			}
			else
			{
				destinationScale = 1.0f;
			}

			PrizeButtonPair pair = prizeButtons[i];

			pair.scaler += (destinationScale - pair.scaler) * 0.45f;
			// Without this store the scaler would reset on every call and the easing would never
			// advance.
			prizeButtons[i] = pair;
			prizeButtons[i].parent.localScale = new Vector3(pair.scaler, pair.scaler, pair.scaler);
		}
	}

    /// <summary>
    /// Child lookups go by hierarchy path, so renamed children break these lines; continueBtn is
    /// not looked up and must already be assigned.
    /// </summary>
    void Awake()
	{
        Transform root = this.transform;
        this.backButton = root.Find("Back").GetComponent<Button>();
        this.backButton.onClick.AddListener(OnBackPressed);
        this.useButton = root.Find("Use").GetComponent<Button>();
        this.useButton.onClick.AddListener(UsePrize);

        continueBtn.onClick.AddListener(OnBackPressed);

        this.coinsLabel = this.transform.Find("Coin/Text").GetComponent<Text>();
        this.coinsLabel.text = GameData.GetTotalCoinCount().ToString();

        this.labelBanner = root.Find("BG").gameObject;
        this.text_youWon = root.Find("Text_YouWon").gameObject;
        this.text_pick = root.Find("BG/Text_Pick").gameObject;
        this.text_carName = root.Find("BG/Text_CarName").GetComponent<Text>();

        pickBanner = this.transform.Find("PickPrizeTypeBanner");
        pickCarButton = pickBanner.Find("RewardCar/Button").GetComponent<Button>();
        pickCostumeButton = pickBanner.Find("RewardCostume/Button").GetComponent<Button>();

        // Car comes first and costume second, matching the scaling loop's list order.
        prizeButtons.Clear();
        prizeButtons.Add(PrizeButtonPair.Create(pickCarButton, pickCarButton.transform.parent));
        prizeButtons.Add(PrizeButtonPair.Create(pickCostumeButton, pickCostumeButton.transform.parent));

        // Choosing a prize type starts the reveal with that type.
        this.pickCarButton.onClick.AddListener(() => 
		{
			this.Init(true);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});

        this.pickCostumeButton.onClick.AddListener(() =>
		{
			this.Init(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});
	}

    void OnEnable()
	{
        // A reward gives one prize slot, a purchase gives three.
        PrizeScreenCameraController.PRIZE_COUNT = (PrizeScreen.OnlyGetReward) ? 1 : 3;

        // A fresh prefab is created on each enable and is destroyed in OnBackPressed.
        this.prizeScreenSystem = (GameObject)Instantiate(   Resources.Load(Global.ResourceRoot + "/UIPrizeSystem"), 
                                                            Vector3.zero, 
                                                            Quaternion.identity  );

        CostumeItemInfo[] eligibleCostumes = GameData.GetEligiblePrizeCostumes();
        VehicleInfo[] eligibleCars = GameData.GetEligiblePrizeCars();

        if(onPrizeScreenOpened != null)
        {
            onPrizeScreenOpened();
        }

        Gamepad.SetFirstButtonForNavigation(this.pickCarButton);
        CommonScreen.instance.ToggleDistances(false);
        // A prize type with no eligible items has its choice hidden.
        pickCostumeButton.transform.parent.gameObject.SetActive(eligibleCostumes.Length > 0);
        pickCarButton.transform.parent.gameObject.SetActive(eligibleCars.Length > 0);

        // Reward mode skips the choice and uses the static isCar value already set.
        if(OnlyGetReward)
        {
            Init(isCar);            
        }

    }

    /// <summary>
    /// Hides the choice, resets the labels and buttons to the picking state and starts the
    /// controller with the chosen type.
    /// </summary>
    public void Init(bool carPrize)
    {
        pickBanner.gameObject.SetActive(false);

        PrizeScreen.isCar = carPrize;
        // These handlers are removed again in OnDisable.
        PrizeScreenCameraController.onPrizeRevealed += this.DisplayText;
        PrizeScreenCameraController.onPrizeSelected += this.PrizeSelected;

        this.labelBanner.SetActive(true);
        this.text_pick.SetActive(true);
        this.text_pick.GetComponent<Text>().text = carPrize ? Translation.Get("prizescreen.pickacar") : Translation.Get("prizescreen.pickacostume");
        this.text_youWon.SetActive(false);
        this.text_carName.gameObject.SetActive(false);
        this.useButton.gameObject.SetActive(false);
        this.continueBtn.gameObject.SetActive(false);

        this.prizeScreenSystem.GetComponent<PrizeScreenCameraController>().Init(PrizeScreen.isCar, PrizeScreen.OnlyGetReward);
        Gamepad.SetFirstButtonForNavigation(this.pickCarButton);
    }

    void OnDisable()
	{
        PrizeScreenCameraController.onPrizeRevealed -= this.DisplayText;
        PrizeScreenCameraController.onPrizeSelected -= this.PrizeSelected;

        if(onPrizeScreenClosed != null)
        {
            onPrizeScreenClosed();
        }
    }

    /// <summary>
    /// Runs the easing on the fixed step, so its speed follows the physics rate rather than the
    /// frame rate.
    /// </summary>
    void FixedUpdate()
	{
		UpdateButtonPairs();
	}

	void Update()
	{
    }

    /// <summary>
    /// Returns to GameOver if that was the last screen and to Start otherwise, after putting the
    /// widgets back in their initial pick state.
    /// </summary>
    void OnBackPressed()
    {
        HUDManager.Screen ret_to = HUDManager.instance.GetLastScreen() == HUDManager.Screen.GameOver ? HUDManager.Screen.GameOver : HUDManager.Screen.Start;

        Destroy(this.prizeScreenSystem);

        pickBanner.gameObject.SetActive(true);

        this.labelBanner.SetActive(false);
        this.text_pick.SetActive(true);
        this.text_youWon.SetActive(false);
        this.text_carName.gameObject.SetActive(false);
        this.useButton.gameObject.SetActive(false);
        this.continueBtn.gameObject.SetActive(false);

        HUDManager.instance.GoToScreen(ret_to);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        AudioManager.instance.DipMusic();

        GameManager.instance.HideUIVehicle();
    }

    /// <summary>
    /// Converts the controller's chosen slot into a data index through its prizeInfo array.
    /// </summary>
    void PrizeSelected()
    {
        PrizeScreenCameraController prizeController = PrizeScreenCameraController.instance;
        this.CollectPrize(prizeController.prizeInfo[prizeController.selectedPrizeIndex].index);
    }

    /// <summary>
    /// Availability is read before unlocking, so analytics report whether the item was already
    /// available.
    /// </summary>
    void CollectPrize(int _selection) 
    {
        this.text_pick.SetActive(false);
        this.selection = _selection;

        bool wasAvailable = false;

        if (isCar)
        {
            VehicleInfo vinfo = VehicleInfoSet.instance.data[selection];
            this.text_carName.text = vinfo.getVehicleName().ToUpper() + "!";
            wasAvailable = GameData.GetVehicleAvailable(this.selection);
            GameData.SetVehicleUnlocked(this.selection);
        }
        else
        {
            CostumeItemInfo cinfo = CostumeInfoSet.instance.data[selection];
            this.text_carName.text = cinfo.label.ToUpper() + "!";
            wasAvailable = GameData.GetCostumeAvailable(this.selection);
            GameData.SetCostumeUnlocked(this.selection);
        }

        // Reward prizes are free; bought prizes cost 500 coins.
        if(!OnlyGetReward)
        {
            GameData.SpendCoinsOnPrize(500);
        }
        
        GameData.AddPrizeCollected();

        // Progress is saved before analytics and coin listeners run.
        GameData.Save();

        if(isCar)
        {
            Analytics.PrizeAwarded(this.selection, wasAvailable);
        }
        else
        {
            Analytics.PrizeCostumeAwarded(this.selection, wasAvailable);
        }

        if(onCoinsChanged != null)
        {
            onCoinsChanged();
        }
        this.UpdateCoinDisplay();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CoinPickup);
        AudioManager.instance.DipMusic();

        Gamepad.SetFirstButtonForNavigation(this.useButton);
	}

    void DisplayText()
    {
        this.text_youWon.SetActive(true);
        this.text_carName.gameObject.SetActive(true);
        // When a ChestDialog instance exists, Continue is shown instead of Use, and both buttons
        // lead away from the screen.
        if (ChestDialog.Instance == null) {
            this.useButton.gameObject.SetActive(true);
        } else {
            continueBtn.gameObject.SetActive(true);
        }
    }

    void EnableInteraction(bool enable)
    {
        this.useButton.interactable = enable;
        this.backButton.interactable = enable;
    }

    void UpdateCoinDisplay()
	{
        this.coinsLabel.text = GameData.GetTotalCoinCount().ToString();
    }

    /// <summary>
    /// Equips the collected prize using the selection stored by CollectPrize, then saves and
    /// disables the buttons before leaving the screen.
    /// </summary>
    void UsePrize()
    {
        if(isCar)
        {
            GameData.CancelTrial();
            GameData.SetVehicle(selection);
            Analytics.VehicleSelected(selection);
        }
        else
        {
            // A costume belongs to one driver, so that driver is selected along with it.
            int char_index = CostumeInfoSet.instance.data[selection].driver;
            GameData.SetCostume(char_index, selection);
            GameData.SetDriver(char_index);
            Analytics.CostumeSelected(selection);
        }
        
        GameData.Save();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        EnableInteraction(false);
        
        // A costume chosen after the trial is complete opens vehicle selection instead of
        // restarting.
        if(!isCar && GameData.IsTrialComplete())
        {
            GameManager.instance.LoadVehicleSelectionScene(true, false);
            return;
        }

        EvreToManager.Instance.HideBanner();
        GameManager.instance.Restart(false, true, false);
    }

    /// <summary>
    /// Shared by every instance and read by OnEnable, CollectPrize and UsePrize.
    /// </summary>
    public static bool isCar = false;
    /// <summary>
    /// Stays -1 until CollectPrize stores a data index.
    /// </summary>
    int selection = -1;
    public static bool OnlyGetReward = false;

    List<PrizeButtonPair> prizeButtons = new List<PrizeButtonPair>();
}
