/*
 * Records one run of a vehicle into a replay and plays a stored replay back, either on the player
 * vehicle or on a separate ghost vehicle. Saving writes a header (nonce, version, save time,
 * distance, vehicle, driver, costume, theme and world-builder info), then the run data, then
 * per-frame body, steering and ragdoll streams, the effect and pickup systems, and a closing
 * nonce. Loading reads the same sequence back and creates each recorder before filling it.
 * SetupPlayerVehicle or SetupGhostVehicle chooses the recording or playback state and points all
 * three streams at one vehicle through SetRecorderTargets. Traffic seeds and crash-effect pickups
 * are kept as ordered lists with read cursors, so a later run can draw the same values in the same
 * order.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

public class BrakesReplay : BaseReplay
{
	// VISUAL
	public string name = BrakesReplay.DefaultGhostName;
	// - the ghost replay
	public Vehicle ghostVehicle = null;
	/// <summary>
	/// Vehicle the streams currently drive or sample; set only by SetRecorderTargets and used by
	/// the ragdoll and vehicle playback callbacks.
	/// </summary>
	public Vehicle target = null;
	public const string DefaultGhostName = "Ghost";
	/// <summary>
	/// Index into the theme table; -1 means no fixed theme, which GetThemeName shows as "Random".
	/// Stored as a signed 16-bit value so -1 round-trips.
	/// </summary>
	public int themeID = -1;
	/// <summary>
	/// Travelled distance at the last recorded frame; saved in the header and compared with the
	/// player's distance by the manager's feedback text.
	/// </summary>
	public float distance = 0.0f;
	public int vehicleID = 0;
	public int driverID = 0;
	public int costumeID = 0;
	public bool bBigHead = false;
	/// <summary>
	/// Reset to 0 when recording starts and saved with the run data.
	/// </summary>
	public float crashTimestamp = 0.0f;
	/// <summary>
	/// Seconds from run start at which the torso first came to rest; stays -1 until set, because
	/// the manager writes it only while it is negative. During playback, passing this time fires
	/// Driver.OnBecameRested.
	/// </summary>
	public float torsoRestedTimestamp = -1.0f;
	/// <summary>
	/// Makes the rest event fire at most once per playback; cleared by Reset.
	/// </summary>
	private bool bTorsoRested = false;
	/// <summary>
	/// World seed and rules hashes for the run; a load fails unless VerifyRulesCanLoad accepts
	/// them.
	/// </summary>
	public WorldBuilderRecordingInfo worldBuilderInfo = new WorldBuilderRecordingInfo();

	// algorithm stuff
	public List<int> trafficSeeds = new List<int>(20);
	/// <summary>
	/// Read cursor into trafficSeeds. Reads and appends both advance it, and Reset rewinds it to 0
	/// without clearing the list, so a loaded replay can be read again from its first seed.
	/// </summary>
	private int trafficSeedCurrent = 0;
	/// <summary>
	/// Start index for the crash-effect pickup sequence; chosen at random when recording and copied
	/// from the ghost when challenging, in the manager's HandleGetSeedForCrashEffectPickup.
	/// </summary>
	public int CrashEffectPickupStartIter = 0;
	public List<int> crashEffectReplayPickups = new List<int>(5);
	/// <summary>
	/// Read cursor into crashEffectReplayPickups, kept the same way as trafficSeedCurrent.
	/// </summary>
	private int crashEffectReplayPickupsCurrent = 0;

	// STREAMS
	private RigidBodyRecordingStream vehicleRecorder;
	/// <summary>
	/// Pelvis and limb motion; this stream is started only after a crash, through
	/// ActivateRagdollRecorder.
	/// </summary>
	private RagdollRecordingStream ragdollRecorder;
	/// <summary>
	/// Per-frame steering input, stored in fixed point.
	/// </summary>
	private GenericRecordingStream<float, Vehicle> steeringRecorder;

	/// <summary>
	/// Written first in the header and again as the footer; a load fails if either read does not
	/// match.
	/// </summary>
	private const uint MAGIC_NONCE = 0xF00DBABE;
	// nonce + version + unixtimestamp + distance
	private const ushort VERSION_MAJOR = 2;
	/// <summary>
	/// A load accepts only the same major version and a minor version no higher than this one.
	/// </summary>
	private const ushort VERSION_MINOR = 0;

	public BrakesReplay()
	{
		// Reset runs before the callbacks are attached, so a new replay starts with its cursors at
		// zero.
		Reset ();

		// After each played frame of a non-ghost replay, claimed pickups are applied and the rest
		// event fires once when elapsed time passes torsoRestedTimestamp. Example: a value of 4.2
		// fires on the first frame where Time.time - timestampAtStart exceeds 4.2; the default -1
		// never fires because of the > 0 check.
		onAfterPlayFrame += delegate {

			if (!bGhost) {
				UpdateClaimedPickups ();
				var elapsed = Time.time - timestampAtStart;
				if (!bTorsoRested && torsoRestedTimestamp>0 && elapsed > torsoRestedTimestamp) {
					bTorsoRested = true;
					if (Driver.OnBecameRested != null) {
						Driver.OnBecameRested ();
					}
				}
			} 

		};

		// While recording the player, every frame overwrites distance, so the saved value is the
		// distance at the last recorded frame.
		onAfterRecordFrame += delegate {

			if (!bGhost) {
				distance = GameData.travelledDistance;
			}

		};

	}

	/// <summary>
	/// Rewinds the read cursors and unlinks the ghost vehicle, which also makes bGhost false. The
	/// recorded lists are kept, so a stored replay can be played again from the start.
	/// </summary>
	override public void Reset() {
		base.Reset ();
		trafficSeedCurrent = 0;
		crashEffectReplayPickupsCurrent = 0;
		ghostVehicle = null;
		bTorsoRested = false;
	}

	/// <summary>
	/// True only once SetupGhostVehicle has created a ghost vehicle for this replay, and until the
	/// next Reset.
	/// </summary>
	public bool bGhost
	{
		get { return ghostVehicle != null; }
	}

	public static int GetHeaderLength() {
		// Constant size; the fields SaveHeader writes before worldBuilderInfo take 24 bytes
		// (4+2+2+4+4+2+2+2+2).
		return 96;
	}

	/// <summary>
	/// Field order must match LoadHeader exactly. The save time is whole seconds since 1970 UTC,
	/// cast to 32 bits; the ids are narrowed to 16 bits.
	/// </summary>
	override protected void SaveHeader(Stream output) 
	{
		var writer = new BinaryWriter (output);
		writer.Write (BrakesReplay.MAGIC_NONCE);
		writer.Write (BrakesReplay.VERSION_MAJOR);
		writer.Write (BrakesReplay.VERSION_MINOR);

		uint unixTimestamp = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
		writer.Write (unixTimestamp);

		writer.Write (distance);

		writer.Write ((ushort)vehicleID);
		writer.Write ((ushort)driverID);
		writer.Write ((ushort)costumeID);
		writer.Write ((short)themeID);

		worldBuilderInfo.Write (writer);
	}
	override protected void SaveFooter(Stream output) 
	{
		var writer = new BinaryWriter (output);
		writer.Write (BrakesReplay.MAGIC_NONCE);
	}
	/// <summary>
	/// Order must match LoadData: flags and timings, the two lists, timestamps, then vehicle,
	/// steering and ragdoll streams, then effects and pickups. frameCount is narrowed to 16 bits
	/// and later tells the steering reader how many frames to read.
	/// </summary>
	override protected void SaveData(Stream output) 
	{
		var writer = new BinaryWriter (output);
		writer.Write (bBigHead);
		writer.Write (this.crashTimestamp);
		writer.Write ((ushort)frameCount);
		writer.Write (torsoRestedTimestamp);
		writer.Write ((ushort)CrashEffectPickupStartIter);

		ReplayFunctions.WriteInt32List (trafficSeeds, writer);
		ReplayFunctions.WriteInt16List (crashEffectReplayPickups, writer);

		WriteTimeStamps (writer);

		vehicleRecorder.Write (writer);
		steeringRecorder.Write (writer);
		ragdollRecorder.Write (writer);

		WriteFxSystem (writer);
		WritePickupSystem (writer);
	}

	/// <summary>
	/// A nonce mismatch returns false without setting lastError; a different major version or a
	/// higher minor version sets the matching error. Example: a 2.1 file read by this 2.0 code
	/// fails with NewerVersion, and a 2.0 file goes on.
	/// </summary>
	override protected bool LoadHeader(BinaryReader bin, out ushort versionMajor, out ushort versionMinor)
	{
		uint nonce = bin.ReadUInt32 ();
		if (nonce != BrakesReplay.MAGIC_NONCE) {
			versionMajor = 0; versionMinor = 0;
			return false;
		}
		versionMajor = bin.ReadUInt16 ();
		versionMinor = bin.ReadUInt16 ();
		if (versionMajor != BrakesReplay.VERSION_MAJOR) {
			lastError = Error.WrongVersion;
			return false;
		}
		if (versionMinor > BrakesReplay.VERSION_MINOR) {
			lastError = Error.NewerVersion;
			return false;
		}

		// Read to move past the save time written by SaveHeader.
		uint unixTimestamp = bin.ReadUInt32 ();

		distance = bin.ReadSingle ();
		vehicleID = bin.ReadInt16 ();
		driverID = bin.ReadInt16 ();
		costumeID = bin.ReadInt16 ();
		// themeID was written as short and is read signed, so a stored -1 comes back as -1.
		themeID = bin.ReadInt16 ();

		worldBuilderInfo.Read (bin);
		// Replays whose world rules cannot be loaded are rejected with RulesHashError.
		if (!worldBuilderInfo.VerifyRulesCanLoad()) {
			lastError = Error.RulesHashError;
			return false;
		}

		return true;
	}

	override protected bool LoadFooter(BinaryReader bin, ushort versionMajor, ushort versionMinor)
	{
		uint nonce = bin.ReadUInt32 ();
		if (nonce != MAGIC_NONCE) {
			return false;
		}
		return true;
	}

	override protected bool LoadData(BinaryReader bin, ushort versionMajor, ushort versionMinor)
	{
		bBigHead = bin.ReadBoolean ();
		crashTimestamp = bin.ReadSingle ();
		// frameCount has to be set before the steering stream is read, because that reader loops
		// exactly frameCount times.
		frameCount = bin.ReadUInt16 ();
		torsoRestedTimestamp = bin.ReadSingle ();
		CrashEffectPickupStartIter = bin.ReadInt16 ();

		ReplayFunctions.ReadInt32List (trafficSeeds, bin);
		ReplayFunctions.ReadInt16List (crashEffectReplayPickups, bin);

		// Recorders
		ReadTimeStamps (bin);

		// Each stream must exist before its Read call, and each Create call also registers the
		// stream through AddRecorder. With no frame count, the default constructors are used.
		CreateVehicleRecorder ();
		CreateRagdollRecorder ();
		CreateSteeringRecorder ();

		vehicleRecorder.Read (bin);
		steeringRecorder.Read (bin);
		ragdollRecorder.Read (bin);

		CreateFxRecorder ();
		ReadFxSystem (bin);

		CreatePickupRecorder ();
		ReadPickupSystem (bin);

		return true;
	}

	//
	// RANDOM ALGO STUFF
	//
	public int GetNextTrafficSeed() {
		// Returns seeds in recorded order and -1 once the list runs out. Example: seeds [7, 12]
		// give 7, then 12, then -1 on every later call.
		if (trafficSeeds.Count > trafficSeedCurrent) {
			return trafficSeeds[trafficSeedCurrent++];
		} else { 
			// Challenge has ended - noone needs traffic seeds
			return -1;
		}
	}
	public void AddTrafficSeed(int i) {
		// Appending also moves the cursor, so values added while recording are not returned again
		// by GetNextTrafficSeed.
		trafficSeeds.Add (i);
		++trafficSeedCurrent;
	}

	public int GetNextCrashEffectPickup() {
		// Same cursor scheme as GetNextTrafficSeed: returns the next stored pickup, or -1 past the
		// end.
		if (crashEffectReplayPickups.Count > crashEffectReplayPickupsCurrent) {
			return crashEffectReplayPickups[crashEffectReplayPickupsCurrent++];
		} else { 
			// Challenge has ended - noone needs traffic seeds
			return -1;
		}
	}
	public void AddCrashEffectPickup(int i) {
		// Append and advance, as in AddTrafficSeed.
		crashEffectReplayPickups.Add (i);
		++crashEffectReplayPickupsCurrent;
	}

	//
	// VEHICLE STUFF
	//
	public void SetupPlayerVehicle(bool isRecording, bool isPlaying=false) 
	{
		// Reset comes first so recording and playback both start with rewound cursors.
		Reset ();

		var playerVehicle = GameManager.instance.playerVehicle;
		// In playback the body is kinematic, so the recorded stream moves it, not physics.
		playerVehicle.rBody.isKinematic = !isRecording;

		if (isRecording) {
			
			// CAREFUL: If play is started from the menus, this function will be called twice (once when the
			//          room is restored, and then once later when the actual run begins). This means variables
			//          you initialise here must not be modified by any other functions.
			frameCount = 0;
			crashTimestamp = 0.0f;
			// Identity of the run, saved in the header.
			vehicleID = GameData.GetVehicle();
			driverID = GameData.GetDriver();
			costumeID = GameData.GetCostume(driverID);
			// With isPlaying set, the world-builder info already in this replay is left as it is.
			if (!isPlaying) {
				worldBuilderInfo.seed = WorldBuilder.rngSeed;
				worldBuilderInfo.rulesHash = WorldBuilder.GetRules().hash;
				worldBuilderInfo.propRulesHash = WorldBuilder.GetPropRules().hash;
			}
			themeID = ThemeInfo.currentIndex;
			bBigHead = playerVehicle.myDriver.bBigHead;
			// Only the crash-effect list is cleared here; traffic seeds keep whatever this
			// instance already holds.
			crashEffectReplayPickups.Clear ();
			crashEffectReplayPickupsCurrent = 0;

			state = BaseReplay.State.RECORDING;
			// Frame counts passed to the streams: 60*100 = 6000 for body and steering, 60*20 =
			// 1200 for the ragdoll.
			CreateVehicleRecorder (60*100);
			CreateRagdollRecorder (60*20);
			CreateSteeringRecorder (60*100);
			CreateFxRecorder ();
			CreatePickupRecorder ();

		} else {
			// Big-head mode is applied when the replay was recorded with it.
			if (bBigHead) {
				playerVehicle.myDriver.BigHeadMode (false);
			}
			state = BaseReplay.State.PLAYBACK;
		}

		// The player vehicle and driver are flagged as ghost only during playback.
		playerVehicle.bGhost = !isRecording;
		playerVehicle.myDriver.bGhost = !isRecording;

		// Set source of data for sreams
		SetRecorderTargets(playerVehicle);
	}
	/// <summary>
	/// Spawns a ghost from vehicleID's ghost prefab at the start position, sets it up as driverID's
	/// vehicle and points the streams at it. Its body mesh collision stays off until the vehicle
	/// stream finishes playback.
	/// </summary>
	public void SetupGhostVehicle() 
	{
		// Create vehicle prefab
		var prefab = Resources.Load<GameObject>(VehicleInfoSet.instance.data [vehicleID].GetPrefabGhostPath ());
		var ghost = GameManager.instance.CreateGhost(prefab);

		// Setup vehicle
		ghostVehicle = ghost.GetComponent<Vehicle> ();
		ghostVehicle.SetDriverIndex (driverID);
		// Bikes also get vehicleInfo from the table for this vehicleID.
		if (ghostVehicle.isBike) {
			ghostVehicle.vehicleInfo = VehicleInfoSet.instance.data [vehicleID];
		}

		ghostVehicle.transform.position = GameManager.instance.startPos;
		ghostVehicle.MoveVehicle (GameManager.instance.startPos, Quaternion.identity);
		// Kinematic so the recorded stream, not physics, moves the ghost.
		ghostVehicle.rBody.isKinematic = true;

		// Don't collide for now, since physics will be stopped.
		var collisionMesh = ghostVehicle.transform.Find ("Body/Collision").gameObject;
		collisionMesh.SetActive (false);
		var wheelCols = ghostVehicle.GetComponentsInChildren<WheelCollider>();
		var playerColliders = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
		// Wheel colliders stay enabled but ignore each pair with every player collider, so the
		// ghost cannot touch the player.
		for (int i = 0; i < wheelCols.Length; ++i) {
			wheelCols [i].enabled = true;
			for (int j = 0; j < playerColliders.Length; ++j) {
				Physics.IgnoreCollision (wheelCols [i], playerColliders [j]);
			}
		}

		var shield = ghostVehicle.transform.Find ("Body/FX/ShieldFX").gameObject;
		shield.SetActive (false);

		ghostVehicle.bGhost = true;
		ghostVehicle.myDriver.bGhost = true;

		ghostVehicle.myDriver.ApplyCostume ();
		// Big-head mode is applied to the ghost driver when the replay was recorded with it.
		if (bBigHead) {
			ghostVehicle.myDriver.BigHeadMode (false);
		}

		// Disable pelvis collider
		var colliders = ghostVehicle.myDriver.pelvis.GetComponentsInChildren<Collider> ();
		// Every collider under the ghost driver's pelvis is switched off.
		foreach(var collider in colliders) {
			collider.enabled = false;
		}

		state = BaseReplay.State.PLAYBACK;

		// Targets are set after state so playback drives the ghost, not the player vehicle.
		SetRecorderTargets (ghostVehicle);
	}

	public string GetVehicleName() {
		return VehicleInfoSet.instance.data [vehicleID].getVehicleName ();
	}

	public string GetThemeName() {
		// -1 gives "Random"; any other value indexes the theme table and is passed through
		// Translation.
		if (themeID != -1) {
			return Translation.Get (ThemeInfoSet.instance.data [themeID].themeUIname);
		} else {
			return "Random";
		}
	}

	public string GetCostumeName() {
		return CostumeInfoSet.instance.data [costumeID].label;
	}

	public bool UsingDefaultName() {
		// True when the name still equals DefaultGhostName; the manager uses this to choose
		// generic or name-formatted feedback text.
		return name.CompareTo (DefaultGhostName) == 0;
	}

	//
	// UI
	//

	public void ChallengeNext() {
		// Queues this replay as the ghost for the next run.
		BrakesReplayManager.ChallengeThisReplayNext (this);
	}

	public void ViewNext() {
		// Queues this replay to be viewed on the next run.
		BrakesReplayManager.ViewThisReplayNext (this);
	}

	//
	// OVERRIDES
	//

	public void ActivateRagdollRecorder() {
		// Called by the manager when the player crashes during recording.
		ragdollRecorder.StartRecording ();
	}
	public void DeactivateRagdollRecorder() {
		ragdollRecorder.EndRecording ();
	}

	public void ActivateVehicleRecorder() {
		// Vehicle and steering streams always start and stop together.
		vehicleRecorder.StartRecording ();
		steeringRecorder.StartRecording ();
	}
	public void DeactivateVehicleRecorder() {
		vehicleRecorder.EndRecording ();
		steeringRecorder.EndRecording ();
	}

	//
	// OTHER
	//
	private void CreateSteeringRecorder(int numFrames=0) {
		// In playback, steering is lerped between two recorded frames; in recording, it is sampled
		// from target.inputvalue. It is stored in fixed point. The reader adds exactly frameCount
		// frames, and the writer writes every frame held.
		steeringRecorder = new GenericRecordingStream<float, Vehicle> (numFrames, 
			(ddata1, ddata2, interpolation, dummy) => {steeringRecorder.target.inputvalue = Mathf.Lerp(ddata1, ddata2, interpolation);},
			() => {return steeringRecorder.target.inputvalue;},
			(BinaryReader bin) => {
				for (int i = 0; i < frameCount; ++i) {
					var frame = new GenericRecordingStream<float, Vehicle>.GenericRecordingFrame ();
					frame.data = ReplayFunctions.ReadFixedPoint (bin);
					steeringRecorder.frames.Add (frame);
				}
			}, 
			(BinaryWriter bin) => {
				for (int i = 0; i < steeringRecorder.frames.Count; ++i) {
					ReplayFunctions.WriteFixedPoint ((steeringRecorder.frames [i] as GenericRecordingStream<float, Vehicle>.GenericRecordingFrame).data, bin);
				}
			});
		this.AddRecorder (steeringRecorder);
	}
	private void CreateRagdollRecorder(int numFrames=0) {
		// A frame count of 0 selects the default constructor, which the load path uses. When this
		// stream's playback starts, the target vehicle is crashed so its driver goes ragdoll.
		if (numFrames == 0) {
			ragdollRecorder = new RagdollRecordingStream ();
		} else {
			ragdollRecorder = new RagdollRecordingStream (numFrames);
		}
		ragdollRecorder.OnStartedPlayback = (Action)(() => {
			target.Crash(Vector3.zero, Quaternion.identity, true, false);
		});
		this.AddRecorder (ragdollRecorder);
	}
	private void CreateVehicleRecorder(int numFrames=0) {
		// When body playback ends, a ghost gets its collision mesh back while still ignoring every
		// player collider; a non-ghost replay shows dizzy stars on its driver instead.
		if (numFrames == 0) {
			vehicleRecorder = new RigidBodyRecordingStream ();
		} else {
			vehicleRecorder = new RigidBodyRecordingStream (numFrames);
		}
		vehicleRecorder.OnFinishedPlayback = (Action)(() => {
			if (this.bGhost) {
				var collisionMesh = ghostVehicle.transform.Find ("Body/Collision").gameObject;
				collisionMesh.SetActive (true);
				var colliders = collisionMesh.GetComponentsInChildren<Collider> ();
				var playerColliders = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
				for (int i = 0; i < colliders.Length; ++i) {
					colliders [i].enabled = true;
					for (int j = 0; j < playerColliders.Length; ++j) {
						Physics.IgnoreCollision (colliders [i], playerColliders [j]);
					}
				}
			} else {
				target.myDriver.CreateDizzyStars ();
			}
		});
		this.AddRecorder (vehicleRecorder);
	}
	private void SetRecorderTargets(Vehicle target) {
		// Must run after all three Create calls, since it uses each stream.
		this.target = target;
		vehicleRecorder.SetTargets (target.rBody);
		ragdollRecorder.SetTargets (target.myDriver.pelvis, target.myDriver.limbs);
		steeringRecorder.SetTargets (target);
	}
	private void CreateFxRecorder() {
		AddFxRecordingSystem (
			(int type, Vector3 position, Quaternion rotation) => {
				// The stored int is cast back to an FXType and the effect is spawned.
				FXManager.instance.CreateFX ((FXManager.FXType)type, position, rotation);
			}
		);
	}
	private void CreatePickupRecorder() {
		AddPickupRecordingSystem (
			(int pickupIndex, float duration) => {
				// A recorded pickup is reapplied with its duration through PickupManager.
				PickupManager.ApplyPickup (pickupIndex, duration);
			}
		);
	}
}
