/*
 * Drives the in-game HUD. Awake finds its child UI objects by path; after that the class reacts to
 * VehicleAbilityManager events by moving ability icons into three item slots. Each frame it
 * refreshes the icons' timer fills, slides and fades the armor row, and reads gamepad buttons.
 * Five parallel arrays share one index order (Missile, Shield, Armor, LMG, Hourglass), so one
 * ability index selects the matching root, fill, icon, button and mover. Stored pickups become
 * tappable icons that hand their use back to the ability manager, and the Left and Right panels
 * are shifted while a banner is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recent instance, giving other classes static access to the HUD.
    /// </summary>
    public static GameScreen instance;

    public Sprite[] cameraPerspectiveBrakes;
    public Sprite[] cameraPerspectiveBikes;
    /// <summary>
    /// Icon pair for the camera button: element 0 is shown when the view toggle or the saved
    /// CockpitView setting is on, element 1 otherwise.
    /// </summary>
    Sprite[] thisProjectPerspectiveIcons;
    Image cameraImage;
    GameObject[] abilityRoots;
    Image[] abilityFillIcons;
    Image[] abilityIcons;
    OscillatingMover[] abilityIconMovers;
    Button[] abilityButtons;
    Image[] armorIcons;
    /// <summary>
    /// One value per armor icon, from 0 (hidden, transparent, scaled to ARMOUR_ICON_SCALE_OUT) to 1
    /// (fully shown at scale 1), eased in Update.
    /// </summary>
    float[] armorIconStates;
    Color armorIconColor;
    RectTransform armorRect;
    const float ARMOUR_ICON_SCALE_OUT = 1.5f;
    float armorRowGap;
    Text pickupText;
    
    Animator textAnimator;
    Transform root;
    Transform[] itemSlot;
    Button cameraButton;
    Button screenshotButton;
    Button PauseButton;
    VehicleAbilityManager playerAbilities;
    GameObject StoredPickupHelper;
    RectTransform left;
    RectTransform right;
    public Keys keys;
    /// <summary>
    /// Translation keys indexed by ability index, in the same order as abilityRoots and the other
    /// ability arrays.
    /// </summary>
    private string[] abilityTranslationKeys = new string[]
    {
        "game.pickup.missiles",
        "game.pickup.shield",
        "game.pickup.armor",
        "game.pickup.lmg",
        "game.pickup.hourglass"
    };
    /// <summary>
    /// Static, so once the player has used a stored pickup the hint stays off for later GameScreen
    /// instances as well.
    /// </summary>
    private static bool bShouldDisplayStoredPickupHelper = true;

    void Awake()
    {
        instance = this;

        root = transform.Find("Root");

        // Every path below must exist under Root, because each Find result is used at once through
        // GetComponent or gameObject.
        abilityRoots = new GameObject[] {
            root.Find("Missile").gameObject, 
            root.Find("Shield").gameObject, 
            root.Find("Armor").gameObject, 
            root.Find("LMG").gameObject,
            root.Find("Hourglass").gameObject
        };
        abilityFillIcons = new Image[] {
            root.Find("Missile/Image").GetComponent<Image>(),
            root.Find("Shield/Image").GetComponent<Image>(),
            root.Find("Armor/Image").GetComponent<Image>(),
            root.Find("LMG/Image").GetComponent<Image>(),
            root.Find("Hourglass/Image").GetComponent<Image>()
        };
        abilityIcons = new Image[]
        {
            root.Find("Missile/Icon").GetComponent<Image>(),
            root.Find("Shield/Icon").GetComponent<Image>(),
            root.Find("Armor/Icon").GetComponent<Image>(),
            root.Find("LMG/Icon").GetComponent<Image>(),
            root.Find("Hourglass/Icon").GetComponent<Image>()
        };
        abilityButtons = new Button[]
        {
            root.Find("Missile/Icon").GetComponent<Button>(),
            root.Find("Shield/Icon").GetComponent<Button>(),
            root.Find("Armor/Icon").GetComponent<Button>(),
            root.Find("LMG/Icon").GetComponent<Button>(),
            root.Find("Hourglass/Icon").GetComponent<Button>()
        };
        abilityIconMovers = new OscillatingMover[]
        {
            root.Find("Missile").GetComponent<OscillatingMover>(),
            root.Find("Shield").GetComponent<OscillatingMover>(),
            root.Find("Armor").GetComponent<OscillatingMover>(),
            root.Find("LMG").GetComponent<OscillatingMover>(),
            root.Find("Hourglass").GetComponent<OscillatingMover>()
        };
        for (int listenerIndex = 0; listenerIndex < abilityButtons.Length; listenerIndex++)
        {
            int index = listenerIndex; // We have to create this temp variable, otherwise all the buttons will be bound to the last value in the array during runtime (end value)
            abilityButtons[index].onClick.AddListener(() => {
                OnStoredAbilityButtonClicked(index);
            });
        }

        var armorPanel = root.Find("ArmorDisplay").gameObject;
        StoredPickupHelper = root.Find("PowerupHint").gameObject;
        // The hint starts hidden and is only shown again by StoredPickupAbilityDisplayToggle while
        // bShouldDisplayStoredPickupHelper is true.
        StoredPickupHelper.SetActive(false);
        armorIcons = new Image[] {
            root.Find("ArmorDisplay/0").GetComponent<Image>(),
            root.Find("ArmorDisplay/1").GetComponent<Image>(),
            root.Find("ArmorDisplay/2").GetComponent<Image>()
        };
        // store the default colour for fade from greyscale
        armorIconColor = armorIcons[0].color;
        // array for active icon values
        armorIconStates = new float[armorIcons.Length];
        // set all icons inactive and zoomed out by default
        for (int i = 0; i < armorIcons.Length; i++)
        {
            armorIcons[i].gameObject.SetActive(false);
            armorIcons[i].transform.localScale = Vector3.one * ARMOUR_ICON_SCALE_OUT;
            armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, 0f);
            armorIconStates[i] = 0f;
        }
        armorRect = armorPanel.GetComponent<RectTransform>();
        // Half the horizontal distance between the first two armor icons, scaled by the panel's x
        // scale and negated. With icon 0 at x=0, icon 1 at x=40 and scale 1, it is -1*(0-40)/2 =
        // 20. Update multiplies it by the number of missing armor points to slide the row.
        armorRowGap = -armorRect.localScale.x * (armorIcons[0].GetComponent<RectTransform>().anchoredPosition.x - armorIcons[1].GetComponent<RectTransform>().anchoredPosition.x) / 2f;

        // Three slots named ItemSlot_01 to ItemSlot_03; AddItem fills them left to right and
        // RemoveItem closes the gaps.
        itemSlot = new Transform[3];
        for (int i = 0; i < itemSlot.Length; i++)
        {
            itemSlot[i] = root.Find("ItemSlot_0" + (i + 1));
        }
        cameraImage = root.Find("Camera/Image").GetComponent<Image>();
        cameraButton = root.Find("Camera").GetComponent<Button>();
        cameraButton.onClick.AddListener(ChangeCamera);

        textAnimator = root.Find("PickupName").GetComponent<Animator>();
        pickupText = root.Find("PickupName/Text").GetComponent<Text>();
        PauseButton = transform.Find("Pause").GetComponent<Button>();
        // The pause button pauses the game, plays the select sound and pushes a click event, then
        // shows an interstitial if one is available.
        PauseButton.onClick.AddListener(() =>
        {
            GameManager.instance.Pause();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);


            EventPush.PushEvent("click_pause");
            // The extra event is only pushed during the first non-quit game while its counter is
            // still zero.
            if (AppsflyerManager.FirstNonQuitGame && AppsflyerManager.FirstNonQuitGameTimes == 0)
            {
                EventPush.PushEvent("first_login_pause");
            }


            if (EvreToManager.Instance.IsInterstitialAvailable(""))
            {
                // Both callbacks are assigned before ShowInterstitial is called, so they are
                // already in place when this interstitial is shown.
                EvreToManager.Instance.interstitialShowCallback = () =>
                {
                    EventPush.PushEvent("interstitial_pause_show");
                };
                EvreToManager.Instance.interstitialClickCallBack = () =>
                {
                    EventPush.PushEvent("interstitial_pause_success");
                };
                EvreToManager.Instance.ShowInterstitial("");
            }



        });

        screenshotButton = transform.Find("Root/Screenshot").GetComponent<Button>();
        screenshotButton.onClick.AddListener(() =>
        {

            GameManager.instance.ScreenshotMode();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        });

        left = root.Find("Left").gameObject.GetComponent<RectTransform>();
        right = root.Find("Right").gameObject.GetComponent<RectTransform>();


        // These are static events, so OnDestroy removes the same handlers when the screen goes
        // away.
        EvreToManager.bannerShownCb += OnBannerShown;
        EvreToManager.bannerHideCb += OnBannerHide;

        KeyPickup.onKeyCollected += UpdateKeyNumber;
    }

    private void OnDestroy()
    {
        // The banner handlers are removed only while an EvreToManager instance still exists; the
        // key handler is removed in every case.
        if (EvreToManager.Instance)
        {
            EvreToManager.bannerShownCb -= OnBannerShown;
            EvreToManager.bannerHideCb -= OnBannerHide;
        }

        KeyPickup.onKeyCollected -= UpdateKeyNumber;
    }



    /// <summary>
    /// Hides the item, parks it under root, then moves every item in slots 1 and 2 back through
    /// AddItem into the first empty slot. Example: with A, B, C in slots 0, 1, 2, removing A moves
    /// B into slot 0 and then C into slot 1.
    /// </summary>
    void RemoveItem(Transform item)
    {
        item.gameObject.SetActive(false);
        item.SetParent(root, false);

        for (int i = 1; i < itemSlot.Length; i++)
        {
            if (itemSlot[i].childCount != 0)
                AddItem(itemSlot[i].GetChild(0));
        }
    }

    /// <summary>
    /// Places the item in the first empty slot at local position zero and activates it. If all
    /// three slots are occupied, the loop ends without moving or activating the item.
    /// </summary>
    void AddItem(Transform item)
    {
        for (int i = 0; i < itemSlot.Length; i++)
        {
            if (itemSlot[i].childCount == 0)
            {
                item.SetParent(itemSlot[i], false);
                item.localPosition = Vector3.zero;
                item.gameObject.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Subscribed to GameManager.onGameStarted in OnEnable; it shows the HUD root.
    /// </summary>
    void EnableRoot()
    {
        root.gameObject.SetActive(true);
    }

    void Start()
    {
        // Cached once for the fill and armor queries in Update.
        playerAbilities = GameManager.instance.playerVehicle.abilityManager;
        thisProjectPerspectiveIcons = cameraPerspectiveBrakes;

        // With no saved CockpitView key the icon defaults to element 1; a saved value of 1 picks
        // element 0, and any other value picks element 1.
        if (!PlayerPrefs.HasKey("CockpitView"))
        {
            cameraImage.sprite = thisProjectPerspectiveIcons[1];
        }

        else
        {
            cameraImage.sprite = PlayerPrefs.GetInt("CockpitView") == 1 ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }

        keys.UpdateKeyImages();
    }

    
    /// <summary>
    /// Raises the Left and Right panels by 108 units. OnBannerHide subtracts the same amount, so
    /// shown and hide calls must come in pairs or the panels drift.
    /// </summary>
    void OnBannerShown()
    {
        left.anchoredPosition = left.anchoredPosition + new Vector2(0, 108);
        right.anchoredPosition = right.anchoredPosition + new Vector2(0, 108);
    }

    void OnBannerHide()
    {
        left.anchoredPosition = left.anchoredPosition - new Vector2(0, 108);
        right.anchoredPosition = right.anchoredPosition - new Vector2(0, 108);
    }



    /// <summary>
    /// Subscriptions made here are undone in OnDisable. If a banner is already shown, OnBannerShown
    /// is called directly to apply the panel offset. Otherwise the banner is shown if it is loaded,
    /// or loaded and then presented.
    /// </summary>
    void OnEnable()
    {
        GameManager.onGameStarted += EnableRoot;
        VehicleAbilityManager.onPickupStatusChanged += PickupAbilityDisplayToggle;
        VehicleAbilityManager.onStoredPickupStatusChanged += StoredPickupAbilityDisplayToggle;

        if (!EvreToManager.Instance.IsBannerShown)
        {
            if (EvreToManager.Instance.IsBannerLoaded())
            {
                EvreToManager.Instance.ShowBanner();
            }
            else
            {
                EvreToManager.Instance.LoadAndPresentBanner();
            }
        }
        else
        {
            OnBannerShown();
        }
    }

    void OnDisable()
    {
        GameManager.onGameStarted -= EnableRoot;
        VehicleAbilityManager.onPickupStatusChanged -= PickupAbilityDisplayToggle;
        VehicleAbilityManager.onStoredPickupStatusChanged -= StoredPickupAbilityDisplayToggle;
        // Disabling the screen also hides the banner.
        EvreToManager.Instance.HideBanner();
    }

    /// <summary>
    /// The bool returned by ToggleView picks the icon: true shows element 0. Without a
    /// CameraManager the icon stays as it is, but the sound still plays.
    /// </summary>
    void ChangeCamera()
    {

        if (CameraManager.instance != null)
        {
            cameraImage.sprite = CameraManager.instance.ToggleView() ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        
    }

    /// <summary>
    /// Handles timed pickups; the enum value is cast directly to an index into the parallel arrays.
    /// Armor never takes a slot, because the armor row in Update draws it, so for armor the on
    /// event only shows the name and the off event does nothing. For other abilities an icon that
    /// is already visible returns early, so a repeated on event neither re-adds it nor repeats the
    /// text.
    /// </summary>
    void PickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn)
    {
        int index = (int)type;
        if (isOn)
        {
            if (type != Vehicle.Ability.Armor)
            {
                if (abilityRoots[index].activeSelf)
                    return;
                AddItem(abilityRoots[index].transform);
            }
            DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
        }
        else if (type != Vehicle.Ability.Armor)
            RemoveItem(abilityRoots[index].transform);
    }

    /// <summary>
    /// Uses a stored pickup from its icon. The button and raycast are turned off first so the icon
    /// can't be tapped twice. For index 2 (Armor) the icon is also taken out of its slot. The fill
    /// returns to scale 1, the mover restarts, and the hint is switched off for good.
    /// </summary>
    void OnStoredAbilityButtonClicked(int index)
    {
        abilityButtons[index].enabled = false;
        abilityIcons[index].raycastTarget = false;
        if (index == 2) StoredPickupAbilityDisplayToggle(Vehicle.Ability.Armor, false);
        GameManager.instance.playerVehicle.abilityManager.UseStoredAbility(index);
        DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
        abilityFillIcons[index].transform.localScale = new Vector3(1, 1, 1);
        abilityIconMovers[index].enabled = true;
        bShouldDisplayStoredPickupHelper = false;
        if (StoredPickupHelper.activeSelf)
        {
            StoredPickupHelper.SetActive(false);
        }
    }

    /// <summary>
    /// On: puts the icon in a slot, makes it tappable, stops its mover and shrinks the fill to
    /// 0.875; an icon that is already visible ignores the event. Off: removes the icon and restores
    /// the untappable state, the running mover and scale 1.
    /// </summary>
    void StoredPickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn)
    {
        int index = (int)type;
        if (isOn)
        {
            if (abilityRoots[index].activeSelf)
                return;
            AddItem(abilityRoots[index].transform);
            abilityButtons[index].enabled = true;
            abilityIcons[index].raycastTarget = true;
            abilityIconMovers[index].enabled = false;
            abilityFillIcons[index].transform.localScale = new Vector3(0.875f, 0.875f, 0.875f);
            if (bShouldDisplayStoredPickupHelper) StoredPickupHelper.SetActive(true);
        }
        else
        {
            RemoveItem(abilityRoots[index].transform);
            abilityButtons[index].enabled = false;
            abilityIcons[index].raycastTarget = false;
            abilityIconMovers[index].enabled = true;
            abilityFillIcons[index].transform.localScale = new Vector3(1, 1, 1);
        }
    }

    public void DisplayPickupText(string text)
    {
        pickupText.text = text;
        textAnimator.gameObject.SetActive(true);
        textAnimator.SetTrigger("Reset");
    }

    void Update()
    {
        // fill of icons that are not armor
        for (int i = 0; i < abilityRoots.Length; i++)
        {
            // Index 2 (Armor) is skipped because the icon row below shows armor. A fill of 0
            // disables the image altogether.
            if (abilityRoots[i].activeSelf && i != 2)
            {
                abilityFillIcons[i].fillAmount = playerAbilities.GetNormalizedTimeRemaining((Vehicle.Ability)i);
                abilityFillIcons[i].enabled = abilityFillIcons[i].fillAmount > 0;
            }
        }

        // armour overcharge
        Vector2 pos = armorRect.anchoredPosition;
        // Target offsets with 3 icons and a gap of 20: 3 points gives 0, 2 points gives 20, 1
        // point gives 40. Zero points is clamped to 1, so it also gives 40. The row moves at 256
        // units per unscaled second, so it keeps animating when the time scale is 0.
        float targetX = armorRowGap * (armorIcons.Length - Mathf.Max(1, playerAbilities.GetCurrentArmorPoints()));
        pos.x = Mathf.MoveTowards(pos.x, targetX, Time.unscaledDeltaTime * 256f);
        armorRect.anchoredPosition = pos;

        for (int i = 0; i < armorIcons.Length; i++)
        {
            bool used = i < playerAbilities.GetCurrentArmorPoints();
            // Each icon eases toward 1 while its index is below the current armor points and
            // toward 0 otherwise, taking 0.2 unscaled seconds for a full change. Alpha and scale
            // follow the value, and the icon stays active until it has fully faded.
            armorIconStates[i] = Mathf.MoveTowards(armorIconStates[i], used ? 1 : 0, Time.unscaledDeltaTime / 0.2f);
            armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, armorIconColor.a * armorIconStates[i]);
            armorIcons[i].transform.localScale = Vector3.one * Mathf.Lerp(ARMOUR_ICON_SCALE_OUT, 1f, armorIconStates[i]);
            armorIcons[i].gameObject.SetActive(used || armorIconStates[i] > 0f);
        }

        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.MENU))
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            GameManager.instance.Pause();
        }

        // The action button only works once the game has started and more than 5 units have been
        // travelled. It hides the hint for good, and pauses the game instead when
        // UseStoredAbilities returns false.
        if (GameManager.gameStarted && GameData.travelledDistance > 5f && Gamepad.GetButtonDown(Gamepad.Button.ACTION))
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            bShouldDisplayStoredPickupHelper = false;
            StoredPickupHelper.SetActive(false);
            if (!GameManager.instance.playerVehicle.abilityManager.UseStoredAbilities())
                GameManager.instance.Pause();
        }

        if (Gamepad.GetButtonDown(Gamepad.Button.CAMERA))
            ChangeCamera();

        if (Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT) && CameraManager.instance != null)
        {

            GameManager.instance.ScreenshotMode();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        }

        // The on-screen buttons are hidden every frame while a gamepad is in use and shown again
        // otherwise.
        if (Gamepad.UsingGamepad())
        {
            screenshotButton.gameObject.SetActive(false);
            cameraButton.gameObject.SetActive(false);
            PauseButton.gameObject.SetActive(false);
        }
        else
        {
            screenshotButton.gameObject.SetActive(true);
            cameraButton.gameObject.SetActive(true);
            PauseButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handler for KeyPickup.onKeyCollected; it redraws the key images.
    /// </summary>
    void UpdateKeyNumber()
    {
        keys.UpdateKeyImages();
    }
}
