/*
 * Sets up a driving run when a scene loads and moves the player between scenes afterwards. Awake
 * reads the theme, spawn markers or the last respawn point, and saved choices, then spawns and
 * equips the player vehicle and, on a fresh run, the intro. StartGameIntro builds the world and
 * either raises onStartCutScene, whose end calls StartGame through Cutscene.onCutSceneEnded, or
 * calls StartGame directly to place the camera and vehicle. GoToScene resets run state, paces
 * interstitial ads, picks the next theme and loads the scene. Static flags, ad counters and the
 * collision counter outlive scene loads, while instance points to whichever manager awoke last.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour {

	public static GameManager instance;

	/// <summary>
	/// When set, Awake starts from the last respawn point and skips the intro, and StartGame shows
	/// the revive screen and then clears the flag.
	/// </summary>
	public static bool reviving;

	public GameObject worldBuilder;
	[NonSerialized]
	public Transform worldRoot;
	[NonSerialized]
	public Vehicle playerVehicle;

	public GameObject armorEffectsPrefab;
	public GameObject missileLauncherPrefab;
	public GameObject LMGPrefab;

	public GameObject cameraManagerPrefab;

	public GameObject UIVehiclePrefab;
	GameObject currentUICar;
	/// <summary>
	/// Created by CreatUIVehicle and hidden, not destroyed, by HideUIVehicle.
	/// </summary>
	public GameObject currentUIVehicleRoot;

	public PickupManager pickupManager;

	IntroController intro;

	// game state
	[NonSerialized]
	public ScreenOrientation orientation;
	[NonSerialized]
	public bool vrMode;
	[NonSerialized]
	public bool paused;
	[NonSerialized]
	public bool screenshotMode;
    /// <summary>
    /// Frame rate saved by MuteGame and restored by UnmuteGame.
    /// </summary>
    private static int unmutedFrameRate;

	// cached values
	Vector3 cameraSpawnPos;
	Quaternion cameraSpawnRot;
	public Vector3 spawnPos;
	public Vector3 startPos;
	public Quaternion startRot;
	Vector2 screenResolution;

	/// <summary>
	/// Read in Awake, before the run can raise the saved maximum distance.
	/// </summary>
	[NonSerialized]
	public float bestDistanceAtStart;

	/// <summary>
	/// Static, so the save loads once per app session; ConfigureNextScene also checks it to tell a
	/// first launch apart.
	/// </summary>
	static bool gameLoaded = false;
    public static bool gameStarted = false;
    public static bool gameOver = false;      
    public static bool introMode = false;
	public static bool muted = false;

	public static event Action onStartCutScene;
	public static event Action onGameStarted;
	public static event Action onPaused;
	public static event Action onUnPaused;
	public static event Action onScreenShotToggled;
	public static event Action onOrientationChanged;

	/// <summary>
	/// Ad pacing: gamesUntilAd counts down on each GoToScene without noAd, timeSinceAd adds up
	/// foreground time since lastAdTime, and delayInterstitial skips one ad check.
	/// </summary>
	static bool delayInterstitial = false;
	public static int gamesUntilAd = 0;
	static TimeSpan timeSinceAd = TimeSpan.Zero;
    static DateTime lastAdTime = DateTime.UtcNow;

	public float steeringSensitivity = 3f;

	static int vehicleLayer;
	static int hamsterLayer;
	static int destructibleLayer;
	/// <summary>
	/// Nesting count of SetPropCollisionsEnabled(false) calls not yet matched by a true call.
	/// </summary>
	static int collisionDisableCount = 0;

	// Delays the next interstitial ad by setting a flag.
	// Interstitials won't show when the this flag is set.

	public static void DelayInterstitialAd() {
		delayInterstitial = true;
	}

	/// <summary>
	/// A new save sets gamesUntilAd to 3, so the first interstitial waits three scene changes
	/// unless four minutes pass first.
	/// </summary>
	public static void LoadSaveGame() {
		if (!gameLoaded) {
			GameData.Load();
			if (GameData.IsNewSaveGame()) {
				gamesUntilAd = 3;
			}

			gameLoaded = true;
		}
	}

	void Awake () {
		// init layers
		vehicleLayer = LayerMask.NameToLayer("Vehicle");
		hamsterLayer = LayerMask.NameToLayer("HamsterBall");
		destructibleLayer = LayerMask.NameToLayer("Destructible");
		collisionDisableCount = 0;
		Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);

        gameStarted = false;
        gameOver = false;
        introMode = true;
		instance = this;
        Application.targetFrameRate = 60;

		QualitySettings.shadowDistance = 20f;

		SkyboxRenderer.ApplySkybox(-1);

		ThemeInfo theme = ThemeInfo.current;

		RenderSettings.fogColor = theme.fogColor;
		RenderSettings.fogStartDistance = theme.fogStart;
		RenderSettings.fogEndDistance = theme.fogEnd;
		theme.ApplyAmbientLightSettings();

		// Needs a sibling object named MainLight under this object's parent.
		if (theme.overrideLighting) {
			Transform mainLight = transform.parent.Find("MainLight");
			mainLight.localEulerAngles = theme.lightRotation;
			Light lit = mainLight.GetComponent<Light>();
			lit.color = theme.lightColor;
			lit.intensity = theme.lightIntensity;
		}
		
		Shader.SetGlobalColor("globalColor", Color.white);
		worldRoot = GameObject.Find("WorldRoot").transform;
        // A fresh run uses the scene markers. A revive places the camera at its marker's local
        // pose added to the respawn pose, e.g. start (100,0,50) plus local (0,3,-6) gives
        // (100,3,44).
        if (!reviving) {
            Transform carSpawn = GameObject.Find("CarSpawnPoint").transform;
            spawnPos = carSpawn.position;

            Transform startPosition = GameObject.Find("StartPosition").transform;
            Transform camPositon = GameObject.Find("CameraSpawnPosition").transform;
            startPos = startPosition.position;
            startRot = startPosition.rotation;
            cameraSpawnPos = camPositon.position;
            cameraSpawnRot = camPositon.rotation;
        }
        else {
            spawnPos = startPos = RespawnPoint.GetLastPosition();
            startRot = RespawnPoint.GetLastRotation();
            Transform camPositon = GameObject.Find("CameraSpawnPosition").transform;
            cameraSpawnPos = startPos + camPositon.localPosition;
            cameraSpawnRot = startRot * camPositon.localRotation;

        }

        // An index outside the vehicle table falls back to 0, e.g. 12 with ten entries becomes 0.
        int carIndex = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.vehicleID : GameData.GetVehicle();
        if (carIndex < 0 || carIndex >= VehicleInfoSet.instance.data.Length) {
            carIndex = 0;
        }

        // Spawned one unit ahead along world z; StartGame later moves it to spawnPos and then
        // startPos.
        GameObject car = Instantiate(Resources.Load<GameObject>(VehicleInfoSet.instance.data[carIndex].GetPrefabPath()), spawnPos + new Vector3(0, 0, 1), Quaternion.identity);
        playerVehicle = car.GetComponent<Vehicle>();
		playerVehicle.vehicleInfo = VehicleInfoSet.instance.data[carIndex];

        // Priority is the replay's driver, then a costume trial driver when it isn't -1, then the
        // saved driver; StartGame repeats this chain for the emoji set.
        int driverIndex;
        if (BrakesReplayManager.bReplayNext) {
            driverIndex = BrakesReplayManager.currentReplay.driverID;
        } else if (CostumeTrialManager.CachedTrialDriver != -1) {
            driverIndex = CostumeTrialManager.CachedTrialDriver;
        } else {
            driverIndex = GameData.GetDriver();
        }

        if (driverIndex < 0 || driverIndex >= DriverInfoSet.instance.data.Length) {
            driverIndex = 0;
        }

        playerVehicle.SetDriverIndex(driverIndex);

        // never use kinematics for the player vehicle :(
        playerVehicle.rBody.isKinematic = false;

        // init armor
        Transform body = playerVehicle.transform.Find("Body/Mesh/Body");
        GameObject aeffects = Instantiate(armorEffectsPrefab, body.position, body.rotation);
        aeffects.GetComponent<ArmorEffectsController>().SetScale(body);

        // init missile launcher
        Transform launcher = playerVehicle.transform.Find("Body/Weapons/Launcher_Ref");
        GameObject launcherObj = Instantiate(missileLauncherPrefab, launcher.position, launcher.rotation);
        launcherObj.transform.parent = launcher;

        // init lmg
        Transform lmg = playerVehicle.transform.Find("Body/Weapons/LMG_Ref");
        GameObject lmgObj = Instantiate(LMGPrefab, lmg.transform.position, lmg.transform.rotation);
        // GetComponentsInChildren also returns lmg itself, so the check leaves it out and every
        // other transform under it becomes a gun mount.
        foreach( Transform mount in lmg.GetComponentsInChildren<Transform>()) {
            if (mount != lmg) {
                lmgObj.GetComponent<LightMachineGuns>().AttachGunToMount(mount);
            }
        }
        lmgObj.transform.parent = lmg.transform;
        
        // On a revive no intro exists, so intro stays null and StartGame checks for that.
        if (!reviving) {
            // init intro
            GameObject introObj = Resources.Load<GameObject>(Global.ResourceRoot + "/Intro");
            intro = Instantiate(introObj, spawnPos, Quaternion.identity).GetComponent<IntroController>();
            intro.transform.parent = worldRoot;
            intro.vehicle = playerVehicle;
        }

		// Caches the resolution and forces one onOrientationChanged so listeners get the starting
		// layout.
		screenResolution = new Vector2(Screen.width, Screen.height);
		CheckOrientation(true);

		bestDistanceAtStart = GameData.GetTravelledDistanceMax();
		CrashEffect.LoadInstances();
	}

    void OnEnable() {
        // Subscribing here and removing in OnDisable keeps a disabled manager off these static
        // events.
        Cutscene.onCutSceneEnded += StartGame;
        ReviveStartScreen.onCompleted += OnReviveCompleted;
    }

    void OnDisable() {
        Cutscene.onCutSceneEnded -= StartGame;
        ReviveStartScreen.onCompleted -= OnReviveCompleted;
    }

	void Start() {
        Time.timeScale = 1f;
        // The interstitial is preloaded only for users who have bought nothing.
        if (!GameData.HasInAppPurchasedAnything()) {
            InterstitialAd.LoadAd();
        }
    }

	void OnApplicationQuit() {
		InterstitialAd.CleanUp();
		GameData.Save();
	}

	void OnApplicationPause(bool pauseStatus) {
		// Only foreground time counts: going to background adds the time since lastAdTime, and
		// resuming resets lastAdTime, e.g. pausing at minute 3 adds 3 and resuming at minute 30
		// skips the 27.
		if (pauseStatus) {
			var curTime = DateTime.UtcNow;
			timeSinceAd += curTime.Subtract(lastAdTime);
			lastAdTime = curTime;
		} else {
			lastAdTime = DateTime.UtcNow;
		}

		if (ReplayManager.IsStarting()) {
			return; // Don't pause if we are starting the replay or running down the clock.
		}

        // Pause toggles, so this only runs from the in-game screen.
        if (pauseStatus && HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Game) {
            Pause();
        }
    }

	public static bool GetPropCollisionsEnabled() {
		return collisionDisableCount == 0;
	}

	/// <summary>
	/// Collisions turn off on the first disable and come back only when the count returns to zero,
	/// e.g. disable, disable, enable leaves count 1 and collisions still ignored.
	/// </summary>
	public static void SetPropCollisionsEnabled(bool enable) {
		if (enable) {
			collisionDisableCount--;
			if (collisionDisableCount == 0) {
				Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);
				Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, false);
			}
		} else {
			collisionDisableCount++;
			if (collisionDisableCount == 1) {
				Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, true);
				Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, true);
			}
		}
	}

    public void CreatUIVehicle(int carIndex, bool showCrate) {

        currentUIVehicleRoot = Instantiate(UIVehiclePrefab, transform.position, transform.rotation);
        Transform uiRoot = currentUIVehicleRoot.transform.Find("VehicleRoot");
        GameObject carToSpawn = Resources.Load<GameObject>(VehicleInfoSet.instance.data[carIndex].GetPrefabPath());
        currentUICar = Instantiate(carToSpawn, uiRoot.position, uiRoot.rotation);
        currentUICar.transform.parent = uiRoot;

		// make vehicle use UI layer
		MeshRenderer[] renderers = currentUICar.GetComponentsInChildren<MeshRenderer>();
		int uiLayer = LayerMask.NameToLayer("UI");
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].gameObject.layer = uiLayer;
		}

		// we want to always use kinematic rbodies for UI vehicles
		currentUICar.GetComponent<Vehicle>().rBody.isKinematic = true;

		if (showCrate) {
            uiRoot.Find("CarCrate").gameObject.SetActive(true);
        }
    }

    public void HideUIVehicle()
    {
        if(currentUIVehicleRoot)
            currentUIVehicleRoot.SetActive(false);
    }

    public void StartGameIntro()
    {
        Transform driver = playerVehicle.myDriver.mainBody.transform;

        // The world is built first: its seed comes from the replay, challenge or revive that
        // StartRun then clears, and a new recording takes the seed the build picked.
		worldBuilder.GetComponent<WorldBuilder>().StartBuild(driver);
        BrakesReplayManager.StartRun();

        // Abilities are set up before either start path runs.
        playerVehicle.abilityManager.SetupAbilities();
        
        // start game if no intro
        if (!StartScreen.quickRestart && onStartCutScene != null) {
            onStartCutScene();
        } else {
            AudioManager.instance.StartMusic(0f);  // a bit early so we start hearing it during build up
            StartGame();
        }
    }



    public void StartGame() {
        Transform vehicleCamTarget = playerVehicle.transform.Find("Body/CamTarget");
        playerVehicle.camTarget = vehicleCamTarget;
        Transform camTransform = playerVehicle.transform.Find("Body/CockpitCameraPosition");

        CameraManager cameraManager = Instantiate(cameraManagerPrefab, cameraSpawnPos, cameraSpawnRot).GetComponent<CameraManager>();
        cameraManager.myVehicle = playerVehicle;
        cameraManager.target = vehicleCamTarget;
        cameraManager.cockpitPosition = camTransform;
        cameraManager.transform.position = cameraSpawnPos;
        cameraManager.transform.rotation = cameraSpawnRot;
        
        if (intro != null) { 
            intro.gameObject.SetActive(false);
        }
        // Told the game started before it is repositioned and launched.
        playerVehicle.GameStarted();

        playerVehicle.transform.position = spawnPos;
        // Placed at spawnPos, then moved to startPos with identity rotation; launch velocity is
        // this object's forward times the vehicle's startVelocity.
        playerVehicle.MoveVehicle(startPos, Quaternion.identity);
        playerVehicle.rBody.velocity = transform.forward * playerVehicle.startVelocity;
        
        introMode = false;
        gameStarted = true;

        RespawnPoint.ResetRespawn();

        // On a revive, onGameStarted isn't raised here; OnReviveCompleted raises it once the
        // revive screen finishes.
        if (reviving) {
            HUDManager.instance.GoToScreen(HUDManager.Screen.ReviveStart);
        }

		// Recording runs only when the RecordReplay preference is nonzero.
		if (PlayerPrefs.GetInt("RecordReplay", 0) != 0) {
			ReplayManager.StartRecording();
		}

        // show meter
        if (!reviving && onGameStarted != null)
            onGameStarted();

        // draranor
        if (!reviving && !BrakesReplayManager.PlayingReplay()) {
            DraranorCompass.StartRound();
        }
        // Cleared only after Awake and this method have both used it, so the next scene load
        // starts a fresh run.
        reviving = false;

        // The emoji manager is parented to the vehicle, keeping its local pose.
        EmojiManager emojiManager = Instantiate(emojiPrefab, playerVehicle.transform, false);
        int driver;
        if (BrakesReplayManager.bReplayNext) {
            driver = BrakesReplayManager.currentReplay.driverID;
        } else if (CostumeTrialManager.CachedTrialDriver != -1) {
            driver = CostumeTrialManager.CachedTrialDriver;
        } else {
            driver = GameData.GetDriver();
        }
        emojiManager.SetEmojiSet((DriverType)driver);
    }

    /// <summary>
    /// Finishes a revive: raises the onGameStarted event held back in StartGame and turns on the
    /// vehicle's armor.
    /// </summary>
    void OnReviveCompleted() {
        if (onGameStarted != null)
            onGameStarted();

        playerVehicle.abilityManager.ActivateAbility(Vehicle.Ability.Armor);
    }

    /// <summary>
    /// Maps certain vehicles to a forced theme index, or -1 when the vehicle forces none.
    /// </summary>
    public static int GetThemeOverrideForVehicle(int vehicleID) {

		if (vehicleID == 90) {
			return 6; // jesterslays
		}

		if (vehicleID == GameData.PACECAR_VEHICLE) {
			return 0; // ufo
		}

        if (vehicleID == GameData.JAPAN_VEHICLE) {
            return 8; // DOUBLEBOY
        }

        if (vehicleID == GameData.CHRISTMAS_VEHICLE) {
            return 7; // Hobbler
        }

        return -1;
    }

    /// <summary>
    /// A ghost replay's theme wins and ends the method. Otherwise the theme changes only when the
    /// vehicle's override differs from the stored one, and dropping back to -1 restores the
    /// preferred or a random theme. A new level with no preference re-rolls the theme, except that
    /// a brand-new save not yet loaded gets theme 0.
    /// </summary>
    public static void ConfigureNextScene(bool asNewLevel) {

		if (asNewLevel) {
			Seasons.Update();
		}

		if (BrakesReplayManager.GetThemeForGhost() >= 0) {
			ThemeInfo.SetTheme(BrakesReplayManager.GetThemeForGhost());
			return;
		}

        int themeOverride = GetThemeOverrideForVehicle(GameData.GetVehicle());
        if (themeOverride != ThemeInfo.themeOverride) {
            ThemeInfo.themeOverride = themeOverride;

            if (themeOverride >= 0) {
                ThemeInfo.SetTheme(themeOverride);
            } else {
                int pref = ThemeInfo.GetThemePreference();

                if (pref != -1) {
                    ThemeInfo.SetTheme(pref);
                } else {
                    ThemeInfo.SetRandomTheme();
                }
            }
        }

		if (asNewLevel && ThemeInfo.GetThemePreference() == -1) {
            if (!gameLoaded && GameData.IsNewSaveGame()) {
                ThemeInfo.SetTheme(0); // Force new users to start on Playground
            } else { 
				ThemeInfo.SetRandomTheme();
			}
        }
    }

	public void GoToScene(int scene, bool noAd = false, bool changeTheme = true, bool noFade = false) {
        // Session stats survive a revive reload.
        if (!reviving) {
            GameData.ResetSessionStats();
        }

        paused = false;
        gameStarted = false;
        Time.timeScale = 1;

		BrakesReplayManager.NotifyOnGameEnd();
		ReplayManager.Discard();

		// Runs after the fade-out, or at once with no fader.
		Action load = () => {
            if (!noAd) {
                gamesUntilAd--;
                var curTime = DateTime.UtcNow;
                timeSinceAd += curTime.Subtract(lastAdTime);
                lastAdTime = curTime;
                // An ad is tried when gamesUntilAd reaches zero or four minutes have passed, e.g.
                // from 1 it drops to 0 and qualifies; the delay flag is used up either way, and
                // counters reset only if ShowAd returns true.
                bool tryToShowAd = !delayInterstitial
                                     && !reviving
                                     && (gamesUntilAd <= 0 || timeSinceAd.TotalMinutes >= 4);
				delayInterstitial = false;
                if (!GameData.HasInAppPurchasedAnything()
                    && tryToShowAd && InterstitialAd.ShowAd()) {
                    gamesUntilAd = 3;
                    timeSinceAd = TimeSpan.Zero;
                }
            }

			ConfigureNextScene(changeTheme);
			
			// Cleanup from previous scene
			int nextIndex = ThemeInfo.currentIndex;
			WorldBuilder.instance.CleanUpScene();

			// On devices with 512 MB or less, the skybox and section meshes are unloaded unless
			// they are the next theme's, and the section and prop prefabs are let go. Otherwise
			// the next theme's skybox starts loading now, in the background.
			if (SystemInfo.systemMemorySize <= 512) {
				SkyboxRenderer.Unload(nextIndex);
				WorldBuilder.ThemeTearDown();
				WorldBuilder.UnloadSectionMeshes(ThemeInfo.currentIndex);
			} else {
				SkyboxRenderer.LoadFromResources(nextIndex, true);
			}

			SceneManager.LoadScene(scene);
		};

		// A 0.15 s fade-out runs first and calls load when finished.
		if (!noFade && Fader.instance != null) {
			Fader.instance.FadeOut(0.15f, true, load);
        } else {
			load();
		}
    }

    /// <summary>
    /// Restarts by reloading BRIDGE_SCENE, counting toward ad pacing unless noAd is set.
    /// </summary>
    public void Restart(bool noAd = false, bool changeTheme = true, bool noFade = false) {
		GoToScene(BRIDGE_SCENE, noAd, changeTheme, noFade);
        AppsflyerManager.AddOneGameForFirstDay();
	}


    //Move to Vehicle Select
    public void LoadVehicleSelectionScene(bool changeTheme = true, bool noFade = false)
    {
		// Scene changes to the selection screens never count toward ads.
		GoToScene(VEHICLE_SCENE, true /* no ad */, changeTheme, noFade);
    }

    //Move to Costume Select
    public void LoadCostumeSelectionScene(bool changeTheme = true)
    {
        GoToScene(COSTUME_SCENE, true /* no ad */, changeTheme);
    }

	/// <summary>
	/// Toggles pause and raises whichever of onPaused or onUnPaused matches the new state.
	/// </summary>
	public void Pause() {
		paused = !paused;

		if (paused && onPaused != null)
			onPaused();

		if (!paused && onUnPaused != null)
			onUnPaused();
	}

	/// <summary>
	/// Toggles screenshot mode and tells listeners.
	/// </summary>
	public void ScreenshotMode() {
		screenshotMode = !screenshotMode;

		if (onScreenShotToggled != null) onScreenShotToggled();
	}

    private static bool bPausedBeforeMute = false;
    /// <summary>
    /// Repeat calls do nothing. The paused state is recorded so UnmuteGame won't unpause a game the
    /// player had paused, and the frame rate drops to 10 while muted.
    /// </summary>
    public static void MuteGame() {
        if (muted) {
            return;
        }

        muted = true;
        unmutedFrameRate = Application.targetFrameRate;
        bPausedBeforeMute = TimeScaleController.instance.isPaused();
        TimeScaleController.instance.Pause();
        Application.targetFrameRate = 10;
        AudioListener.volume = 0.0f;
    }

    public static void UnmuteGame() {
        if (!muted) {
            return;
        }

        muted = false;
        if (!bPausedBeforeMute) {
            TimeScaleController.instance.UnPause();
        }
        Application.targetFrameRate = GameManager.unmutedFrameRate;
        // Volume returns only if sound is enabled in settings.
        if (AudioManager.instance.IsSoundEnabled()) {
            AudioListener.volume = 1.0f;
        }
    }

	/// <summary>
	/// Wider-than-tall screens count as LandscapeLeft and all others, squares included, as
	/// Portrait. Any resolution change raises the event even if the orientation stays, e.g.
	/// 1080x1920 to 1920x1080 gives LandscapeLeft plus an event.
	/// </summary>
	void CheckOrientation(bool forceUpdate) {
		if (!forceUpdate && screenResolution.x == Screen.width && screenResolution.y == Screen.height)
			return;

		var lastOrientation = orientation;
		Vector2 lastRes = new Vector2(screenResolution.x, screenResolution.y);
		screenResolution = new Vector2(Screen.width, Screen.height);
		if (lastRes != new Vector2(screenResolution.x, screenResolution.y))
			forceUpdate = true;

		orientation = (screenResolution.x > screenResolution.y) ?
			ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
		if (!forceUpdate && orientation == lastOrientation)
			return;

		if (onOrientationChanged != null)
			onOrientationChanged();
	}

	/// <summary>
	/// Polls every frame, since a resolution change raises no event here.
	/// </summary>
	void Update() {
		CheckOrientation(false);
	}

	// Helper function for creating ghost GameObjects
	public GameObject CreateGhost(UnityEngine.Object prefab) {
        return (GameObject)Instantiate(prefab, instance.spawnPos, Quaternion.identity);
    }

	public EmojiManager emojiPrefab;

	/// <summary>
	/// Build indices passed to SceneManager.LoadScene by the scene-change methods.
	/// </summary>
	const int MAIN_SCENE = 2;
	const int BRIDGE_SCENE = 3;
	const int VEHICLE_SCENE = 4;
	const int COSTUME_SCENE = 5;
}
