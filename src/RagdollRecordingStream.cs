/*
 * Stores a ragdoll's pose once per recorded frame and puts it back during playback by blending two
 * stored frames. RecordFrame turns each limb into the pelvis's own space through the inverse
 * pelvis rotation, and Interpolate rebuilds the limbs from the blended pelvis pose. SetTargets
 * must come before recording or playback, since both use the pelvis and limbs. Write and Read
 * share one layout: a version, the base class's frame times, the limb count, a packed flag, the
 * pelvis track, then one track per limb.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Recording stream of a ragdoll: the pelvis pose in the world and each limb's pose relative to the
/// pelvis.
/// </summary>
public class RagdollRecordingStream : BaseRecordingStream
{
	public class RagdollFrame : Frame
	{
		public Vector3 pelvisPosition;
		public Quaternion pelvisRotation;
		public Vector3[] limbPositions;
		public Quaternion[] limbRotations;
	}

	private Rigidbody pelvis;
	/// <summary>
	/// Frames store limbs by index, so playback needs this array in the order it had while
	/// recording.
	/// </summary>
	private Rigidbody[] limbs;

	public RagdollRecordingStream()
	{
		frames = new List<Frame>();
	}

	public RagdollRecordingStream(int framesToAllocate)
	{
		frames = new List<Frame>(framesToAllocate);
	}

	public void SetTargets(Rigidbody pelvis, Rigidbody[] limbs)
	{
		this.pelvis = pelvis;
		this.limbs = limbs;
	}

	public override void RecordFrame()
	{
		base.RecordFrame();

		RagdollFrame frame = new RagdollFrame();
		frame.pelvisPosition = pelvis.transform.position;
		frame.pelvisRotation = pelvis.transform.rotation;
		// Example: a pelvis at the origin turned 90° about Y, with a limb at world (1,0,0), stores
		// the limb as (0,0,1); the same pelvis pose at playback gives back (1,0,0).
		Quaternion toPelvis = Quaternion.Inverse(frame.pelvisRotation);
		frame.limbPositions = new Vector3[limbs.Length];
		frame.limbRotations = new Quaternion[limbs.Length];
		for (int i = 0; i < limbs.Length; i++)
		{
			frame.limbPositions[i] = toPelvis * (limbs[i].transform.position - frame.pelvisPosition);
			frame.limbRotations[i] = toPelvis * limbs[i].transform.rotation;
		}
		frames.Add(frame);
	}

	/// <summary>
	/// Sets the pelvis first, then the limbs in order, so a limb set after its parent keeps its pose.
	/// </summary>
	public override void Interpolate(Frame fr1_, Frame fr2_, float interpolation, float frametime)
	{
		RagdollFrame rf1 = fr1_ as RagdollFrame;
		RagdollFrame rf2 = fr2_ as RagdollFrame;

		Vector3 pelvisPosition = Vector3.Lerp(rf1.pelvisPosition, rf2.pelvisPosition, interpolation);
		Quaternion pelvisRotation = Quaternion.Lerp(rf1.pelvisRotation, rf2.pelvisRotation, interpolation);
		pelvis.transform.position = pelvisPosition;
		pelvis.transform.rotation = pelvisRotation;
		// When the target has a different limb count than the recording, only the limbs both share
		// are posed; rf2 is read with rf1's count.
		int count = Mathf.Min(limbs.Length, rf1.limbPositions.Length);
		for (int i = 0; i < count; i++)
		{
			limbs[i].transform.position = pelvisPosition + pelvisRotation * Vector3.Lerp(rf1.limbPositions[i], rf2.limbPositions[i], interpolation);
			limbs[i].transform.rotation = pelvisRotation * Quaternion.Lerp(rf1.limbRotations[i], rf2.limbRotations[i], interpolation);
		}
	}

	public override void Read(BinaryReader bin)
	{
		var version = bin.ReadUInt16();
		// Any other version reads nothing more, and frames keep what they held before.
		if (version == 1) {
			ReadV1(bin);
		}
	}

	/// <summary>
	/// Reads what Write stored: the frame ranges, the limb count, whether the poses are packed, then
	/// the pelvis track and each limb's track.
	/// </summary>
	void ReadV1(BinaryReader bin)
	{
		int count;
		float[] ts;
		ReadTimeStamps(bin, out count, out ts);
		frames = new List<Frame>(count);
		// A recording of no frames ends after its times, as Write stops there too.
		if (count == 0) {
			return;
		}

		int limbCount = bin.ReadUInt16();
		bool bPacked = bin.ReadBoolean();
		// Every frame is made first because the data comes one bone at a time across all frames,
		// not one frame at a time.
		for (int i = 0; i < count; i++)
		{
			RagdollFrame frame = new RagdollFrame();
			frame.limbPositions = new Vector3[limbCount];
			frame.limbRotations = new Quaternion[limbCount];
			frames.Add(frame);
		}

		Vector3[] positions;
		Quaternion[] rotations;
		ReadTrack(bin, ts, bPacked, out positions, out rotations);
		for (int i = 0; i < count; i++)
		{
			RagdollFrame frame = frames[i] as RagdollFrame;
			frame.pelvisPosition = positions[i];
			frame.pelvisRotation = rotations[i];
		}
		for (int limb = 0; limb < limbCount; limb++)
		{
			ReadTrack(bin, ts, bPacked, out positions, out rotations);
			for (int i = 0; i < count; i++)
			{
				RagdollFrame frame = frames[i] as RagdollFrame;
				frame.limbPositions[limb] = positions[i];
				frame.limbRotations[limb] = rotations[i];
			}
		}
	}

	public override void Write(BinaryWriter bin)
	{
		bin.Write((ushort)1);

		int count;
		float[] ts;
		WriteTimeStamps(bin, out count, out ts);
		if (count == 0) {
			return;
		}

		// Every frame is written with the first frame's limb count.
		int limbCount = (frames[0] as RagdollFrame).limbPositions.Length;
		// Packing spreads each track along its time span, so a span of no time is stored unpacked.
		bool bPacked = ts[count - 1] > ts[0];
		bin.Write((ushort)limbCount);
		bin.Write(bPacked);

		WriteTrack(bin, ts, bPacked,
			frames.ConvertAll(fr => (fr as RagdollFrame).pelvisPosition).ToArray(),
			frames.ConvertAll(fr => (fr as RagdollFrame).pelvisRotation).ToArray());
		for (int limb = 0; limb < limbCount; limb++)
		{
			WriteTrack(bin, ts, bPacked,
				frames.ConvertAll(fr => (fr as RagdollFrame).limbPositions[limb]).ToArray(),
				frames.ConvertAll(fr => (fr as RagdollFrame).limbRotations[limb]).ToArray());
		}
	}

	static void WriteTrack(BinaryWriter bin, float[] ts, bool bPacked, Vector3[] positions, Quaternion[] rotations)
	{
		// The packed encoders take the frame times along with the values.
		if (bPacked) {
			ReplayFunctions.EncodePositions(bin, ts, positions);
			ReplayFunctions.EncodeRotations(bin, ts, rotations);
			return;
		}
		// Unpacked, each frame's position and rotation are written whole, one after the other.
		for (int i = 0; i < positions.Length; i++)
		{
			ReplayFunctions.WriteVector3(positions[i], bin, false);
			ReplayFunctions.WriteQuaternion(rotations[i], bin, false, false);
		}
	}

	static void ReadTrack(BinaryReader bin, float[] ts, bool bPacked, out Vector3[] positions, out Quaternion[] rotations)
	{
		if (bPacked) {
			positions = ReplayFunctions.DecodePositions(bin, ts);
			rotations = ReplayFunctions.DecodeRotations(bin, ts);
			return;
		}
		// Unpacked tracks hold exactly one position and rotation per frame time.
		positions = new Vector3[ts.Length];
		rotations = new Quaternion[ts.Length];
		for (int i = 0; i < ts.Length; i++)
		{
			positions[i] = ReplayFunctions.ReadVector3(bin, false);
			rotations[i] = ReplayFunctions.ReadQuaternion(bin, false, false);
		}
	}
}
