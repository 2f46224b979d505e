/*
 * Records a Rigidbody each frame as its center-of-mass position, its rotation and, unless
 * disabled, its linear and angular velocity. Playback blends two frames into the body's transform
 * and velocities. Write stores a version number and then the timestamp and position tracks,
 * followed by either velocities with packed rotation blocks or a rotation track, all through
 * ReplayFunctions, and Read consumes them in the same order. SetTargets must come before recording
 * or playback. The velocity setting must match between writing and reading, since it decides the
 * layout but is not stored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class RigidBodyRecordingStream : BaseRecordingStream
{
	public class RigidBodyFrame : Frame
	{
		public Vector3 position;
		public Vector3 velocity;
		public Quaternion rotation;
		public Vector3 angularVelocity;
	}

	private Rigidbody target;

	private const int SAVE_FILE_VERSION = 1;
	
	/// <summary>
	/// Controls both what RecordFrame captures and which binary layout Read and Write use.
	/// </summary>
	private bool bUsingVelocity = true;
	public ReplayFunctions.InterpolateMode interpolateMode = ReplayFunctions.InterpolateMode.Parabolic;

	public RigidBodyRecordingStream()
	{
	}

	public RigidBodyRecordingStream( int framesToAllocate )
	{
		frames = new List<Frame>( framesToAllocate );
	}

	public void SetTargets( Rigidbody target )
	{
		this.target = target;
	}

	public void DisableVelocityRecording() 
	{
		bUsingVelocity = false;
	}

	public override void RecordFrame()
	{
		base.RecordFrame();
		
		RigidBodyFrame frame = new RigidBodyFrame();
		
		// The world center of mass is stored, so playback subtracts the rotated local center of
		// mass to get back the transform position.
		frame.position = target.worldCenterOfMass;
		if( bUsingVelocity )
			frame.velocity = target.velocity;
		
		frame.rotation = target.rotation;
		if( bUsingVelocity )
			frame.angularVelocity = target.angularVelocity;
		
		frames.Add( frame );
	}
	
	public override void Interpolate( Frame fr1_, Frame fr2_, float interpolation, float frametime )
	{
		RigidBodyFrame rf1 = fr1_ as RigidBodyFrame;
		RigidBodyFrame rf2 = fr2_ as RigidBodyFrame;

		// All three modes yield a linear blend of the two positions.
		if ( bUsingVelocity )
		{
			Vector3 lerpPosition = Vector3.zero;
			if ( interpolateMode == ReplayFunctions.InterpolateMode.Parabolic ) {
				lerpPosition = ReplayFunctions.ParabolicInterpolate( rf1.position, rf1.velocity, rf2.position, rf2.velocity, interpolation, frametime );
			}
			else if ( interpolateMode == ReplayFunctions.InterpolateMode.Spline ) {
				lerpPosition = ReplayFunctions.Interpolate( rf1.position, rf1.velocity, rf2.position, rf2.velocity, interpolation, frametime );
			}
			else if ( interpolateMode == ReplayFunctions.InterpolateMode.Lerp ) {
				lerpPosition = Vector3.Lerp( rf1.position, rf2.position, interpolation );
			}
			Quaternion lerpRotation = ReplayFunctions.Interpolate( rf1.rotation, rf1.angularVelocity, rf2.rotation, rf2.angularVelocity, interpolation, frametime );
			// With local centerOfMass (0, 1, 0), identity rotation and a blended center of (5, 1,
			// 0), the transform lands at (5, 0, 0).
			target.transform.position = lerpPosition - lerpRotation * target.centerOfMass;
			target.transform.rotation = lerpRotation;
			target.velocity = Vector3.Lerp( rf1.velocity, rf2.velocity, interpolation );
			target.angularVelocity = Vector3.Lerp( rf1.angularVelocity, rf2.angularVelocity, interpolation );
		}
		else
		{
			Quaternion lerpRotation = Quaternion.Lerp( rf1.rotation, rf2.rotation, interpolation );
			target.transform.position = Vector3.Lerp( rf1.position, rf2.position, interpolation ) - lerpRotation * target.centerOfMass;
			target.transform.rotation = lerpRotation;
		}
	}
		
	public override void FinishedPlayback()
	{
		base.FinishedPlayback();
		
		if( bReturnPhysics )
		{
			ReturnPhysics();
		}
	}
	
	/// <summary>
	/// Takes the last recorded frame, so at least one frame must exist; velocities are only
	/// restored when they were recorded.
	/// </summary>
	public override void ReturnPhysics()
	{
		RigidBodyFrame rbf = frames[frames.Count-1] as RigidBodyFrame; 
		target.isKinematic = false;
		if( bUsingVelocity ) 
		{
			target.velocity = rbf.velocity;
			target.angularVelocity = rbf.angularVelocity;
		} 
	}

    public override void Read(BinaryReader bin)
    {
        var version = bin.ReadUInt16();
        // Any other version leaves frames as they were.
        if (version == 1) {
            ReadV1(bin);
        }
    }

    void ReadV1(BinaryReader bin)
    {
        ReadTimeStamps(bin, out int count, out float[] ts);
        if (count == 0) {
            frames = new List<Frame>();
            return;
        }

        // Follows the write order exactly: timestamps, positions, and then either velocities, the
        // angular-velocity box and one 9-byte block per frame, or the rotation track.
        var positions = ReplayFunctions.DecodePositions(bin, ts);
        Vector3[] velocities = null;
        Quaternion[] rotations = null;
        Vector3 lowerBound = Vector3.zero;
        Vector3 upperBound = Vector3.zero;
        if (bUsingVelocity) {
            velocities = ReplayFunctions.DecodeVelocities(bin, count);
            lowerBound = ReplayFunctions.ReadVector3(bin, false);
            upperBound = ReplayFunctions.ReadVector3(bin, false);
        }
        else {
            rotations = ReplayFunctions.DecodeRotations(bin, ts);
        }

        frames = new List<Frame>(count);
        for (int i = 0; i < count; i++)
        {
            RigidBodyFrame frame = new RigidBodyFrame();
            frame.position = positions[i];
            if (bUsingVelocity) {
                frame.velocity = velocities[i];
                // The 9-byte rotation blocks follow the whole velocity track, so they are read
                // inside the frame loop in frame order.
                ReplayFunctions.DecodeRotAndAngVel(bin, out frame.rotation, out frame.angularVelocity, lowerBound, upperBound);
            }
            else
                frame.rotation = rotations[i];
            
            frames.Add(frame);
        }
    }

    public override void Write(BinaryWriter bin)
    {
        // Version number checked by Read, which only understands 1.
        bin.Write((ushort)1);

        WriteTimeStamps(bin, out int count, out float[] ts);
        if (count == 0)
            return;
        
        Vector3 lowerBound = Vector3.zero;
        Vector3 upperBound = Vector3.zero;
        if (bUsingVelocity) {
            // The angular-velocity box is gathered before the positions are written but is stored
            // after the velocity track, where ReadV1 expects it.
            lowerBound = Vector3.one * float.MaxValue;
            upperBound = Vector3.one * float.MinValue;
            for (int i = 0; i < frames.Count; i++) {
                var frame = frames[i] as RigidBodyFrame;
                upperBound = Vector3.Max(upperBound, frame.angularVelocity);
                lowerBound = Vector3.Min(lowerBound, frame.angularVelocity);
            }
        }

        var positions = frames.ConvertAll( fr => (fr as RigidBodyFrame).position ).ToArray();
        ReplayFunctions.EncodePositions(bin, ts, positions);

        if (bUsingVelocity) {
            var velocities = frames.ConvertAll(fr => (fr as RigidBodyFrame).velocity).ToArray();
            ReplayFunctions.EncodeVelocities(bin, velocities);
            ReplayFunctions.WriteVector3( lowerBound, bin, false );
            ReplayFunctions.WriteVector3( upperBound, bin, false );
            for (int i = 0; i < frames.Count; i++) {
                var frame = frames[i] as RigidBodyFrame;
                ReplayFunctions.EncodeRotAndAngVel(bin, frame.rotation, frame.angularVelocity, lowerBound, upperBound);
            }
        }
        else {
            var rotations = frames.ConvertAll(fr => (fr as RigidBodyFrame).rotation).ToArray();
            ReplayFunctions.EncodeRotations(bin, ts, rotations);
        }
    }
}
