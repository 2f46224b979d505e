/*
 * Runs the screen shown after a run ends. Each time the object is enabled, it hooks up the
 * mission, rank-up and coin events and starts UpdateState, which moves through None, Missions,
 * Revive and Main. Along the way it records how the replay system was used, waits for queued
 * mission popups, counts played games, may offer a reward-video revive, and finally shows the main
 * dialog, whose double-coin and continue paths lead to the chest and utility dialogs. The static
 * fields reviveAdQueued, cachedDistance and timesSinceLastRevive carry state between runs, and
 * Revive restarts the game with GameManager.reviving set. Reward-video and interstitial callbacks
 * are fields on EvreToManager.Instance, so each request overwrites the ones set by the previous
 * request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using Random = UnityEngine.Random;

	/// <summary>
	/// Awake finds its children by fixed hierarchy paths, so renaming or moving any of these
	/// objects makes Awake throw.
	/// </summary>
	public class GameOverScreen : MonoBehaviour
	{
		/// <summary>
		/// Raised on every OnEnable, before the best-distance check and before UpdateState starts.
		/// </summary>
		public static event System.Action onDisplayed;
		public ChestDialog chestDialog;
		public NewReviveDialog newReviveDialog;
		public NewGameOverMain newMainDialog;
		public GameOverUtilityDialog utilityDialog;
		private static bool shownRemoveAdsBanner;
		private Text presentNextRewardText;
		private Text distanceLabel;
		private Text bestDistanceLabel;
		/// <summary>
		/// Badge that appears only when this run beat the best distance recorded at the start of
		/// the run.
		/// </summary>
		private GameObject bestDistanceReward;
		private bool earnedDistanceReward;
		private float travelledDistanceLastRound;
		/// <summary>
		/// Added to the travelled distance when GameData.Revive is called, so a revived run resumes
		/// from the combined total.
		/// </summary>
		private float thrownDistanceLastRound;
		private Button[] bottomRowOfButtons;
		private Button[] topRowOfButtons;
		/// <summary>
		/// Stops the score being reported twice, once by SetupNewMain and again by a later sign-in
		/// through OnUserSignedIn.
		/// </summary>
		private bool scoreReported;
		/// <summary>
		/// Set by the first main setup. Later enables of the same instance skip that setup, and
		/// EvaluateRevive will not offer a revive.
		/// </summary>
		private bool hasBeenEnabled;
		private bool bestDistanceAwarded;
		/// <summary>
		/// Static counter. It is reset when the player revives or declines a revive, and it goes up
		/// by one for each finished non-ghost round.
		/// </summary>
		private static int timesSinceLastRevive;
		[NonSerialized]
		public static float cachedDistance;
		/// <summary>
		/// Address of the first request in the replay upload chain in ShareReplayCo. The response
		/// lists the upload, confirm and error URLs.
		/// </summary>
		public static string replayServerInfoURL = "http://127.0.0.1:8081/faily/brakesServer/info.html";
		private const int REVIVE_REPEAT_RATE = 3;

		private GameObject fader;
		private const string LEADERBOARD_ID = "failyleaderboard";
		private const string COIN_AD_PLACEMENT_NAME			= "ad_revive";
		private const string COIN_AD_REWARD_NAME			= "Credits";
		private const string REVIVE_AD_PLACEMENT_NAME 		= "ad_revive";
		private const int DEFAULT_COIN_AD_REWARD_AMOUNT 	= 20;
		private DynamicDialog dynamicDialog;
		private NewReviveDialog reviveDialog;
		/// <summary>
		/// Set when the player accepts a revive. The next pass through the Revive state clears it
		/// and goes straight to Main, so no revive is offered right after one was accepted.
		/// </summary>
		public static bool reviveAdQueued;
		private const float REVIVE_CHANCE	= 0.50f;
		private const float REVIVE_TIMEOUT = 3f;

		private PopupDialog shareFeedbackPopup;
		private Text shareFeedbackText;

		private CanvasGroup cg;

		/// <summary>
		/// Worked out once in Awake from the replay mode active at that moment. It controls the
		/// replay, ghost and share-replay buttons and the replay banners.
		/// </summary>
		private bool allowReplaysAndChallenges;

		private DynamicDialog missionSystemDialog;
		private BannerSystem banners;
		private BannerSystem.Banner prizeBanner;
		private BannerSystem.Banner removeAdsbanner;
		private BannerSystem.Banner earnCoinsBanner;
		private Transform shareMenuRoot;
		private PopupDialog shareMenuPopup;
		private GameObject shareBtnObj;
		private string replayShareURL;
		private string replayShareSubject, replayShareBody;
		private RectTransform bottomButtonRow;
		private Animator fadeInAnimator;

		/// <summary>
		/// Kept across OnEnable calls on the same instance, so re-enabling resumes at the stored
		/// state instead of repeating the end-of-game work.
		/// </summary>
		private State state;
		/// <summary>
		/// Coin amounts in arrival order. ProcessMissionResult takes one amount for each popup it
		/// closes, and OnDisable drops any left over.
		/// </summary>
		private Queue<int> missionCoinRewardQueue = new Queue<int>();
		/// <summary>
		/// Because this is a stack, the popup pushed most recently is shown next.
		/// </summary>
		private Stack<MissionSystemUpdateStub> missionUpdateQueue = new Stack<MissionSystemUpdateStub>();	//If we add mission and rank up popups during the game, we need to queue them for display.

		/// <summary>
		/// These three flags record the replay mode of the run that just ended. They are set in
		/// NotifyOnGameEnd, and later decisions read them instead of asking BrakesReplayManager
		/// again.
		/// </summary>
		private bool wasRecordingReplay;
		private bool wasWatchingReplay;
		private bool wasChallengingReplay;

		public enum State
		{
			None,
			Revive,
			Missions,
			Main
		}

		/// <summary>
		/// True once a confirm response has supplied a link. Later shares reuse that link without
		/// uploading again.
		/// </summary>
		private bool alreadyHasShareURL
		{
			get {return !string.IsNullOrEmpty(replayShareURL);}
		}

		/// <summary>
		/// Looks up the labels and buttons and wires their listeners. The replay and ghost buttons
		/// get listeners, and are visible, only when replays or challenges were active. The banner
		/// show/hide callbacks are attached here rather than in OnEnable, so they stay attached
		/// until OnDestroy.
		/// </summary>
		void Awake()
		{
			// True if the run was being recorded, was a challenge, or was a replay playback.
			allowReplaysAndChallenges = BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay() || BrakesReplayManager.PlayingReplay();

			// Distances
			distanceLabel = transform.Find("Distances/Last").GetComponent<Text>();
			bestDistanceLabel = transform.Find("Distances/Best").GetComponent<Text>();
			bestDistanceReward = transform.Find("Distances/BestDistanceReward").gameObject;

			// Top row
			Button settingsButton = transform.Find("Settings").GetComponent<Button>();
			settingsButton.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
			});
			Button missionsButton = transform.Find("Compass").GetComponent<Button>();
			missionsButton.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
			});
			Button homeBtn = transform.Find("Home").GetComponent<Button>();
			// The home button hides the ad banner and restarts with quickRestart false, unlike
			// play again and the replay actions, which pass true.
			homeBtn.onClick.AddListener(() => {
				EvreToManager.Instance.HideBanner();
				Restart(false);
			});
			Button replayButton = transform.Find("Replay").GetComponent<Button>();
			if(allowReplaysAndChallenges)
				replayButton.onClick.AddListener(ViewReplay);
			replayButton.gameObject.SetActive(allowReplaysAndChallenges);

			// Bottom row
			Transform bottomButtonRow = transform.Find("BottomRowButtons");
			Button vehicleButton = bottomButtonRow.Find("Vehicle").GetComponent<Button>();
			vehicleButton.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				EnableInteraction(false);
				GameManager.instance.LoadVehicleSelectionScene(true, false);
			});
			Button costumesButton = bottomButtonRow.Find("Costume").GetComponent<Button>();
			costumesButton.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				EnableInteraction(false);
				GameManager.instance.LoadCostumeSelectionScene(true);
			});
			Button shareButton = bottomButtonRow.Find("Share").GetComponent<Button>();
			Button ghostBtn = bottomButtonRow.Find("GhostChallenge").GetComponent<Button>();
			if(allowReplaysAndChallenges)
				ghostBtn.onClick.AddListener(() => { EventPush.PushEvent ("ghost_button_click"); EvaluateShowGhostAd (); });
			ghostBtn.gameObject.SetActive(allowReplaysAndChallenges);
            Button playAgainButton = bottomButtonRow.Find("Restart").GetComponent<Button>();
			// Restart runs first. The one-off event fires only when the counter is exactly 1, and
			// the increment then stops it from firing again.
			playAgainButton.onClick.AddListener(() => {
				Restart(true);
				if (AppsflyerManager.FirstNonQuitGame && AppsflyerManager.FirstNonQuitStartClicked == 1) {
					EventPush.PushEvent ("first_login_click_start_2");
					AppsflyerManager.FirstNonQuitStartClicked++;
				}
			});
			this.shareBtnObj = shareButton.gameObject;

			// Misc
			fader = transform.Find("Fader").gameObject;
			fader.SetActive(false);
			fadeInAnimator = GetComponent<Animator>();
			Button leaderboardButton = transform.Find("Leaderboard").GetComponent<Button>();
			// The leaderboard button is hidden but still placed in the top row array below, so
			// gamepad linking includes it.
			leaderboardButton.gameObject.SetActive(false);
			presentNextRewardText = transform.Find("Present/Text").GetComponent<Text>();

			// Gamepad navigation links buttons in the order given in these arrays.
			bottomRowOfButtons = new Button[] { vehicleButton, costumesButton, shareButton, ghostBtn, playAgainButton };
			topRowOfButtons = new Button[] { settingsButton, missionsButton, leaderboardButton, replayButton, homeBtn };

			Gamepad.SetFirstButtonForNavigation(playAgainButton);

			// The shared dialog is a sibling of this screen under the same parent, not a child.
			dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));

			reviveDialog = transform.Find("NewReviveDialog").GetComponent<NewReviveDialog>();

			missionSystemDialog = new DynamicDialog(transform.Find("MissionCompletePopup"));
			banners = GetComponentInChildren<BannerSystem>(true);
			// Awake's local variable of the same name hides this field, so the field must be set
			// through this.
			this.bottomButtonRow = transform.Find("BottomRowButtons").GetComponent<RectTransform>();

			// Each show/hide call moves the bottom row by a fixed amount, so the two callbacks
			// must arrive in matched pairs to keep the row in place.
			EvreToManager.bannerShownCb += OnBannerShown;
			EvreToManager.bannerHideCb += OnBannerHide;
		}

		/// <summary>
		/// Handlers subscribed here are removed in OnDisable, so mission and coin events reach this
		/// screen only while it is enabled.
		/// </summary>
		void OnEnable()
		{
			CoinBlinger.onFinishedBling += EvaluatePrizeBanner;
			GameServices.onMissionComplete += MissionCompleted;
			GameServices.onRankUp += OnRankUp;
			DraranorCompassWrapper.onAddMissionCoins += MissionCoinsAwarded;

			if(GameOverScreen.onDisplayed != null)
				GameOverScreen.onDisplayed();
			
			//Disable the game over screen animation if we have been to the crashed screen at any point. This denotes that we have viewed this animation already.
			if (HUDManager.instance.GetLastScreen () == HUDManager.Screen.Crashed)
				GetComponent<Animator> ().enabled = false;

			// Marks the game as over before UpdateState runs.
			GameManager.gameOver = true;

			bestDistanceReward.SetActive(false);

			// A previous best of 0 means there is no earlier run, so neither the best label nor
			// the badge is shown.
			if (GameManager.instance.bestDistanceAtStart > 0)
			{
				bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));

				// Example: best at start 350, this run reaches 420, so GetTravelledDistanceMax
				// returns 420 and the badge is shown once. bestDistanceAwarded stops it from
				// showing again on a later enable.
				if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart && !bestDistanceAwarded)
				{
					bestDistanceReward.SetActive(!bestDistanceAwarded);
					bestDistanceAwarded = true;
				}
			}

			// Restarted on every enable. The stored state decides which stage it continues from.
			StartCoroutine(UpdateState());
		}

		void RateUs()
		{
		}
			
		void Update()
		{
		}

		/// <summary>
		/// The animator is turned back on here because onFadeInOver and the Crashed-screen path
		/// turn it off. Pending coin amounts are dropped and the event handlers are detached.
		/// </summary>
		void OnDisable()
		{
			fadeInAnimator.enabled = true;

			CoinBlinger.onFinishedBling -= EvaluatePrizeBanner;
			missionCoinRewardQueue.Clear();

			GameServices.onMissionComplete -= MissionCompleted;
			GameServices.onRankUp -= OnRankUp;
			DraranorCompassWrapper.onAddMissionCoins -= MissionCoinsAwarded;
		}

		/// <summary>
		/// When reviving, the session stats and cachedDistance are kept so the revived run
		/// continues from them. Otherwise both are cleared.
		/// </summary>
		void OnDestroy()
		{
			GameCenter_GPGSManager.SignedInEvent -= OnUserSignedIn;

			if(EvreToManager.Instance)
			{
				EvreToManager.bannerShownCb -= OnBannerShown;
				EvreToManager.bannerHideCb -= OnBannerHide;
			}

			if(!GameManager.reviving)
			{
				GameData.ResetSessionStats();
				cachedDistance = 0;
			}
		}
			
		/// <summary>
		/// Raises the bottom button row by 108 units so the ad banner does not cover it.
		/// OnBannerHide lowers it by the same amount.
		/// </summary>
		void OnBannerShown()
		{
			var pos = this.bottomButtonRow.anchoredPosition;
			pos.y += 108f;
			this.bottomButtonRow.anchoredPosition = pos;
		}

		void OnBannerHide()
		{
			var pos = this.bottomButtonRow.anchoredPosition;
			pos.y -= 108;
			this.bottomButtonRow.anchoredPosition = pos;
		}
			
		/// <summary>
		/// Called whenever interaction is turned back on, so gamepad left/right movement follows
		/// the current button rows.
		/// </summary>
		void RefreshTopAndBottomButtonsForControllerNavigation()
		{
			Gamepad.LinkButtonsHorizontally(topRowOfButtons);
			Gamepad.LinkButtonsHorizontally(bottomRowOfButtons);
		}

		/// <summary>
		/// Runs after a coin bling finishes and whenever SetupMain is entered again. It does
		/// nothing until SetupBanners has created an active prize banner.
		/// </summary>
		void EvaluatePrizeBanner()
		{
			if(this.prizeBanner == null || !this.prizeBanner.active)
				return;

			if(this.prizeBanner.eligible)
			{
				this.prizeBanner.Flash();
				this.prizeBanner.SetVisibleState(true);
			}
			else
			{
				// Shows how many coins are left to reach 100. Example: 70 coins gives 30.
				this.prizeBanner.SetFillState("", Translation.Format("gameoverscreen.tillnextprize", 100 - GameData.GetTotalCoinCount()));
			}

			CommonScreen.instance.UpdateCoinDisplay();
		}
			
		/// <summary>
		/// Holds what a cross-promo banner needs. The constructor wraps the game name in the
		/// localized invitation text and builds a store URL from the package suffix.
		/// </summary>
		struct GamePromoData
		{
			public string name;
			public string url;
			public string analyticsTag;
			public string adjustTrackingUrl;

			public GamePromoData(string name, string urlGP, string urlIOS, string analyticsTag, string trackingUrl)
			{
				this.name = Translation.Format("common.tryourothergame", name);
				this.url = "https://play.google.com/store/apps/details?id=com.spungegames." + urlGP;
				this.analyticsTag = analyticsTag;
				this.adjustTrackingUrl = trackingUrl;
			}
		}

		/// <summary>
		/// Asks the player to confirm. Result 0 is the first option, "okay", which opens the store
		/// page and, if a tracking URL is present, sends one request to it. Analytics records both
		/// accept and decline.
		/// </summary>
		void CheckOutOtherGame(GamePromoData data)
		{
			dynamicDialog.Show("", data.name, (result) => 
				{
					Analytics.GameOverBanner(data.analyticsTag, result == 0);
					if (result == 0)
					{
						Application.OpenURL (data.url);

						if(!string.IsNullOrEmpty(data.adjustTrackingUrl))
						{
							SendAdjustTracking(data.adjustTrackingUrl);
						}
					}
				}, Translation.Get ("popup.okay"), Translation.Get ("common.buyoutads.cancel"));
		}

		#region Event handlers
		/// <summary>
		/// Mutes the game and passes the unmute method as the callback for when the replay UI
		/// closes.
		/// </summary>
		void ViewReplayKitRecording()
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			GameManager.MuteGame ();
			ReplayManager.ShowUI (shareMenuPopup.transform as RectTransform, GameManager.UnmuteGame);
		}

		/// <summary>
		/// Evaluates the show ghost ad, Show ad or Start game with Ghost.
		/// </summary>
		void EvaluateShowGhostAd()
		{
			// A remote setting decides whether racing the ghost has to go through a reward video
			// first.
			if (RemoteSettingManager.Instance.isShowGhostAd)
			{
				ShowRaceGhostAd ();
			}
			else
			{
				RaceLastGhost ();
			}
		}

		/// <summary>
		/// If no reward video is ready, the ghost race starts at once, so it never depends on ad
		/// availability. The callbacks are set before the video is shown, and cancelling only
		/// unmutes the game.
		/// </summary>
		void ShowRaceGhostAd()
		{
			if (EvreToManager.Instance.IsRewardVideoAvailable)
			{
				EvreToManager.Instance.rewardVideoCallBack = () => {
					RaceLastGhost ();
					EventPush.PushEvent ("video_ghost_success");					
					GameManager.UnmuteGame();
				};
				EvreToManager.Instance.rewardVideoCancelCallBack = () => { GameManager.UnmuteGame(); };
				EvreToManager.Instance.rewardVideoShowCallback = () => { EventPush.PushEvent("video_ghost_show"); };
			    
				GameManager.MuteGame();
				EvreToManager.Instance.ShowRewardVideo(null);
			}
            else
            {
                RaceLastGhost();
            }
		}

		/// <summary>
		/// Picks which replay to race. After a recording or playback it is the current run. After a
		/// challenge it is whichever of the current run and the ghost went farther, with ties going
		/// to the ghost (current 510 vs ghost 480 picks current). With no replay flag set, no
		/// replay is queued and a normal restart follows.
		/// </summary>
		void RaceLastGhost()
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			if (wasRecordingReplay || wasWatchingReplay)
				BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
			else if (wasChallengingReplay)
			{
				if (BrakesReplayManager.currentReplay.distance > BrakesReplayManager.ghostReplay.distance)
					BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
				else
					BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.ghostReplay);
			}

			EventPush.PushEvent ("click_ghost");
			Restart(true);
		}

		/// <summary>
		/// Interaction is turned off first so a double tap cannot start two restarts. A plain
		/// restart (not reviving, and no replay or challenge queued) may show the vehicle trial
		/// offer and stop there. Otherwise, a finished trial sends the player to vehicle selection
		/// unless a replay is queued or the game is reviving. Every other case calls
		/// GameManager.Restart.
		/// </summary>
		void Restart(bool quickRestart)
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(false);
			if (!GameManager.reviving && !BrakesReplayManager.bReplayNext && !BrakesReplayManager.bChallengeNext)
			{
				StartScreen.quickRestart = quickRestart;
				if (GameData.IsTrialAvailable() && VehicleTrialScreen.SetupTrialOffer())
				{
					HUDManager.instance.GoToScreen(HUDManager.Screen.VehicleTrial);
					return;
				}
			}
			if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext && !GameManager.reviving)
			{
				GameManager.instance.LoadVehicleSelectionScene(true,false);
			}
			else 
			{
				StartScreen.quickRestart = quickRestart;
				GameManager.instance.Restart(false, true, false);
			}
			BrakesReplayManager.instance.revived = false;
		}

		/// <summary>
		/// Queues the current run for playback and then restarts, which plays it.
		/// </summary>
		void ViewReplay()
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			BrakesReplayManager.NotifyOnGameEnd ();
			BrakesReplayManager.ViewThisReplayNext(BrakesReplayManager.currentReplay);
			Restart(true);
		}

		/// <summary>
		/// GameManager.reviving is set before Restart, so Restart skips the trial offer and vehicle
		/// selection and calls GameManager.Restart. The resume distance is travelled plus thrown,
		/// for example 300 + 45 = 345. Recording is stopped and turned off for the next run.
		/// </summary>
		void Revive()
		{
			if (AppsflyerManager.FirstNonQuitGame && !AppsflyerManager.FirstRevived) {
				EventPush.PushEvent ("first_login_revive");
				AppsflyerManager.FirstRevived = true;
			}
			GameManager.reviving = true;
			GameData.Revive(travelledDistanceLastRound + thrownDistanceLastRound);
			timesSinceLastRevive = 0;
			BrakesReplayManager.NotifyOnGameEnd ();
			BrakesReplayManager.DisableRecordingNextRun ();
			ReplayManager.StopRecording ();
			BrakesReplayManager.instance.revived = true;
			Restart(true);
		}

		/// <summary>
		/// Ends the intro animation state and gives input back to the screen.
		/// </summary>
		void onFadeInOver()
		{
			fadeInAnimator.enabled = false;
			EnableInteraction(true);
		}

		void OnUserSignedIn(bool signedIn)
		{
			// Reports at most once per screen instance, when sign-in happens after the screen has
			// opened.
			if (signedIn && !scoreReported)
			{
				Leaderboards.ReportScore(LEADERBOARD_ID, (long) GameData.travelledDistance);
				scoreReported = true;
			}
		}
		#endregion

		/// <summary>
		/// One call can move through several states in a row. Missions waits until no popup is
		/// queued or open. Revive waits while the revive dialog is visible and stops completely if
		/// a revive started, because the game is restarting. Main builds the final dialog.
		/// </summary>
		IEnumerator UpdateState()
		{
			//Notify game end once
			if (state == State.None)
			{
				// Runs only for a fresh instance, so the replay manager hears about the end of the
				// game only once.
				NotifyOnGameEnd ();
				state = State.Missions;
			}

			if(state == State.Missions)
			{
				if (HUDManager.instance.GetLastScreen () == HUDManager.Screen.Crashed)	//Jump to the end of the intro animation if we have been to the crashed screen.
				{
					Animator anim = GetComponent<Animator> ();
					anim.enabled = true;
					anim.Play ("GameOverScreenIn", 0, 1f);
				}
					
				//Abort first on replay screens, else apply stats and end the round.
				if (!wasWatchingReplay)
				{
					DraranorCompass.ApplySessionStats();
					DraranorCompass.EndRound();
				}

				// From here on mission progress appears as toasts, not as the popups this screen
				// queues.
				DraranorCompass.SetNotificationsAllowed(DraranorCompass.NotificationType.Toast);

				// Popups are shown one after another through PushMissionUpdate and
				// ProcessMissionResult. This loop only waits until that chain has finished.
				while(missionUpdateQueue.Count > 0 || missionSystemDialog.active)
				{
					yield return null;
				}

                // These counters go up once per game over, because the state then moves on to
                // Revive. The fixed event is pushed only when the count is exactly 6.
                TimeManager.gamePlayed++;

                AppsflyerManager.GamePlayed ++;
                if (AppsflyerManager.GamePlayed == 6)
                {
                    EventPush.PushEventAdjust ("xkoem4");
                }
                // During the first non-quit session, the first and second finished games each send
                // their own one-off pair of events.
                if (AppsflyerManager.FirstNonQuitGame)
                {
                    AppsflyerManager.FirstNonQuitGameTimes ++;
                    if (AppsflyerManager.FirstNonQuitGameTimes == 1)
					{
						EventPush.PushEventAdjust ("9vemen");
						EventPush.PushEvent ("frist_login_1game");
                    }
                    else if (AppsflyerManager.FirstNonQuitGameTimes == 2)
					{
						EventPush.PushEventAdjust ("4mtt2k");
						EventPush.PushEvent ("frist_login_2game");
                    }
                }
                EventPush.PushEvent("end_show");
				state = State.Revive;
			}

			if(state == State.Revive)
			{
				// Revive has just been accepted for the previous run, so no offer is made and the
				// screen goes straight to Main.
				if (reviveAdQueued)
				{
					reviveAdQueued = false;
					state = State.Main;
				}
				else
				{
					EvaluateRevive ();	//Revive sets GameManager.reviving so we need to wait for this to signal we are complete.
					while(reviveDialog.gameObject.activeSelf)
					{
						yield return null;
					}

					// The revive path has already called Restart, so the main dialog must not be
					// built.
					if(GameManager.reviving)
						yield break;

					state = State.Main;
				}
			}

			if (state == State.Main)
			{
				SetupNewMain();
			}
		}

		/// <summary>
		/// The distances are stored first so Revive can add them together. A revive is offered only
		/// if a reward video is ready, the run was neither a challenge nor a playback, this is the
		/// screen's first setup, no revive is queued, at least 200 was travelled and the remote
		/// minimum game count has been reached. Example: 180 travelled means no offer, so the intro
		/// jumps to its end and an interstitial may show.
		/// </summary>
		void EvaluateRevive()
		{
			cachedDistance = GameData.travelledDistance;
			travelledDistanceLastRound = GameData.travelledDistance;
			thrownDistanceLastRound = GameData.thrownDistance;
			bool reviveAdAvailable = EvreToManager.Instance.IsRewardVideoAvailable;
			bool showReviveBool = !wasChallengingReplay && !wasWatchingReplay;
			if ( reviveAdAvailable && showReviveBool && !hasBeenEnabled && !reviveAdQueued && GameData.travelledDistance >= 200f
				 && AppsflyerManager.GamePlayed >= RemoteSettingManager.Instance.reviveStart) //If we have not come to this screen using a back button (already been enabled). 
			{
				// Callbacks in order: accept (queue the revive, show the ad, hide the dialog),
				// decline (reset the counter and try an interstitial), and a third that opens the
				// main dialog with its flag set to true.
				reviveDialog.Show(()=>{
					EventPush.PushEvent("click_revive");
					reviveAdQueued = true;						
					this.ShowReviveAd();
					reviveDialog.gameObject.SetActive(false);
				},()=>{
					Analytics.GameOverBanner("ReviveBanner", false);
					timesSinceLastRevive = 0;
					ShowGameOverInterstitial ();
				},
				()=>{
					newMainDialog.Show(ShowDoubleCoinVideo,OnGameContinue,true);
				});
				EventPush.PushEvent("revive_show");
			}
			else
			{
				Animator anim = GetComponent<Animator> ();
				anim.enabled = true;
				anim.Play ("GameOverScreenIn", 0, 1f);
				ShowGameOverInterstitial ();
			}
		}
		
		/// <summary>
		/// The mode flags are recorded before the manager is notified, so later checks see the mode
		/// of the finished run. A playback does not notify the manager.
		/// </summary>
		void NotifyOnGameEnd()
		{
			wasRecordingReplay = BrakesReplayManager.RecordingReplay();
			wasWatchingReplay = BrakesReplayManager.PlayingReplay();
			wasChallengingReplay = BrakesReplayManager.ChallengingReplay();
			if (!wasWatchingReplay)	//Only notify for challenges and recordings.
			{
				BrakesReplayManager.NotifyOnGameEnd ();
			}
		}

		/// <summary>
		/// On first entry it records the distances, saves stats, reports the score and builds the
		/// share menu and banners. On any later entry it only refreshes the prize banner.
		/// </summary>
		void SetupMain()
		{			
			if(hasBeenEnabled)
			{
				EvaluatePrizeBanner();
				return;
			}
			
			hasBeenEnabled = true;

			travelledDistanceLastRound = GameData.travelledDistance;
			thrownDistanceLastRound = GameData.thrownDistance;

			//Allow a pass if we have just watched a replay, which may be far away from a recorder.
			if (wasWatchingReplay)
			{
				// Example: travelled 120 while the replay covered 400, so the label shows 400.
				travelledDistanceLastRound = Mathf.Max(travelledDistanceLastRound, BrakesReplayManager.currentReplay.distance);
			}

			distanceLabel.text = travelledDistanceLastRound.ToString("F0");

			// Runs driven by a ghost vehicle do not save stats, award achievements or advance the
			// revive counter.
			if (!GameManager.instance.playerVehicle.bGhost)
			{
				GameData.ApplySessionStats();
				GameData.Save();
				GameData.ApplyAchievements();
				timesSinceLastRevive++;
			}

			// Removed in OnDestroy. If the player is already signed in the score is reported now,
			// otherwise it is reported when sign-in happens.
			GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
			if (GameCenter_GPGSManager.UserSignedIn)
			{
				Leaderboards.ReportScore(LEADERBOARD_ID, (long) travelledDistanceLastRound);
				scoreReported = true;
			}

			if (wasWatchingReplay)
				Analytics.GameReplay ();
			else
				Analytics.GameOver (travelledDistanceLastRound, wasChallengingReplay);

			TimeSpan presentTimeRemaining = GameData.TimeToNextPresent();
			presentNextRewardText.text = presentTimeRemaining.Minutes > 0 ? Translation.Format("gameoverscreen.tillnextpresent", presentTimeRemaining.Hours, presentTimeRemaining.Minutes) : "READY!";

			shareMenuRoot = transform.Find("ShareMenu/Dialog/Options");
			shareMenuRoot.Find("ReplayKit").gameObject.SetActive(false);
			shareMenuRoot.Find("ToLeaderboards").gameObject.SetActive(false);
			GameObject replayShareBtn = shareMenuRoot.Find("ShareReplay").gameObject;

			SetupBanners();
		}

		/// <summary>
		/// Whenever playback is active or the previous screen was not Crashed, and no chest dialog
		/// exists, it shows only the utility dialog and returns before the one-time setup. On the
		/// first run that gets past that check, it fills in distances, saves stats, reports the
		/// score and prepares sharing.
		/// </summary>
		void SetupNewMain()
		{
			if (BrakesReplayManager.PlayingReplay() || HUDManager.instance.GetLastScreen() != HUDManager.Screen.Crashed)
			{
				
				if (ChestDialog.Instance == null)
				{
					utilityDialog.Show();
					return;
				}
			}
				
			if(hasBeenEnabled)
			{
				return;
			}

			if (PickupManager.KeyNumber == 0)
			{
				EventPush.PushEvent("obtain_0key");
			}

			// These inspector buttons are disabled when there is no replay, or when the player has
			// fewer than 500 coins.
			if(!allowReplaysAndChallenges)
				gBtn.interactable = false;
			if (GameData.GetTotalCoinCount() < 500)
			{
				prizeBtn.interactable = false;
			}
			hasBeenEnabled = true;


			// The value from this run is used only when nothing is cached. EvaluateRevive
			// overwrites it whenever the Revive state made its offer check.
			if(cachedDistance <= 0f)
				cachedDistance = GameData.travelledDistance;
			travelledDistanceLastRound = GameData.travelledDistance;
			thrownDistanceLastRound = GameData.thrownDistance;

			//Allow a pass if we have just watched a replay, which may be far away from a recorder.
			if (wasWatchingReplay)
			{
				cachedDistance = Mathf.Max(cachedDistance, BrakesReplayManager.currentReplay.distance);
			}

			// The revive dialog's third callback may already have opened the main dialog, so it is
			// opened only if it is not showing.
			if(!newMainDialog.gameObject.activeSelf)
			{
				newMainDialog.Show (ShowDoubleCoinVideo, OnGameContinue, false);

			}


			if (!GameManager.instance.playerVehicle.bGhost)
			{
				GameData.ApplySessionStats();
				GameData.Save();
				GameData.ApplyAchievements();
				timesSinceLastRevive++;
			}

			GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
			if (GameCenter_GPGSManager.UserSignedIn)
			{
				Leaderboards.ReportScore(LEADERBOARD_ID, (long) travelledDistanceLastRound);
				scoreReported = true;
			}

			if (wasWatchingReplay)
				Analytics.GameReplay ();
			else
				Analytics.GameOver (travelledDistanceLastRound, wasChallengingReplay);

			TimeSpan presentTimeRemaining = GameData.TimeToNextPresent();
			// Example: 1h05m remaining gives hours 1 and minutes 5 for the text. Zero or negative
			// time shows READY!.
			presentNextRewardText.text = presentTimeRemaining.TotalMinutes > 0 ? Translation.Format("gameoverscreen.tillnextpresent", presentTimeRemaining.Hours, presentTimeRemaining.Minutes) : "READY!";

			shareMenuRoot = transform.Find("ShareMenu/Dialog/Options");
			shareMenuRoot.Find("ReplayKit").gameObject.SetActive(false);
			shareMenuRoot.Find("ToLeaderboards").gameObject.SetActive(false);
			GameObject replayShareBtn = shareMenuRoot.Find("ShareReplay").gameObject;
			// The share-replay option is active only when replays are allowed. EvaluateShareMenu
			// then shows or hides the share button based on the options still active.
			if(allowReplaysAndChallenges)
				replayShareBtn.GetComponent<Button>().onClick.AddListener(ShareReplayViaLink);
			replayShareBtn.SetActive(allowReplaysAndChallenges);
			EvaluateShareMenu();

		}

		/// <summary>
		/// An interstitial is shown only if one is available, enough games have been played for the
		/// remote setting, and the interval counter is 0.
		/// </summary>
		void ShowGameOverInterstitial()
		{
			if (EvreToManager.Instance.IsInterstitialAvailable () && TimeManager.gamePlayed >= RemoteSettingManager.Instance.adsFromStart && EvreToManager.Instance.InterstitialInterval == 0)
			{
				EvreToManager.Instance.interstitialShowCallback = () => { EventPush.PushEvent("interstitial_end_show"); };
				EvreToManager.Instance.interstitialClickCallBack = () => {EventPush.PushEvent("interstitial_end_success");};
				EvreToManager.Instance.ShowInterstitial();
			}
		}

		/// <summary>
		/// Counts the active options. With none, the share button is hidden. With exactly one, a
		/// share tap triggers it directly. With more, the menu popup opens. The array is captured
		/// when this runs, and a new listener is added on every call that gets past the empty
		/// check.
		/// </summary>
		void EvaluateShareMenu()
		{
			Button[] buttonsStillActive = shareMenuRoot.GetComponentsInChildren<Button>(false);
			//If there's no buttons, turn off the share button.
			if(buttonsStillActive.Length == 0)
			{
				shareBtnObj.SetActive(false);
				return;
			}

			shareMenuPopup = transform.Find("ShareMenu").GetComponent<PopupDialog>();
			shareFeedbackPopup = transform.Find("ShareFeedback").GetComponent<PopupDialog>();
			shareFeedbackText = shareFeedbackPopup.GetComponentInChildren<Text>(true);
			Button shareBtn = shareBtnObj.GetComponent<Button>();
			shareBtn.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				//If theres 1 button, just push it. Otherwise we show the share menu and wait for them to choose first.
				if(buttonsStillActive.Length == 1)
					buttonsStillActive[0].onClick.Invoke();
				else				
					shareMenuPopup.Show(null);
			});
			shareBtnObj.SetActive(true);
		}
			
		/// <summary>
		/// Each banner gets a click action, an eligibility callback that returns whether to show
		/// it, and optionally a callback for when it is shown. FillComplete runs after every banner
		/// has been added.
		/// </summary>
		void SetupBanners()
		{
			banners.Awake();

			// Called once when the banners are built, so the first-time reward flag is used up
			// even if the coin banner is never tapped.
			int rewardCoin = GetRewardCoin ();
            earnCoinsBanner = banners.AddBanner(BannerSystem.BannerType.Earn, "EarnCoins",() => {
				EventPush.PushEvent ("click_coin");
				EnableInteraction (false);
				GameManager.MuteGame ();
				if (EvreToManager.Instance.IsRewardVideoAvailable) 
				{					
					EvreToManager.Instance.rewardVideoCallBack = () => { this.OnCoinAdResult (GameOverScreen.COIN_AD_REWARD_NAME, rewardCoin); EventPush.PushEvent("video_coin_success");};
					EvreToManager.Instance.rewardVideoCancelCallBack = () => { this.OnAdClosed ();};
					EvreToManager.Instance.rewardVideoShowCallback = () => { EventPush.PushEvent("video_coin_show");};
					EvreToManager.Instance.ShowRewardVideo ();
				}
				Analytics.GameOverBanner ("CoinReward", true);

			}, (banner) => {
				// The coin banner is eligible only outside playback, when a reward video is ready
				// and the reward is positive. Its labels are filled with the amount at that time.
				if (wasWatchingReplay)	//Don't display when watching replays
					return false;

				if (EvreToManager.Instance.IsRewardVideoAvailable)
				{
					var rewardAmount = rewardCoin;

					if ( rewardAmount > 0 )
					{
						banner.root.Find ("OnAppear/Coin/Text").GetComponent<Text> ().text = rewardAmount.ToString ();
						banner.root.Find ("OnAppear/Text").GetComponent<Text> ().text = string.Format (Translation.Get ("gameoverscreen.earn"), rewardAmount.ToString ());
						return true;
					}
				}
					

				return false;
			}, ()=>{
				EventPush.PushEvent("coin_show");
			});
			 

			prizeBanner = banners.AddBanner(BannerSystem.BannerType.Spend, "PrizeBanner", () => {
				PrizeScreen.OnlyGetReward = false;
				HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				Analytics.GameOverBanner ("PrizeClaim", true);
			}, (banner) => {
				// The prize banner needs at least 100 coins and at least one car or costume that
				// can still be won.
				if (GameData.GetTotalCoinCount() < 100)
					return false;
			
				bool hasItemToWin = GameData.GetEligiblePrizeCars().Length != 0 || GameData.GetEligiblePrizeCostumes().Length != 0;
				if (hasItemToWin)
				{
					banner.SetFillState(Translation.Get("gameoverscreen.winaprize"), "");
				}

				return hasItemToWin;
			});

			removeAdsbanner = banners.AddBanner(BannerSystem.BannerType.Spend, "RemoveAds", () => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			}, (banner) => {
				return false;
			});
				
			GamePromoData skaterPromo = new GamePromoData(Translation.Get("common.gamename.skater"), "failyskater", "id1439294504", "PlayFailySkater", "https://app.adjust.com/1t4r0pc");

			banners.AddBanner(BannerSystem.BannerType.Promo, "SkaterPromo", () => {
				
				CheckOutOtherGame(skaterPromo);

			}, (banner) => { 
				return AppsflyerManager.GamePlayed >= 0 && false;
			}, () => {
				//send other game tracking events
				this.SendAdjustTracking("https://view.adjust.com/impression/1t4r0pc");
			});

			GamePromoData tumblerPromo = new GamePromoData(Translation.Get("common.gamename.tumbler"), "failytumbler", "id1439169417", "PlayFailyTumbler", "https://app.adjust.com/wixm156");

			banners.AddBanner(BannerSystem.BannerType.Promo, "TumblerPromo", () => {

				CheckOutOtherGame(tumblerPromo);

			}, (banner) => { 
				return AppsflyerManager.GamePlayed >= 0 && false;
			}, () => {
				//send other game tracking events
				this.SendAdjustTracking("https://view.adjust.com/impression/wixm156");
			});

			GamePromoData riderPromo = new GamePromoData(Translation.Get("common.gamename.rider"), "failybikes", "id1439292621", "PlayFailyRider", "https://app.adjust.com/27bthdn");

			banners.AddBanner(BannerSystem.BannerType.Promo, "RiderPromo", () => {

				CheckOutOtherGame(riderPromo);

			}, (banner) => { 
				return AppsflyerManager.GamePlayed >= 0 && false;
			}, () => {
				//send other game tracking events
				this.SendAdjustTracking("https://view.adjust.com/impression/27bthdn");
			});

			GamePromoData brakesPromo = new GamePromoData("Faily Brakes", "failybrakes", "id1063191689", "PlayFailyBrakes", "");

			banners.AddBanner(BannerSystem.BannerType.Promo, "BrakesPromo", () => {

				CheckOutOtherGame(brakesPromo);

			}, (banner) => { return AppsflyerManager.GamePlayed >= 0 && false; });

			// The ghost race and replay banners depend only on whether replays or challenges were
			// active.
			banners.AddBanner(BannerSystem.BannerType.Promo, "RaceGhost", () => { 
				Analytics.GameOverBanner("GhostBanner", true); 
				EventPush.PushEvent ("ghost_banner_click");
				EvaluateShowGhostAd();
			}, (banner) => { return allowReplaysAndChallenges; }, () => { EventPush.PushEvent ("ghost_banner_show"); });

			banners.AddBanner(BannerSystem.BannerType.Promo, "WatchReplay", () => { Analytics.GameOverBanner("ReplayBanner", true); ViewReplay(); }, (banner) => { return allowReplaysAndChallenges; });

			banners.FillComplete();
		}

		/// <summary>
		/// Rank-ups and completed missions share one popup path. The flag tells them apart for the
		/// title and icon folder.
		/// </summary>
		void OnRankUp(string ID, string title, string description, string img)
		{
			PushMissionUpdate (new MissionSystemUpdateStub(description, img, false));
		}

		void MissionCompleted(string ID, string title, string description, string img)
		{
			PushMissionUpdate (new MissionSystemUpdateStub(description, img, true));
		}

		/// <summary>
		/// The update is shown at once if the popup is free. Otherwise it waits on the stack until
		/// the current popup closes.
		/// </summary>
		void PushMissionUpdate(MissionSystemUpdateStub update)
		{
			if(!missionSystemDialog.active)
				ShowMissionSystemUpdate(update);
			else
				missionUpdateQueue.Push(update);
		}

		void MissionCoinsAwarded(int quantity)
		{
			missionCoinRewardQueue.Enqueue(quantity);
		}

		/// <summary>
		/// Any button choice leads to ProcessMissionResult, which pays any coin reward and moves on
		/// to the next popup.
		/// </summary>
		void ShowMissionSystemUpdate(MissionSystemUpdateStub update)
		{
			string title = Translation.Get(update.isMission ? "missions.missioncomplete" : "missions.rankup");
			Action<int> result = (selection) => {
				ProcessMissionResult();
			};

			missionSystemDialog.Show(title, update.description, update.icon, update.isMission, result, Translation.Get("popup.okay"));
		}

		/// <summary>
		/// The coin queue and the popup stack are separate, so amounts are matched to popups only
		/// by order. An empty queue gives a reward of 0 and no bling.
		/// </summary>
		void ProcessMissionResult()
		{
			//If there's coin rewards/present, a coin bling will play first and then this logic should follow.
			int coinReward = missionCoinRewardQueue.Count > 0 ? missionCoinRewardQueue.Dequeue() : 0;
			if(coinReward > 0)
			{
				CoinBlinger.instance.SpawnBling(Vector2.zero, coinReward, false);
			}

			if(missionUpdateQueue.Count > 0)
			{
				StartCoroutine(QueueNextMissionPopup());
			}
		}

		IEnumerator QueueNextMissionPopup()
		{
			//To avoid issues with evaluating the current button, we need to wait a tick.
			yield return null;
			ShowMissionSystemUpdate(missionUpdateQueue.Pop());
		}

		/// <summary>
		/// The icon is loaded from a folder chosen by the flag. Example: a rank-up icon "x" loads
		/// "Common/RankIcons/x". A missing sprite leaves icon null.
		/// </summary>
		struct MissionSystemUpdateStub
		{
			public string description;
			public Sprite icon;
			public bool isMission;

			public MissionSystemUpdateStub(string description, string iconName, bool isMission)
			{
				this.description = description;
				this.isMission = isMission;

				string prefix = isMission ? "Common/MissionIcons" : "Common/RankIcons";
				string proccessedPath = prefix + "/" + iconName;
				icon = Resources.Load<Sprite>(proccessedPath);
			}
		}

		#region Ad Calls

		/// <summary>
		/// Returns whether the ad was started. On completion it revives through
		/// OnReviveAdShowResult. Cancelling only restores input and sound.
		/// </summary>
		private bool ShowReviveAd ()
		{
			if(EvreToManager.Instance.IsRewardVideoAvailable)
			{
				EnableInteraction(false);
				GameManager.MuteGame();
				EvreToManager.Instance.rewardVideoCallBack = () => { this.OnReviveAdShowResult("Revive", 1); EventPush.PushEvent("video_revive_success");};
				EvreToManager.Instance.rewardVideoCancelCallBack = () => { this.OnAdClosed ();};
				EvreToManager.Instance.rewardVideoShowCallback = () => { EventPush.PushEvent("video_revive_show");};	
				EvreToManager.Instance.ShowRewardVideo ();	
				Analytics.GameOverBanner ("ReviveBanner", true);	
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds at most 100 coins, so a 50 reward adds 50. The bling starts at the coin button,
		/// converted into the canvas's local space, and the button is then disabled so it can be
		/// claimed once per screen.
		/// </summary>
		void OnCoinAdResult (string rewardName, int rewardAmount)
		{
			GameData.AddCoinsByAd (Mathf.Min (100, rewardAmount));
			GameData.Save ();
			GameManager.DelayInterstitialAd ();
			CoinBlinger.instance.SpawnBling (CoinBlinger.instance.canvasRect.transform.InverseTransformPoint (coinAd.transform.position), rewardAmount,false);

			GameManager.UnmuteGame ();
			EnableInteraction (true);
            // Replaces the button label with a fixed claimed text.
            coinAdText.text = "已领取";
            coinAd.interactable = false;
		}

		/// <summary>
		/// Input and sound are restored before Revive restarts the game.
		/// </summary>
		void OnReviveAdShowResult (string rewardName, int rewardAmount)
		{
			EnableInteraction(true);
			GameManager.UnmuteGame();
			Revive();
		}

		void OnAdClosed ()
		{
			EnableInteraction(true);
			GameManager.UnmuteGame();
		}

		#endregion
				
		/// <summary>
		/// These helpers drive the progress popup and the error dialog used by the upload chain.
		/// </summary>
		void ShowSharingFeedback(string msg)
		{
			shareFeedbackText.text = msg;
			shareFeedbackPopup.Show();
		}

		void HideSharingFeedback()
		{
			shareFeedbackPopup.Dismiss();
		}

		void ShowSharingErrorMsg(string message, System.Action<int> result, params string[] options)
		{
			dynamicDialog.Show("Error", message, result, options);
		}
		
		/// <summary>
		/// Passes the stored link, subject and body to the share helper. The default body has a {0}
		/// slot.
		/// </summary>
		void ShareStoredLink()
		{
			ChallengeScreen.GenerateAndShareLink(replayShareURL, replayShareSubject, replayShareBody, shareBtnObj.transform);
		}

		/// <summary>
		/// Runs whether the upload succeeded or not. After the chain ends it always hides the
		/// progress popup, restores input and turns the banners back on.
		/// </summary>
		IEnumerator ShareReplay()
		{
			yield return StartCoroutine(ShareReplayCo());

			HideSharingFeedback();
			EnableInteraction(true);
			banners.SetActive(true);
		}

		/// <summary>
		/// A replay downloaded from elsewhere is not shared again. Otherwise the player confirms
		/// first; result 0 means yes, and a stored link is reused instead of uploading again.
		/// </summary>
		void ShareReplayViaLink()
		{
			if (BrakesReplayManager.currentReplay.WasDownloaded)
			{
				banners.SetActive(true);
				return;
			}

			//Display description in a dynamicdialog, and offer them share/cancel responses.
			dynamicDialog.Show(null, "Challenge your friends to beat your run!", (result) => 
				{ 
					if (result == 0) 
					{
						if (alreadyHasShareURL)
						{
							Analytics.SharedReplay(true);
							ShareStoredLink();
							banners.SetActive(true);
						}
						else
							StartCoroutine(ShareReplay());
					}
				}, Translation.Get("startscreen.xPromotion.yes"), Translation.Get("startscreen.xPromotion.no"));
		}

		/// <summary>
		/// Shares the replay in three requests: init returns the URLs, upload sends the replay
		/// bytes, and confirm returns the share link. Each handler sets done on entry and clears it
		/// only when it starts the next request, so the wait loop ends when any stage stops. The
		/// handlers are declared as null first so each lambda can refer to the next one.
		/// </summary>
		IEnumerator ShareReplayCo()
		{
			BrakesReplayManager.NotifyOnGameEnd ();

			ShowSharingFeedback(Translation.Get("onlinereplays.contactingserver"));
			bool done = true;
			Action<DraranorHttp> onInit = null;
			Action<DraranorHttp> onUploaded = null;
			Action<DraranorHttp> onConfirmed = null;
			Dictionary<string, object> process = null;

			// The replay is serialized once and these bytes are reused as the upload body.
			byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();
			using (var md5 = MD5.Create())
			{
				md5.ComputeHash (replay);
			}

			onInit = (http) =>
			{
				done = true;
				// A transport error or an empty body is shown as a message chosen by the web
				// exception status.
				if (http.errorMessage != null || String.IsNullOrEmpty(http.text))
				{
					if (http.webException == WebExceptionStatus.NameResolutionFailure)
						ShowSharingErrorMsg("Could not resolve server address", null, Translation.Get("popup.okay"));
					else if (http.webException == WebExceptionStatus.ConnectFailure)
						ShowSharingErrorMsg("Connection failure", null, Translation.Get("popup.okay"));
					else if (http.webException == WebExceptionStatus.RequestCanceled)
						ShowSharingErrorMsg("Connection timed out", null, Translation.Get("popup.okay"));
					else
						ShowSharingErrorMsg("Can't connect to server.", null, Translation.Get("popup.okay"));
				}
				else
				{
					process = Json.Deserialize(http.text) as Dictionary<string, object>;
					object upgradeVerbose;
					// An "upgrade" key blocks the upload unless its value is exactly false. A
					// string value becomes the translated message, and true uses the default text.
					if (process != null && process.TryGetValue("upgrade", out upgradeVerbose) && (!(upgradeVerbose is bool) || (bool)upgradeVerbose))
					{
						string upgradeMessage = upgradeVerbose is string ? Translation.Str((string)upgradeVerbose) : "You need to be on the latest version to use this feature";
						ShowSharingErrorMsg(upgradeMessage, (selection) => { if (selection == 0) { ChallengeScreen.GoToStore(); } }, Translation.Get("onlinereplays.update"));
					}
					else
					{
						object errorMessage = null;
						if (process != null && process.TryGetValue("error", out errorMessage))
						{
							string errStr = errorMessage is string ? Translation.Str((string)errorMessage) : "Server refused upload.";
							ShowSharingErrorMsg(errStr, null, Translation.Get("popup.okay"));
						}
						else
						{
							object uploadUrlValue = null;
							if (process != null && process.TryGetValue ("upload", out uploadUrlValue))
							{
								// Uploads the replay bytes as binary to the URL the server gave.
								DraranorHttp.Request (uploadUrlValue, replay, "application/binary").onResponse = onUploaded;
								ShowSharingFeedback (Translation.Get("onlinereplays.uploadingreplay"));
								done = false;
							}
							else
							{
								ShowSharingErrorMsg("Bad init response.", null, Translation.Get("popup.okay"));
							}
						}
					}
				}
			};

			onUploaded = (http) =>
			{
				done = true;
				if (http.errorMessage != null)
				{
					object errorUrlValue = null;
					// If the init response gave an error URL, the upload error text is sent there
					// before the player sees the failure.
					if (process.TryGetValue ("onError", out errorUrlValue))
					{
						DraranorHttp.Request (errorUrlValue, Encoding.UTF8.GetBytes (http.errorMessage), "text/plain");
					}
					ShowSharingErrorMsg("Error - upload failed", null, Translation.Get("popup.okay"));
				}
				else
				{
					object confirmUrlValue = null;
					if (!process.TryGetValue ("onUploaded", out confirmUrlValue))
					{
						ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
					}
					else
					{
						// Sends the upload response on to the confirm URL, as UTF-8 text when
						// present and as raw bytes otherwise, with the same content type.
						byte[] confirmData = http.text != null ? Encoding.UTF8.GetBytes (http.text) : http.bytes;
						DraranorHttp.Request (confirmUrlValue, confirmData, http.response.ContentType).onResponse = onConfirmed;
						ShowSharingFeedback(Translation.Get("onlinereplays.verifying"));
						done = false;
					}
				}
			};

			onConfirmed = (http) =>
			{
				done = true;
				if (http.errorMessage != null || String.IsNullOrEmpty(http.text))
				{
					ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay" ));
				}
				else
				{
					Dictionary<string, object> result = Json.Deserialize (http.text) as Dictionary<string, object>;
					object errorMessage = null;
					if (result != null && result.TryGetValue("error", out errorMessage))
					{
						string errStr = errorMessage is string ? Translation.Str((string)errorMessage) : "Error validating upload.";
						ShowSharingErrorMsg(errStr, null, Translation.Get("popup.okay"));
					}
					else
					{
						object confirmedUrlValue = null;
						if (result == null || !result.TryGetValue ("url", out confirmedUrlValue))
						{
							ShowSharingErrorMsg("Error - Bad confirm response.", null, Translation.Get("popup.okay"));
						}
						else
						{
							// The server may override the default share subject and body. A
							// non-string override becomes null.
							replayShareURL = confirmedUrlValue as string;
							replayShareSubject = "Faily Brakes";
							replayShareBody = "Check out my score in Faily Brakes! {0}";
							object overrideSubject;
							if (result.TryGetValue("subject", out overrideSubject))
							{
								replayShareSubject = overrideSubject as string;
							}
							object overrideBody;
							if (result.TryGetValue("body", out overrideBody))
							{
								replayShareBody = overrideBody as string;
							}
							Analytics.SharedReplay(false);
							ShareStoredLink();
						}
					}
				}
			};

			// Cleared before the first request, then polled once per frame until a stage sets it
			// and starts nothing more.
			done = false;
			DraranorHttp.Request("GET", replayServerInfoURL, (byte[])null, (string)null).onResponse = onInit;
			while (!done) { yield return null; }
		}

		/// <summary>
		/// The CanvasGroup is fetched on first use. Turning interaction on also relinks gamepad
		/// navigation.
		/// </summary>
		void EnableInteraction(bool enable)
		{
			if(cg == null)
			{
				cg = GetComponent<CanvasGroup>();
			}

			cg.interactable = enable;

			if(enable)
			{
				RefreshTopAndBottomButtonsForControllerNavigation();
			}
		}

		/// <summary>
		/// Uses a PlayerPrefs flag that persists across sessions. The first call ever returns 50
		/// and sets the flag, and every later call returns the default of 20.
		/// </summary>
		private int GetRewardCoin ()
		{
			int rewardAmount = GameOverScreen.DEFAULT_COIN_AD_REWARD_AMOUNT;
			string key = "FirstTimeWatch";
			if (PlayerPrefs.GetInt(key, 0) == 0)
			{
				PlayerPrefs.SetInt (key, 1);
				rewardAmount = 50;
				return rewardAmount;
			}
			return rewardAmount;
		}
		#region other extension

				
		/// <summary>
		/// Sends a one-off GET and ignores the response. It runs as a coroutine on this object, so
		/// deactivating the object stops it.
		/// </summary>
		public void SendAdjustTracking (string url)
		{
			StartCoroutine(_SendAdjustTracking (url));
		}

		IEnumerator _SendAdjustTracking (string url)
		{
			UnityWebRequest www = UnityWebRequest.Get(url);
			yield return www.SendWebRequest();
		}

		/// <summary>
		/// In the editor it grants the coins and always opens the chest, whatever the key count. On
		/// a device, a finished video adds PickupManager.CoinNum coins and opens the chest at 3 or
		/// more keys, otherwise the utility dialog. Cancelling goes to OnGameContinue.
		/// </summary>
		public void ShowDoubleCoinVideo()
		{
			if (Application.isEditor) 
			{
				CoinBlinger.instance.SpawnBling (Vector3.zero,PickupManager.CoinNum,false);
				GameData.AddCoinsByAd (PickupManager.CoinNum);
				newMainDialog.gameObject.SetActive (false);
				Instantiate<ChestDialog> (chestDialog);
				ChestDialog.onClose = () => {
					utilityDialog.Show();
				};
				return;
			}
			EvreToManager.Instance.rewardVideoCallBack = delegate()
			{
				EventPush.PushEvent("video_double_success");
				CoinBlinger.instance.SpawnBling (Vector3.zero,PickupManager.CoinNum,false);
				GameData.AddCoinsByAd (PickupManager.CoinNum);
				newMainDialog.gameObject.SetActive (false);
				if (PickupManager.KeyNumber >= 3) {
					Instantiate<ChestDialog> (chestDialog);
					ChestDialog.onClose = () => {
						utilityDialog.Show();
					};
				}
				else
				{
					utilityDialog.Show();
				}
				return;
			};

			EvreToManager.Instance.rewardVideoCancelCallBack = delegate()
			{
				OnGameContinue();
			};
			EvreToManager.Instance.ShowRewardVideo();

		}

		/// <summary>
		/// Example: 2 keys shows the utility dialog. With 3 or more, the chest opens and its static
		/// close callback shows the utility dialog, replacing any earlier close callback.
		/// </summary>
		public void OnGameContinue ()
		{
			newMainDialog.gameObject.SetActive (false);

			if (PickupManager.KeyNumber >= 3) {
				Instantiate<ChestDialog> (chestDialog);
				ChestDialog.onClose = () => {
					utilityDialog.Show();
				};
			}
			else
			{
				utilityDialog.Show();
			}
		}

		/// <summary>
		/// Set in the inspector. OnCoinAdResult uses the coin button and its label, and
		/// SetupNewMain disables the ghost and prize buttons.
		/// </summary>
		public Button coinAd;
		public Button gBtn;
		public Button prizeBtn;
		public Text coinAdText;
		/// <summary>
		/// Offers a fixed 50-coin reward, unlike the banner's first-time amount. The analytics call
		/// runs even if no video was ready.
		/// </summary>
		public void OnCoinBtnClick()
		{
            if (EvreToManager.Instance.IsRewardVideoAvailable)
            {
                EventPush.PushEvent("click_coin");
                EnableInteraction(false);
                GameManager.MuteGame();
                EvreToManager.Instance.rewardVideoCallBack = () => { this.OnCoinAdResult(GameOverScreen.COIN_AD_REWARD_NAME, 50); EventPush.PushEvent("video_coin_success"); };
                EvreToManager.Instance.rewardVideoCancelCallBack = () => { this.OnAdClosed(); };
                EvreToManager.Instance.rewardVideoShowCallback = () => { EventPush.PushEvent("video_coin_show"); };
                EvreToManager.Instance.ShowRewardVideo();
            }
			
            Analytics.GameOverBanner("CoinReward", true);
		}

		/// <summary>
		/// Does the same thing as the prize banner's click action.
		/// </summary>
		public void OnPrizeClick()
		{
			PrizeScreen.OnlyGetReward = false;
			HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			Analytics.GameOverBanner ("PrizeClaim", true);
		}
		/// <summary>
		/// Takes the same path as the bottom-row ghost button.
		/// </summary>
		public void OnReplayClick()
		{
			EventPush.PushEvent("ghost_button_click");
			EvaluateShowGhostAd();
		}
		public void HideNatives()
		{
			utilityDialog.HideNatives();
		}
		#endregion
	}
