/*
 * Decides for each run whether the current replay is recorded, played back, or recorded while a
 * ghost replay plays alongside it (challenge), and routes game events into the matching
 * BrakesReplay. Menus queue a mode with ChallengeThisReplayNext, ViewThisReplayNext or
 * DisableRecordingNextRun; StartRun reads those next-run flags, sets up the replays, then resets
 * the flags to record-next. Callbacks hooked in CallbackSetup answer requests for traffic seeds,
 * pickups, crash effects and world seeds: in a challenge the value comes from the ghost and is
 * copied into current, in playback it comes from current, otherwise a default or random value is
 * used. Update steps the active replays each frame and shows one-shot feedback text.
 */
using System;
using UnityEngine;

public class BrakesReplayManager : MonoBehaviour
{
	/// <summary>
	/// Created on first access through instance, which adds the component to Global's object and
	/// hooks the callbacks.
	/// </summary>
	static BrakesReplayManager _instance;

	///
	/// Types
	///
	enum State
	{
		Idle,
		Recording,
		Playing,
		Challenging
	}

	///
	/// Globals
	///
	BrakesReplay current;
	/// <summary>
	/// Replay that plays as the opponent in a challenge; set to null for view and record runs.
	/// </summary>
	BrakesReplay ghost;
	/// <summary>
	/// World info kept by DisableRecordingNextRun for a revive; GetWorldBuilderSeed uses it and
	/// clears it.
	/// </summary>
	private static WorldBuilderRecordingInfo reviveWorldBuilderInfo = null;

	private bool bShouldUpdate = false;
	private State state = State.Idle;

	/// <summary>
	/// When true, SpawnFx stops adding effects to current.
	/// </summary>
	public bool revived;
	/// <summary>
	/// One-shot flags for the start, player-ahead and ghost-ahead messages; ClearFeedbackText
	/// resets them at each StartRun.
	/// </summary>
	private bool[] HaveShownFeedback = new bool[3];

	public static void Create() {
		_instance = Global.instance.gameObject.AddComponent<BrakesReplayManager> ();
		_instance.CallbackSetup ();
	}

	///
	///	Properties
	///
	public static BrakesReplayManager instance {
		// Creates the manager on first access.
		get {
			if (_instance == null) {
				Create ();
			}
			return _instance;
		}
	}
	public static BrakesReplay currentReplay {
		get { return instance.current; }
	}
	public static BrakesReplay ghostReplay {
		get { return instance.ghost; }
	}

	///
	/// Functions
	///

	// Init Functions for main game loop
	// These are called directly from within functions in `Vehicle.cs`
	public static void NotifyOnGameStart() {
		// Hooked to GameManager.onGameStarted. In a challenge both the record branch and the
		// challenge branch run, so current is started twice and the ghost is started with 0.5.
		if (PlayingReplay ()) {
			instance.current.Start (0.0f);
		}

		if (RecordingReplay () || ChallengingReplay ()) {
			instance.current.Start (0.0f);
			instance.current.ActivateVehicleRecorder ();
		}     
		if (ChallengingReplay ()) {
			instance.ghost.Start (0.5f);
			instance.current.Start (0.0f);
		}
	}

	public static void NotifyOnGameEnd() {
		// Recording streams stop before the replays themselves stop; the state then always returns
		// to Idle.
		if (RecordingReplay () || ChallengingReplay ()) {
			instance.current.DeactivateRagdollRecorder ();
			instance.current.DeactivateVehicleRecorder ();
		}
		if (RecordingReplay () || PlayingReplay () || ChallengingReplay ()) {
			instance.PlayerStop ();
		}
		if (ChallengingReplay ()) {
			instance.GhostStop ();
		}
		instance.state = State.Idle;
	}

	// Update
	void Update () {

		// Do feedback text
		if (ChallengingReplay ()) {
			UpdateChallengeFeedbackText ();
		}
		if (PlayingReplay ()) {
			UpdateReplayFeedbackText ();
		}

		// Update player/ghost
		switch (state) {
		case State.Idle:
			break;
		// Recording and Playing both step current; Challenging steps the ghost first, then
		// current.
		case State.Recording:
		case State.Playing:
			current.Update ();
			break;
		case State.Challenging:
			ghost.Update ();
			current.Update ();
			break;
		}
	}

	// Mode info
	public static bool PlayingReplay() {
		// Each mode query compares the one state field, so at most one of them is true.
		return instance != null && instance.state == State.Playing;
	}
	public static bool ChallengingReplay() {
		return instance != null && instance.state == State.Challenging;
	}
	public static bool RecordingReplay() {
		return instance != null && instance.state == State.Recording;
	}
	public static bool SystemIdle() {
		return instance != null && instance.state == State.Idle;
	}

	//
	// Next state functions
	//

	bool _bChallengeNext = false;
	bool _bReplayNext = false;
	/// <summary>
	/// Record-next is the default, and StartRun restores it after every run.
	/// </summary>
	bool _bRecordNext = true;

	/// <summary>
	/// Static wrappers over the instance fields; only this class can set them.
	/// </summary>
	public static bool bChallengeNext {
		get { return instance._bChallengeNext; }
		private set { instance._bChallengeNext = value; }
	}
	public static bool bReplayNext {
		get { return instance._bReplayNext; }
		private set { instance._bReplayNext = value; }
	}
	public static bool bRecordNext {
		get { return instance._bRecordNext; }
		private set { instance._bRecordNext = value; }
	}

	//
	// Called from loading scene to configure BrakesReplayManager
	//
	public static void StartRun() {
		// Priority is challenge, then view, then record, else idle. A view also drops the ghost,
		// jumps the HUD to the crashed screen and hides the UI.
		if (bChallengeNext) {
			SetupChallengeMode ();
		} else if (bReplayNext) {
			SetupPlayMode ();
			instance.ghost = null;
			HUDManager.instance.GoToScreen (HUDManager.Screen.Crashed);
			CommonScreen.instance.HideUI ();
		} else if (bRecordNext) {
			SetupRecordMode ();
			instance.ghost = null;
		} else {
			instance.state = State.Idle;
		}

		// Feedback and next-run flags are reset here, so a queued challenge or view applies to one
		// run only.
		instance.ClearFeedbackText ();
		bChallengeNext = false;
		bReplayNext = false;
		bRecordNext = true;
	}

	public static void SetupRecordMode() {
		instance.state = State.Recording;
		// When reviving, the existing current replay is kept (SetupPlayerVehicle only resets its
		// cursors), so the revived run records into the same object.
		if (!GameManager.reviving) {
			instance.current = new BrakesReplay ();
		}
		instance.current.SetupPlayerVehicle (true);
	}

	public static void SetupPlayMode() {
		// current must already hold the replay queued by ViewThisReplayNext.
		instance.state = State.Playing;
		instance.current.SetupPlayerVehicle (false);
	}

	public static void SetupChallengeMode() {
		// Without a ghost replay the run is only recorded.
		if (instance.ghost == null) {
			SetupRecordMode ();
			instance.ghost = null;
		} else {
			// The player is set up for recording before the ghost vehicle is built; the state then
			// moves from Recording to Challenging.
			SetupRecordMode ();
			instance.ghost.SetupGhostVehicle ();
			instance.state = State.Challenging;
		}
	}

	///
	/// Private functions
	///

	private void ClearFeedbackText() {
		instance.HaveShownFeedback [0] = false;
		instance.HaveShownFeedback [1] = false;
		instance.HaveShownFeedback [2] = false;
	}

	/// <summary>
	/// Shows the start message once after the game starts, a "defeated" message once the player
	/// passes the ghost's recorded distance, and a "wins" message if the player's dizzy stars
	/// appear while short of that distance and before game over. Both of the last two set flags 1
	/// and 2, so only one of them appears per run. Example: ghost distance 250, player stops at
	/// 180: stars appear, 180 &lt; 250, and "wins" is shown.
	/// </summary>
	private void UpdateChallengeFeedbackText() {
		if (GameManager.gameStarted) {
			if (!HaveShownFeedback [0]) {
				if (ghost.UsingDefaultName ()) {
					CommonScreen.instance.DisplayFeedbackText (Translation.Get("ghosts.yourghost.start"));
				} else {
					CommonScreen.instance.DisplayFeedbackText (Translation.Format("ghosts.player.start", ghost.name));
				}
				HaveShownFeedback [0] = true;
			}
		}
		if (GameData.travelledDistance > ghost.distance) {
			if (!HaveShownFeedback [1]) {
				if (ghost.UsingDefaultName ()) {
					CommonScreen.instance.DisplayFeedbackText (Translation.Get("ghosts.yourghost.defeated"));
				} else {
					CommonScreen.instance.DisplayFeedbackText (Translation.Format("ghosts.player.defeated", ghost.name));
				}
				HaveShownFeedback [1] = true;
				HaveShownFeedback [2] = true;
			}
		}
		if (GameManager.instance.playerVehicle.myDriver.starsCreated) {
			if (!GameManager.gameOver && GameData.travelledDistance < ghost.distance) {
				if (!HaveShownFeedback [2]) {
					if (ghost.UsingDefaultName ()) {
						CommonScreen.instance.DisplayFeedbackText (Translation.Get("ghosts.yourghost.wins"));
					} else {
						CommonScreen.instance.DisplayFeedbackText (Translation.Format("ghosts.player.wins", ghost.name));
					}
					HaveShownFeedback [1] = true;
					HaveShownFeedback [2] = true;
				}
			}
		}
	}

	private bool CurrentIsRecorder() {
		return RecordingReplay () || ChallengingReplay ();
	}

	private void UpdateReplayFeedbackText() {
		if (GameManager.gameStarted) {
			if (!HaveShownFeedback [0]) {
				CommonScreen.instance.DisplayFeedbackText (Translation.Get ("ghosts.replay"));
				HaveShownFeedback [0] = true;
			}
		}
	}

	public static void ChallengeThisReplayNext(BrakesReplay replay) {
		// The replay is rewound so the ghost reads seeds and pickups from the start; record-next
		// stays true so the challenge run itself is recorded.
		instance.ghost = replay;
		replay.Reset ();
		bChallengeNext = true;
		bReplayNext = false;
		bRecordNext = true; // Automatically start record those after challenge
	}

	public static void ViewThisReplayNext(BrakesReplay replay) {
		// The replay becomes current and is rewound so playback starts from its first seed and
		// pickup.
		instance.current = replay;
		replay.Reset ();
		bChallengeNext = false;
		bReplayNext = true;
		bRecordNext = true; // Automatically start record those after challenge
	}

	public static void DisableRecordingNextRun() {
		// current must be non-null here. Its world info is kept for the revive, both replays are
		// dropped and all next-run flags are cleared, so StartRun goes Idle.
		reviveWorldBuilderInfo = instance.current.worldBuilderInfo;
		instance.current = null;
		instance.ghost = null;
		bChallengeNext = false;
		bReplayNext = false;
		bRecordNext = false;
	}

	//
	// SOME CALLBACKS
	//
	private void CallbackSetup() {
		// Recording
		Vehicle.onVehicleCrashNotifyGhostRecording += this.RecordPlayerCrash;
		// Events use +=, but the two pickup handlers and WorldBuilder.GetRNGSeed are single
		// delegates assigned with =, which replaces any earlier handler.
		Driver.onStopRecordingGhost += this.PlayerStop;
		Driver.OnBecameRestedForGhost += this.NotifyOnRested;
		TrafficSpawner.onGetSeed += this.HandleGetTrafficSeed;
		TrafficSpawner.onSetSeed += this.AddTrafficSeedToCurrent;
		CrashEffectPickup.onHandleGetSeedForCrashEffectPickup += HandleGetSeedForCrashEffectPickup;
		CrashEffectPickup.onHandleGetReplayCrashEffect += HandleGetReplayCrashEffect;
		CrashEffectPickup.onHandleSetReplayCrashEffect += AddCrashEffectPickupToCurrent;
		GameManager.onGameStarted += NotifyOnGameStart;
		PickupManager.onHandlePercentilesAfter = AddPickupToCurrent;
		PickupManager.onHandlePercentilesBefore = HandleGetPickup;
		WorldBuilder.GetRNGSeed = GetWorldBuilderSeed;
		
	}
	public void RecordPlayerCrash() {
		if (!CurrentIsRecorder()) {
			return;
		}

		// The ragdoll stream starts at the crash and a frame is recorded at once.
		current.ActivateRagdollRecorder ();
		current.RecordFrame ();
	}
	// This is called from Driver.cs after ragdoll freezes
	public void PlayerStop() {
		// current may be null after DisableRecordingNextRun.
		if (current != null) {
			current.Stop ();
		}
	}

	public void GhostStop() {
		ghost.Stop ();
	}

	private void NotifyOnRested() {
		if (!CurrentIsRecorder()) {
			return;
		}

		// Only the first rest event is kept, measured from the run start; later events see a
		// non-negative value and do nothing.
		if (current.torsoRestedTimestamp < 0.0f) {
			current.torsoRestedTimestamp = Time.time - current.timestampAtStart;
		}
	}

	private int HandleGetPickup() {
		// In a challenge, the ghost's next pickup is returned, and any non-negative one is copied
		// into current so the new recording repeats it. In playback, current is read; otherwise
		// the result is -1. The queued next-run flags also count, so calls made before StartRun
		// switches state already use the queued replay.
		if (ChallengingReplay () || bChallengeNext) {
			int val = ghost.GetNextPickup ();
			if (val >= 0) {
				AddPickupToCurrent (val);
			}
			return val;
		} else if (PlayingReplay () || bReplayNext) {
			return current.GetNextPickup ();
		} else {
			return -1;
		}
	}

	private void AddPickupToCurrent(int id) {
		if (!CurrentIsRecorder()) {
			return;
		}

		current.AddPickup (id);
	}

	public void HandleGetSeedForCrashEffectPickup(ref int seed, int range) {
		// here is where we get the per pickup thing

		if (!RecordingReplay () && !ChallengingReplay () && !PlayingReplay ()) {
			// Not recording or playing, random seed
			seed = UnityEngine.Random.Range (0, range);
		} else {
			// Recording or playing
			// Add or get (respectively)
			if (RecordingReplay()) {
				// Recording picks a fresh start index and a challenge copies the ghost's. Playback
				// keeps the loaded value, and every replay mode returns current's index.
				current.CrashEffectPickupStartIter = UnityEngine.Random.Range (0, range);
			} else if (ChallengingReplay ()) {
				current.CrashEffectPickupStartIter = ghost.CrashEffectPickupStartIter;
			}
			seed = current.CrashEffectPickupStartIter;
		}
	}

	public int HandleGetReplayCrashEffect() {
		// Same pattern as HandleGetPickup, applied to crash-effect pickups.
		if (ChallengingReplay () || bChallengeNext) {
			int val = ghost.GetNextCrashEffectPickup ();
			if (val >= 0) {
				AddCrashEffectPickupToCurrent (val);
			}
			return val;
		} else if (PlayingReplay () || bReplayNext) {
			return current.GetNextCrashEffectPickup ();
		} else {
			return -1;
		}
	}

	private void AddCrashEffectPickupToCurrent(int id) {
		if (!CurrentIsRecorder()) {
			return;
		}

		current.AddCrashEffectPickup (id);
	}

	private int HandleGetTrafficSeed() {
		// Same pattern as HandleGetPickup, applied to traffic seeds; -1 means no stored seed.
		if (ChallengingReplay () || bChallengeNext) {
			int val = ghost.GetNextTrafficSeed ();
			if (val >= 0) {
				AddTrafficSeedToCurrent (val);
			}
			return val;
		} else if (PlayingReplay () || bReplayNext) {
			return current.GetNextTrafficSeed ();
		} else {
			return -1;
		}
	}

	private void AddTrafficSeedToCurrent(int id) {
		if (!CurrentIsRecorder ()) {
			return;
		}
		
		current.AddTrafficSeed (id);
	}

	public static int GetThemeForGhost() {
		// For a queued challenge, returns the ghost's theme and stores it in current, creating a
		// record-mode replay first if current is null; -1 (no fixed theme) is returned without
		// copying. For a queued view, returns current's theme; otherwise -1.
		if (bChallengeNext) {
			int val = instance.ghost.themeID;
			if (val >= 0) {
				if (instance.current == null) {
					SetupRecordMode ();
				}
				instance.current.themeID = val;
			}
			return val;
		} else if (bReplayNext) {
			return instance.current.themeID;
		} else {
			return -1;
		}
	}

	public void AddClaimedPickupToCurrent(int pickupid, float duration) {
		if (!CurrentIsRecorder ()) {
			return;
		}
		current.AddClaimedPickup (pickupid, duration);
	}

	public static void SpawnFx(FXManager.FXType fx, Vector3 position, Quaternion rotation) {
		// Effects are recorded into current except during playback, with no current, or after a
		// revive.
		if (instance == null || instance.current == null || PlayingReplay () || instance.revived) {
			return;
		}
		instance.current.AddFxItem ((int)fx, position, rotation);
	}
	public static void SpawnFx(FXManager.FXType fx, Vector3 position, Quaternion rotation, Vector3 velocity) {
		if (instance == null || instance.current == null || PlayingReplay () || instance.revived) {
			return;
		}
		instance.current.AddFxItem ((int)fx, position, rotation, velocity);
	}

	public static void GetWorldBuilderSeed() {
		// Assigned to WorldBuilder.GetRNGSeed. Uses the ghost's world info for a queued challenge,
		// current's for a queued view, or the kept revive info. With none of these, WorldBuilder
		// gets seed -1 and null hashes.
		int seed = -1;
		String rulesHash = null;
		String propRulesHash = null;
		WorldBuilderRecordingInfo info = null;
		if (bChallengeNext) {
			info = instance.ghost.worldBuilderInfo;
		} else if (bReplayNext) {
			info = instance.current.worldBuilderInfo;
		} else if (GameManager.reviving) {
			info = reviveWorldBuilderInfo;
		}
		// Cleared on every call, so the revive info is used at most once.
		reviveWorldBuilderInfo = null;
		if (info != null) {
			seed = info.seed;
			rulesHash = info.rulesHash;
			propRulesHash = info.propRulesHash;
		}
		WorldBuilder.rngSeed = seed;
		WorldBuilder.rulesHash = rulesHash;
		WorldBuilder.propRulesHash = propRulesHash;
	}

}
