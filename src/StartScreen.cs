using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class StartScreen : MonoBehaviour
{
    public static bool quickRestart = false;
    static bool manualThemeChange = false;
    static bool showSplash = true;
    bool screenTransitioning = true;
    bool fading = true;
    Color startColor = Color.white;
    Color endColor = new Color(255f, 255f, 255f, 0f);
    GameObject splashUI;
    GameObject mainUI;
    [SerializeField]
    public ChallengeScreen challengeScreen;
    Canvas canvas;
    Button vehicleButton;
    Button startButton;
    Button costumeButton;
    Button settingsButton;
    Button compassButton;

    Transform bannerRoot;
    Transform earnShieldRoot;
    Transform earnLMGRoot;
    Transform earnMissileRoot;
    Button earnShieldButton;
    Button earnLMGButton;
    Button earnMissileButton;
    float t = 0;
    Text startGameInfo;
    const string SHIELD_AD_PLACEMENT_NAME = "ad_item";
    const string MISSILE_AD_PLACEMENT_NAME = "ad_item";
    const string LMG_AD_PLACEMENT_NAME = "ad_item";
    DynamicDialog notificationPopup;
    DynamicDialog xPromotionPopup;
    [System.NonSerialized]
    public Button xPromotionButton;
    public RectTransform xPromoRect;
    GameObject yesNoDialogObj;
    bool themeSelectDisabled;
    Sprite randomThemeIcon;
    SdfImage themeImage;
    Button themeButton;
    GameObject themeMenu;
    Button[] themeMenuButtons;
    bool themeMenuOpening;
    Text themeNameDisplay;
    Animator themeNameAnimator;

    Button enterMainButton;

    public static event System.Action onEasterEggHatched;

    /* Easter Egg: Repeatedly tap the head in the Start Screen. */
    public LayerMask easterEggMask;
    GameObject easterEggTrigger;
    const float TAP_TIME_WINDOW = 0.25f;
    private float nextTouchTime = 0;
    int bigHeadTapCount = 0;
    const int TAP_COUNT_REQUIRED = 7;
    const float EGG_RAY_DISTANCE = 50f;

    private bool eggHatched = false;

    void UpdateButtonPairs()
    {
        for (int i = 0; i < rewardVideoButtons.Count; i++)
        {
            float targetScaling = 1f;
            if (Gamepad.UsingGamepad())
            {
                 targetScaling = Gamepad.GetCurrentlySelected() == rewardVideoButtons[i].button.gameObject ? 1.125f : 1f;
            }
            else
            {
                targetScaling = 1f;
            }
            AdButtonPair curButtonPair = rewardVideoButtons[i];
            curButtonPair.scaler += (targetScaling - curButtonPair.scaler)*.45f;
            rewardVideoButtons[i] = curButtonPair;
            rewardVideoButtons[i].parent.transform.localScale = new Vector3(curButtonPair.scaler, curButtonPair.scaler, curButtonPair.scaler);
        }
    }

    float attractModeTimer = 0f;
    NotificationArea notificationArea;
    PackScreen packScreen;
    AllPacksScreen allPacksScreen;

    public NativeContainer nativeRevive;
    public NativeContainer nativeEnd;
    public NativeContainer nativePadUtil;
    public NativeContainer nativeUtil;
    public NativeContainer nativeCross;

    struct AdButtonPair
    {
        public Button button;
        public GameObject parent;
        public float scaler;

        public static AdButtonPair Create(Button _button, GameObject _parent)
        {
            AdButtonPair pair;
            pair.button = _button;
            pair.parent = _parent;
            pair.scaler = 1f;
            return pair;
        }
    }


    List<AdButtonPair> rewardVideoButtons = new List<AdButtonPair>();

    void Awake()
    {
        canvas = GetComponentInParent<Canvas>();

        mainUI = transform.Find("Main").gameObject;
        splashUI = transform.Find("Splash").gameObject;

        enterMainButton = transform.Find("Splash/TapIcon/ControllerButton").gameObject.GetComponent<Button>();

        Transform t = mainUI.transform;

        notificationArea = t.Find("NotificationArea").GetComponent<NotificationArea>();
        startGameInfo = mainUI.transform.Find("StartGameInfo").GetComponent<Text>();

        settingsButton = t.Find("SettingsButton").GetComponent<Button>();
        settingsButton.onClick.AddListener(delegate () { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); HUDManager.instance.GoToScreen(HUDManager.Screen.Settings); });

        // autorecord button is not used. keep it in the starting screen though.
        t.Find("AutoRecordButton").gameObject.SetActive(false);

        themeNameAnimator = t.Find("ThemeName").GetComponent<Animator>();
        themeNameDisplay = themeNameAnimator.GetComponentInChildren<Text>();

        themeMenu = t.Find("ThemeMenu").gameObject;
        themeMenuButtons = themeMenu.GetComponentsInChildren<Button>();

        int possibleRandomLawnMaxCount = 1;

        for (int i = 0; i < themeMenuButtons.Length - 1; i++)
        {
            if (i < ThemeInfoSet.instance.data.Length && i < BrakesThemeInfo.GetRandomThemeRange())
            {
                var themes = ThemeInfoSet.instance.data;

                // set image for button
                themeMenuButtons[i].transform.parent.GetComponent<Image>().color = themes[i].themeIconBGColor;
                themeMenuButtons[i].gameObject.GetComponent<SdfImage>().sprite = themes[i].themeIcon;
                themeMenuButtons[i].onClick.AddListener(OnThemeMenuButton(i));
                possibleRandomLawnMaxCount++;
            }
            else
                themeMenuButtons[i].transform.parent.gameObject.SetActive(false); //禁用没有主题的格子
        }

        themeMenuButtons[themeMenuButtons.Length - 1].onClick.AddListener(OnThemeMenuButton(-1));

        themeButton = t.Find("ThemeButton").GetComponent<Button>();
        themeImage = themeButton.GetComponentInChildren<SdfImage>();

        randomThemeIcon = themeImage.sprite;

        themeButton.onClick.AddListener(delegate ()
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            themeMenu.SetActive(!themeMenu.activeSelf);
            bannerRoot.gameObject.SetActive(!themeMenu.activeSelf);
            themeMenuOpening = themeMenu.activeSelf;

            if (Gamepad.UsingGamepad())
            {
                var theme = ThemeInfo.GetThemePreference();
                if (theme >= themeMenuButtons.Length - 1)
                    theme = 0;
                if (theme < 0)
                    theme = themeMenuButtons.Length - 1;

                themeMenuButtons[theme].Select();
            }
        });


        //transform any themes that should not show in the theme select menu.
        for (int i = 0; i < 6; i++)
        {
            int theme = BrakesThemeInfo.OverrideThemeIndex(i);
            if (i != theme)
            {
                ReplaceThemeButtonIndex(theme, i);
            }
        }



        vehicleButton = t.Find("VehicleButton").GetComponent<Button>();
        vehicleButton.onClick.AddListener(delegate ()
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EnableInteraction(false);

            GameManager.instance.LoadVehicleSelectionScene();
        });

        startButton = t.Find("StartButton").GetComponent<Button>();
        startButton.onClick.AddListener(OnButtonStartClicked);

        costumeButton = t.Find("CostumeButton").GetComponent<Button>();
        costumeButton.onClick.AddListener(delegate ()
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EnableInteraction(false);

            GameManager.instance.LoadCostumeSelectionScene();
        });

        System.TimeSpan ts = GameData.TimeToNextPresent();
        splashUI.transform.Find("Present/Text").GetComponent<Text>().text = ts.TotalMinutes > 0 ? Translation.Format("gameoverscreen.tillnextpresent", ts.Hours, ts.Minutes) : Translation.Get("common.ready");

        notificationPopup = new DynamicDialog(t.Find("NotificationDialog"));
        compassButton = t.Find("CompassButton").GetComponent<Button>();
        compassButton.onClick.AddListener(delegate () {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
        });

        rewardVideoButtons.Clear();
        bannerRoot = t.Find("BannerSlot");

        earnShieldRoot = bannerRoot.Find("Root/ShieldAdBanner");
        earnShieldButton = earnShieldRoot.GetComponent<Button>();
        earnShieldButton.onClick.AddListener((delegate ()
        {
            earnShieldRoot.gameObject.SetActive(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EventPush.PushEvent("click_item");

            if (EvreToManager.Instance.IsRewardVideoAvailable)
            {
                EnableInteraction(false);
                GameManager.MuteGame();
                EvreToManager.Instance.rewardVideoCallBack = () =>
                {
                    OnShieldAdShowResult("Seconds", 20);
                    EventPush.PushEvent("video_item_success");
                };
                EvreToManager.Instance.rewardVideoCancelCallBack = OnAdClosed;
                EvreToManager.Instance.rewardVideoShowCallback = () =>
                {
                    EventPush.PushEvent("video_item_show");
                };
                EvreToManager.Instance.ShowRewardVideo();
            }
        }));
        earnShieldRoot.gameObject.SetActive(false);
        rewardVideoButtons.Add(AdButtonPair.Create(earnShieldButton, earnShieldButton.gameObject));


        earnMissileRoot = bannerRoot.Find("Root/MissileAdBanner");
        earnMissileButton = earnMissileRoot.GetComponent<Button>();
        earnMissileButton.onClick.AddListener((delegate ()
        {
            earnMissileRoot.gameObject.SetActive(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EventPush.PushEvent("click_item");

            if (EvreToManager.Instance.IsRewardVideoAvailable)
            {
                EnableInteraction(false);
                GameManager.MuteGame();
                EvreToManager.Instance.rewardVideoCallBack = () =>
                {
                    OnMissileAdResult("Seconds", 20);
                    EventPush.PushEvent("video_item_success");
                };
                EvreToManager.Instance.rewardVideoCancelCallBack = OnAdClosed;
                EvreToManager.Instance.rewardVideoShowCallback = () =>
                {
                    EventPush.PushEvent("video_item_show");
                };
                EvreToManager.Instance.ShowRewardVideo();
            }
        }));
        earnMissileRoot.gameObject.SetActive(false);
        rewardVideoButtons.Add(AdButtonPair.Create(earnMissileButton, earnMissileButton.gameObject));


        earnLMGRoot = bannerRoot.Find("Root/LMGAdBanner");
        earnLMGButton = earnLMGRoot.GetComponent<Button>();
        earnLMGButton.onClick.AddListener((delegate ()
        {
            earnLMGRoot.gameObject.SetActive(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            EventPush.PushEvent("click_item");


            if (EvreToManager.Instance.IsRewardVideoAvailable)
            {
                EnableInteraction(false);
                GameManager.MuteGame();
                EvreToManager.Instance.rewardVideoCallBack = () =>
                {
                    OnLMGAdResult("Seconds", 20);
                    EventPush.PushEvent("video_item_success");
                };
                EvreToManager.Instance.rewardVideoCancelCallBack = OnAdClosed;
                EvreToManager.Instance.rewardVideoShowCallback = () =>
                {
                    EventPush.PushEvent("video_item_show");
                };
                EvreToManager.Instance.ShowRewardVideo();
            }


        }));
        earnLMGRoot.gameObject.SetActive(false);
        rewardVideoButtons.Add(AdButtonPair.Create(earnLMGButton, earnLMGButton.gameObject));


        VehicleAbilityManager abilityManager = GameManager.instance.playerVehicle.abilityManager;
        if (abilityManager.IsAdReady(Vehicle.Ability.LMG))
        {
            earnLMGRoot.gameObject.SetActive(true);
            earnLMGRoot.Find("Ready").gameObject.SetActive(false);
            earnLMGRoot.Find("Reward").gameObject.SetActive(true);
        }
        else if (abilityManager.IsAdReady(Vehicle.Ability.Missiles))
        {
            earnMissileRoot.gameObject.SetActive(true);
            earnMissileRoot.Find("Ready").gameObject.SetActive(false);
            earnMissileRoot.Find("Reward").gameObject.SetActive(true);
        }
        else if (abilityManager.IsAdReady(Vehicle.Ability.Shield))
        {
            earnShieldRoot.gameObject.SetActive(true);
            earnShieldRoot.Find("Ready").gameObject.SetActive(false);
            earnShieldRoot.Find("Reward").gameObject.SetActive(true);
        }
        else
        {
            CheckBannerAvailable();
        }


        packScreen = transform.parent.GetComponentInChildren<PackScreen>(true);

        allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

        easterEggTrigger = GameObject.Find("EasterEggTrigger");

        /* listen for the konami code */
        Gamepad.bListenForDraranorSecretCode = true;

        RegisterDeeplinkHandlers();

        mainUI.SetActive(false);
        splashUI.SetActive(true);

        if (!showSplash)
        {
            EnterMain();
        }
    }

    void ReplaceThemeButtonIndex(int themeIndex, int buttonIndex)
    {
        themeMenuButtons[buttonIndex].GetComponentInChildren<Image>().sprite = ThemeInfoSet.instance.data[themeIndex].themeIcon;
        themeMenuButtons[buttonIndex].transform.parent.GetComponent<Image>().color = ThemeInfoSet.instance.data[themeIndex].themeIconBGColor;
    }

    void CheckBannerAvailable()
    {
        GameObject go = new Transform[] { earnLMGRoot, earnMissileRoot, earnShieldRoot }[UnityEngine.Random.Range(0, 3)].gameObject;
        var flag = EvreToManager.Instance.IsRewardVideoAvailable;
        go.SetActive(flag);

        if (flag)
        {
            EventPush.PushEvent("item_show");
        }
    }

    void OnAdClosed()
    {
        GameManager.UnmuteGame();
        EnableInteraction(true);
        CheckBannerAvailable();
    }

    void OnAdResult(Vehicle.Ability ability, int rewardAmount, Transform rootAdObject)
    {
        GameManager.UnmuteGame();
        EnableInteraction(true);

        if (rewardAmount > 0)
        {
            GameManager.DelayInterstitialAd();
            GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);

            rootAdObject.gameObject.SetActive(true);
            rootAdObject.Find("Ready").gameObject.SetActive(false);
            rootAdObject.Find("Reward").gameObject.SetActive(true);
            rootAdObject.GetComponent<Button>().interactable = false;

            bannerRoot.GetComponent<Animator>().SetTrigger("UpdateBanner");
        }
    }

    void OnShieldAdShowResult(string rewardName, int rewardAmount)
    {
        OnAdResult(Vehicle.Ability.Shield, rewardAmount, earnShieldRoot);
    }

    void OnMissileAdResult(string rewardName, int rewardAmount)
    {
        OnAdResult(Vehicle.Ability.Missiles, rewardAmount, earnMissileRoot);
    }

    void OnLMGAdResult(string rewardName, int rewardAmount)
    {
        OnAdResult(Vehicle.Ability.LMG, rewardAmount, earnLMGRoot);
    }

    void OnEnable()
    {
        XPromo.instance.onUpdatedInfo += OnUpdatedXPromo;
        DraranorCompass.SetNotificationsAllowed(DraranorCompass.NotificationType.Toast | DraranorCompass.NotificationType.Modal);
        GameServices.RefreshStats();

        SetFirstButtonForNavigation();

        CommonScreen.instance.distanceLabel.text = "";

        DraranorMessages.showPopup += notificationPopup.Show;
        AllPacksScreen.onPackDeeplink += GoToPack;
    }

    void OnDisable()
    {
        XPromo.instance.onUpdatedInfo -= OnUpdatedXPromo;
        Gamepad.bListenForDraranorSecretCode = false;
        DraranorMessages.showPopup -= notificationPopup.Show;
        AllPacksScreen.onPackDeeplink -= GoToPack;
    }

    void SetFirstButtonForNavigation()
    {
        if (mainUI.activeSelf && !splashUI.activeSelf)
        {
            Gamepad.SetFirstButtonForNavigation(startButton);
        }
        else if (!mainUI.activeSelf && splashUI.activeSelf)
        {
            Gamepad.SetFirstButtonForNavigation(enterMainButton);
        }
    }

    public void EnterMain()
    {
        if (challengeScreen.active)
            return;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
        mainUI.SetActive(true);
        splashUI.SetActive(false);
        showSplash = false;
        if (manualThemeChange)
        {
            if (!themeNameAnimator)
                themeNameAnimator = mainUI.transform.Find("ThemeName").GetComponent<Animator>();

            themeNameAnimator.gameObject.SetActive(true);
            themeNameAnimator.SetTrigger("Reset");
            manualThemeChange = false;
        }

        GetComponent<Animator>().SetTrigger("OpenMain");
        SetFirstButtonForNavigation();
    }

    void onFadeInOver()
    {
        screenTransitioning = false;
    }

    void onAnimationInOver()
    {
        EnableInteraction(true);
    }

    void EnableInteraction(bool enable)
    {
        if (!splashUI.gameObject.activeSelf)
        {
            notificationArea.EnableInteraction(enable);
        }

        settingsButton.interactable = enable;
        vehicleButton.interactable = enable;
        costumeButton.interactable = enable;
        themeButton.interactable = enable && !themeSelectDisabled;
        startButton.interactable = enable;
        compassButton.interactable = enable;

        bannerRoot.gameObject.SetActive(enable);

        Gamepad.bListenForDraranorSecretCode = enable;
    }

    void Begin()
    {
        if (quickRestart)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            GameManager.instance.StartGameIntro();
            easterEggTrigger.SetActive(false);
            quickRestart = false;
        }
        Fader.instance.FadeIn(.15f, true, onFadeInOver);
    }

    void Start()
    {
        if (!AppsflyerManager.IsFirstLogin() && AppsflyerManager.IsNextDayLogin())
        {
            AppsflyerManager.PushNextDayLogin();
        }
        if (!PlayerPrefs.HasKey("FirstNonQuitGame"))
        {
            AppsflyerManager.FirstNonQuitGame = true;
            EventPush.PushEventAdjust("YOUR_ADJUST_EVENT_TOKEN");
            EventPush.PushEvent("login");
        }
        Fader.instance.SetFadeLevel(1f);

        if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext)
        {
            // we're skipping the first-time screens.
            // technically, this should happen in the main menu; but we don't have "first-time screens" if this is not your first time using the app.
            GameManager.instance.LoadVehicleSelectionScene(false, true);
        }
        else
        {
            if (!InterstitialAd.IsClosed())
            {
                StartCoroutine(MuteUntilAdClosed());
            }
            else
            {
                Begin();
            }
        }

        if (ThemeInfo.themeOverride >= 0)
        {
            themeSelectDisabled = true;
            themeButton.interactable = false;
        }

        UpdateThemeInfo(ThemeInfo.GetThemePreference());

        nativeRevive.SetScreenBottom();
        nativeEnd.SetScreenBottom();

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    IEnumerator MuteUntilAdClosed()
    {
        GameManager.MuteGame();

        do
        {
            yield return null;
        } while (!InterstitialAd.IsClosed());

        GameManager.UnmuteGame();

        Begin();
    }

    UnityAction OnThemeMenuButton(int index)
    {
        return delegate ()
        {
            SelectTheme(index);
        };
    }

    void OnButtonStartClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        EnableInteraction(false);

        screenTransitioning = true;

        Fader.instance.FadeOut(TAP_TIME_WINDOW, true, delegate ()
            {
                HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
                GameManager.instance.StartGameIntro();
            });

        #region Adjust + Firebase events
        if (AppsflyerManager.FirstNonQuitGame)
        {
            if (AppsflyerManager.FirstNonQuitStartClicked == 0 && AppsflyerManager.FirstNonQuitGameTimes == 0)
            {
                EventPush.PushEvent("first_login_click_start");
            }
            else if (AppsflyerManager.FirstNonQuitStartClicked == 1)
            {
                EventPush.PushEvent("first_login_click_start_2");
            }
            AppsflyerManager.FirstNonQuitStartClicked++;
        }
        #endregion
    }

    void SelectTheme(int theme)
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        themeMenu.SetActive(false);

        theme = BrakesThemeInfo.OverrideThemeIndex(theme);

        int oldTheme = ThemeInfo.GetThemePreference();

        ThemeInfo.SetThemePreference(theme);

        if (theme == ThemeInfo.currentIndex || theme == oldTheme)
        {
            UpdateThemeInfo(theme);
            themeButton.Select();
            return;
        }

        if (theme != -1)
        {
            ThemeInfo.SetTheme(theme);
        }

        manualThemeChange = true;

        EnableInteraction(false);
        GameManager.instance.Restart(true, true, false);
    }

    void UpdateThemeInfo(int theme)
    {
        ThemeInfo info = ThemeInfo.current;

        themeImage.sprite = theme >= 0 ? info.themeIcon : randomThemeIcon;
        themeNameDisplay.text = Translation.Get(info.themeUIname);
    }

    void UpdateBigHeadEasterEgg()
    {
        Vector3 raycastOrigin = Vector3.zero;
        bool touched = false;

        /* iOS, Android touch support */
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                raycastOrigin = Input.GetTouch(0).position;
                touched = true;
            }
        }

        /* Mouse / Editor support */
        if (Input.GetMouseButtonDown(0))
        {
            raycastOrigin = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
            touched = true;
        }

        if (touched)
        {
            Ray ray = Camera.main.ScreenPointToRay(raycastOrigin);

            if (Physics.Raycast(ray, EGG_RAY_DISTANCE, easterEggMask))
            {
                if ((Time.unscaledTime > nextTouchTime))
                {
                    bigHeadTapCount = 0;
                }

                bigHeadTapCount++;

                nextTouchTime = Time.unscaledTime + TAP_TIME_WINDOW;
            }
        }

        if (bigHeadTapCount >= TAP_COUNT_REQUIRED)
        {
            eggHatched = true;
            if (onEasterEggHatched != null) onEasterEggHatched();
        }
    }

    void Update()
    {
        if (!eggHatched)
        {
            UpdateBigHeadEasterEgg();
        }
        if (splashUI.activeSelf)
        {
            if (Input.GetMouseButtonDown(0) && !screenTransitioning)
            {
                EnterMain();
            }
        }
        else if (mainUI.activeSelf)
        {
            UpdateButtonPairs();

            if (fading)
            {
                startGameInfo.color = Color.Lerp(startColor, endColor, t);
                t += Time.deltaTime * 2;
                if (t >= 1)
                {
                    fading = false;
                    t = 0;
                }
            }
            else
            {
                startGameInfo.color = Color.Lerp(endColor, startColor, t);
                t += Time.deltaTime * 2;
                if (t >= 1)
                {
                    fading = true;
                    t = 0;
                }
            }
        }

        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && startButton.IsInteractable())
        {
            if (notificationPopup.active)
                return;
#if !UNITY_EDITOR
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                using(AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
                {
                    intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                    currentActivity.Call("startActivity", intent);
                }
            }
#endif
        }

        if (Gamepad.UsingGamepad() && themeMenu.activeSelf)
        {
            Button currentSelectButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            bool found = false;
            for (int i = 0; i < themeMenuButtons.Length; i++)
            {
                if (found)
                    break;

                if (currentSelectButton == themeMenuButtons[i])
                {
                    found = true;
                }
            }

            if (!found)
            {
                themeMenu.SetActive(false);
            }
        }

        if (packScreen.gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    void LateUpdate()
    {
        if (themeMenu.activeSelf && !themeMenuOpening)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Ended)
                {
                    themeMenu.SetActive(false);
                    bannerRoot.gameObject.SetActive(!screenTransitioning);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                themeMenu.SetActive(false);
                bannerRoot.gameObject.SetActive(!screenTransitioning);
            }
        }
        themeMenuOpening = false;
    }

    static bool bDeeplinksRegistered = false;
    void RegisterDeeplinkHandlers()
    {
        if (bDeeplinksRegistered)
            return;

        CostumeScreen.RegisterDeeplinkHandlers();
        VehicleScreen.RegisterDeeplinkHandlers();
        AllPacksScreen.RegisterDeeplinkHandlers();

        Facebook.RegisterDeeplinkHandlers();
        ChallengeScreen.RegisterDeeplinkHandlers();

        bDeeplinksRegistered = true;
    }

    void OnUpdatedXPromo()
    {
        xPromotionButton.gameObject.SetActive(XPromo.instance.xPromotionURL != null);

        if (XPromo.instance.xPromoSprite != null)
            xPromotionButton.GetComponent<Image>().sprite = XPromo.instance.xPromoSprite;

        xPromotionButton.GetComponentInChildren<Text>().text = XPromo.instance.xPromoGame;
    }

    void GoToPack(string packID)
    {
        allPacksScreen.GoToPack(packID);
    }

    void CheckXpromo()
    {
        XPromo xp = XPromo.instance;
        xPromotionPopup = new DynamicDialog(transform.parent.Find("DynamicDialog"));
        xPromotionButton = splashUI.transform.Find(xp.xPromoButtonName).GetComponent<Button>();
        OnUpdatedXPromo();
        xPromoRect = xPromotionButton.GetComponent<RectTransform>();
        xPromotionButton.gameObject.SetActive(false);

        xPromotionButton.onClick.AddListener(delegate ()
        {
            // if a custom message is defined, make that visit the first and only confirmation
            if (xp.xPromoCustomMessage != null && !Translation.bEnglish)
            {
                Analytics.xPromoResponded(true, xp.xPromoAnalyticsStr);
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                Application.OpenURL(xp.xPromotionURL);
                SendAdjustTracking("https://app.adjust.com/YOUR_TRACKER_TOKEN");
                return;
            }

            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            string text = xp.xPromoCustomMessage ?? Translation.Format("startscreen.xPromotion.line", xp.xPromoGame, xp.xPromoStudio);
            xPromotionPopup.Show("Promotion", text, xp.xPromoSprite, true,
                delegate (int result)
                {
                    Analytics.xPromoResponded(result == 0, xp.xPromoAnalyticsStr);
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    EnableInteraction(true);

                    PointerEventData pData = new PointerEventData(EventSystem.current);
                    ExecuteEvents.Execute(xPromotionButton.gameObject, pData, ExecuteEvents.pointerExitHandler);

                    if (result == 0)
                    {
                        Application.OpenURL(xp.xPromotionURL);
                        SendAdjustTracking("https://app.adjust.com/YOUR_TRACKER_TOKEN");
                    }
                },
                Translation.Get("startscreen.xPromotion.yes"),
                Translation.Get("startscreen.xPromotion.no"));
            EnableInteraction(false);
        });
    }

    public void SendAdjustTracking(string url)
    {
        StartCoroutine(_SendAdjustTracking(url));
    }

    private IEnumerator _SendAdjustTracking(string url)
    {
        WWW www = new WWW(url);

        yield return www;
    }
}
