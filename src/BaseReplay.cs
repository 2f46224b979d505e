using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

/// <summary>
/// Base of a replay: frame timing, recording streams, fx and pickup systems, saving and loading.
/// </summary>
public abstract class BaseReplay
{
	public enum State
	{
		IDLE,
		RECORDING,
		PLAYBACK,
	}

	public enum Error
	{
		None,
		Unknown,
		WrongVersion,
		NewerVersion,
		OlderVersion,
		RulesHashError,
	}

	private class FxItem
	{
		public int type;
		public float timestamp;
		public Vector3 position;
		public Quaternion rotation;
	}

	private class ClaimedPickup
	{
		public int pickupIndex;
		public float duration;
		public float timestamp;
	}

	protected State state = State.IDLE;
	protected Error lastError = Error.None;

	public int frameCount { get; protected set; }
	public float timestampAtStart { get; private set; }
	// Seconds since timestampAtStart of each recorded frame, one per frame counted in frameCount.
	public List<float> frameTimestamps = new List<float>();
	public bool WasDownloaded { get; set; }

	public event Action onAfterPlayFrame;
	public event Action onAfterRecordFrame;

	private bool bRunning = false;
	private int currentFrameIter = 0;
	private List<BaseRecordingStream> recorders = new List<BaseRecordingStream>();

	private Action<int, Vector3, Quaternion> fxCallback;
	private List<FxItem> fxItems = new List<FxItem>();
	private int fxItemsCurrent = 0;

	private Action<int, float> pickupCallback;
	private List<int> pickups = new List<int>();
	private int pickupsCurrent = 0;
	private List<ClaimedPickup> claimedPickups = new List<ClaimedPickup>();
	private int claimedPickupsCurrent = 0;

	/// <summary>
	/// Rewinds the read cursors for another playback; the recorded data is kept.
	/// </summary>
	public virtual void Reset()
	{
		bRunning = false;
		currentFrameIter = 0;
		fxItemsCurrent = 0;
		pickupsCurrent = 0;
		claimedPickupsCurrent = 0;
	}

	public Error GetError()
	{
		return lastError;
	}

	public int GetCurrentFrameIter()
	{
		return currentFrameIter;
	}

	/// <summary>
	/// Starts recording or playback offset seconds from now. A recording starts again from no
	/// frames; a playback rewinds to its first frame.
	/// </summary>
	public void Start(float offset)
	{
		timestampAtStart = Time.time + offset;
		currentFrameIter = 0;
		fxItemsCurrent = 0;
		claimedPickupsCurrent = 0;
		if (state == State.RECORDING)
		{
			frameCount = 0;
			frameTimestamps.Clear();
		}
		bRunning = true;
	}

	public void Stop()
	{
		bRunning = false;
	}

	public void Update()
	{
		if (!bRunning)
		{
			return;
		}
		if (state == State.RECORDING)
		{
			RecordFrame();
		}
		else if (state == State.PLAYBACK)
		{
			PlayFrame();
		}
	}

	public void RecordFrame()
	{
		frameCount++;
		frameTimestamps.Add(Time.time - timestampAtStart);
		for (int i = 0; i < recorders.Count; i++)
		{
			if (recorders[i].bRecordingActive)
			{
				recorders[i].RecordFrame();
			}
		}
		if (onAfterRecordFrame != null)
		{
			onAfterRecordFrame();
		}
	}

	private void PlayFrame()
	{
		float elapsed = Time.time - timestampAtStart;
		// Nothing plays before the start or without frames.
		if (elapsed < 0.0f || frameTimestamps.Count == 0)
		{
			return;
		}
		// The frame playing is the last one whose timestamp has been reached.
		while (currentFrameIter + 1 < frameTimestamps.Count && frameTimestamps[currentFrameIter + 1] <= elapsed)
		{
			currentFrameIter++;
		}
		for (int i = 0; i < recorders.Count; i++)
		{
			recorders[i].PlayFrame();
		}
		while (fxCallback != null && fxItemsCurrent < fxItems.Count && fxItems[fxItemsCurrent].timestamp <= elapsed)
		{
			FxItem fx = fxItems[fxItemsCurrent++];
			fxCallback(fx.type, fx.position, fx.rotation);
		}
		if (onAfterPlayFrame != null)
		{
			onAfterPlayFrame();
		}
	}

	public void AddRecorder(BaseRecordingStream recorder)
	{
		// A stream created again replaces the old one of its kind, so recorders do not pile up.
		recorders.RemoveAll(r => r.GetType() == recorder.GetType());
		recorder.SetRecordingController(this);
		recorders.Add(recorder);
	}

	//
	// FX
	//
	public void AddFxRecordingSystem(Action<int, Vector3, Quaternion> onPlayFx)
	{
		fxCallback = onPlayFx;
		fxItems = new List<FxItem>();
		fxItemsCurrent = 0;
	}

	public void AddFxItem(int type, Vector3 position, Quaternion rotation)
	{
		if (state != State.RECORDING || !bRunning)
		{
			return;
		}
		FxItem fx = new FxItem();
		fx.type = type;
		fx.timestamp = Time.time - timestampAtStart;
		fx.position = position;
		fx.rotation = rotation;
		fxItems.Add(fx);
	}

	// The playback callback takes no velocity, so the effect is recorded without it.
	public void AddFxItem(int type, Vector3 position, Quaternion rotation, Vector3 velocity)
	{
		AddFxItem(type, position, rotation);
	}

	protected void WriteFxSystem(BinaryWriter bin)
	{
		bin.Write((ushort)fxItems.Count);
		for (int i = 0; i < fxItems.Count; i++)
		{
			bin.Write((ushort)fxItems[i].type);
			bin.Write(fxItems[i].timestamp);
			ReplayFunctions.WriteVector3(fxItems[i].position, bin, false);
			ReplayFunctions.WriteQuaternion(fxItems[i].rotation, bin, false, false);
		}
	}

	protected void ReadFxSystem(BinaryReader bin)
	{
		int count = bin.ReadUInt16();
		fxItems = new List<FxItem>(count);
		for (int i = 0; i < count; i++)
		{
			FxItem fx = new FxItem();
			fx.type = bin.ReadUInt16();
			fx.timestamp = bin.ReadSingle();
			fx.position = ReplayFunctions.ReadVector3(bin, false);
			fx.rotation = ReplayFunctions.ReadQuaternion(bin, false, false);
			fxItems.Add(fx);
		}
		fxItemsCurrent = 0;
	}

	//
	// PICKUPS
	//
	public void AddPickupRecordingSystem(Action<int, float> onClaimPickup)
	{
		pickupCallback = onClaimPickup;
		pickups = new List<int>();
		pickupsCurrent = 0;
		claimedPickups = new List<ClaimedPickup>();
		claimedPickupsCurrent = 0;
	}

	/// <summary>
	/// Hands out the recorded pickup choices in order, then -1 once they run out.
	/// </summary>
	public int GetNextPickup()
	{
		if (pickups.Count > pickupsCurrent)
		{
			return pickups[pickupsCurrent++];
		}
		return -1;
	}

	// The cursor advances with each add, so a recording never hands its own choices back out.
	public void AddPickup(int pickupIndex)
	{
		pickups.Add(pickupIndex);
		++pickupsCurrent;
	}

	public void AddClaimedPickup(int pickupIndex, float duration)
	{
		ClaimedPickup claimed = new ClaimedPickup();
		claimed.pickupIndex = pickupIndex;
		claimed.duration = duration;
		claimed.timestamp = Time.time - timestampAtStart;
		claimedPickups.Add(claimed);
	}

	/// <summary>
	/// Applies, during playback, each claimed pickup whose time has come.
	/// </summary>
	public void UpdateClaimedPickups()
	{
		float elapsed = Time.time - timestampAtStart;
		while (pickupCallback != null && claimedPickupsCurrent < claimedPickups.Count && claimedPickups[claimedPickupsCurrent].timestamp <= elapsed)
		{
			ClaimedPickup claimed = claimedPickups[claimedPickupsCurrent++];
			pickupCallback(claimed.pickupIndex, claimed.duration);
		}
	}

	protected void WritePickupSystem(BinaryWriter bin)
	{
		ReplayFunctions.WriteInt16List(pickups, bin);
		bin.Write((ushort)claimedPickups.Count);
		for (int i = 0; i < claimedPickups.Count; i++)
		{
			bin.Write((short)claimedPickups[i].pickupIndex);
			bin.Write(claimedPickups[i].duration);
			bin.Write(claimedPickups[i].timestamp);
		}
	}

	protected void ReadPickupSystem(BinaryReader bin)
	{
		pickups = new List<int>();
		ReplayFunctions.ReadInt16List(pickups, bin);
		pickupsCurrent = 0;
		int count = bin.ReadUInt16();
		claimedPickups = new List<ClaimedPickup>(count);
		for (int i = 0; i < count; i++)
		{
			ClaimedPickup claimed = new ClaimedPickup();
			claimed.pickupIndex = bin.ReadInt16();
			claimed.duration = bin.ReadSingle();
			claimed.timestamp = bin.ReadSingle();
			claimedPickups.Add(claimed);
		}
		claimedPickupsCurrent = 0;
	}

	//
	// TIMESTAMPS
	//
	protected void WriteTimeStamps(BinaryWriter bin)
	{
		bin.Write((ushort)frameTimestamps.Count);
		if (frameTimestamps.Count > 0)
		{
			ReplayFunctions.EncodeTimestamps(bin, frameTimestamps.ToArray());
		}
	}

	protected void ReadTimeStamps(BinaryReader bin)
	{
		int count = bin.ReadUInt16();
		frameTimestamps = new List<float>(count);
		if (count > 0)
		{
			frameTimestamps.AddRange(ReplayFunctions.DecodeTimestamps(bin, count));
		}
	}

	//
	// SAVE AND LOAD
	//
	protected virtual void SaveHeader(Stream output)
	{
	}

	protected virtual void SaveData(Stream output)
	{
	}

	protected virtual void SaveFooter(Stream output)
	{
	}

	protected virtual bool LoadHeader(BinaryReader bin, out ushort versionMajor, out ushort versionMinor)
	{
		versionMajor = 0;
		versionMinor = 0;
		return true;
	}

	protected virtual bool LoadData(BinaryReader bin, ushort versionMajor, ushort versionMinor)
	{
		return true;
	}

	protected virtual bool LoadFooter(BinaryReader bin, ushort versionMajor, ushort versionMinor)
	{
		return true;
	}

	public byte[] SaveDataToMemory()
	{
		using (MemoryStream output = new MemoryStream())
		{
			SaveHeader(output);
			SaveData(output);
			SaveFooter(output);
			return output.ToArray();
		}
	}

	/// <summary>
	/// Reads a saved replay, or only its header. On failure GetError tells why: the version or rules
	/// hash the header rejected, or Unknown for anything else (bad nonce, cut short, bad footer).
	/// </summary>
	public bool LoadDataFromMemory(byte[] data, bool bHeaderOnly)
	{
		lastError = Error.None;
		bool bLoaded = false;
		try
		{
			using (BinaryReader bin = new BinaryReader(new MemoryStream(data)))
			{
				ushort versionMajor, versionMinor;
				bLoaded = LoadHeader(bin, out versionMajor, out versionMinor);
				if (bLoaded && !bHeaderOnly)
				{
					bLoaded = LoadData(bin, versionMajor, versionMinor) && LoadFooter(bin, versionMajor, versionMinor);
				}
			}
		}
		catch (Exception)
		{
			bLoaded = false;
		}
		if (!bLoaded && lastError == Error.None)
		{
			lastError = Error.Unknown;
		}
		return bLoaded;
	}
}
