using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class BaseRecordingStream
{
    public enum FrameInterpolationState
    {
        BEFORE_PLAYBACK = 0,
        DURING_PLAYBACK = 1,
        AFTER_PLAYBACK = 2,
    }

    private FrameInterpolationState lastFrameInterpolationState;

    // Because replay streams are effectively stateless, there's no reason for them to be created and destroyed on the fly.
    // As such, the full frame list is kept around ahead of time. In the case of a single player run, this would be around
    // its entirety of the duration (not counting leaderboard runs)!
    // I don't know if this will be a problem yet for replays with lots of fruit or bonus buckets, etc. In that case, we'd
    // probably need to implement our own streams that understand when the frame can fit into existing allocations.
    public List<Frame> frames;
    protected BaseReplay controller;

    private int firstTimeStampIdx = -1;
    private int lastTimeStampIdx = -1;
    protected List<int> startStopFrames = new List<int>();

    public bool bIgnoreResults;
    public bool bFirstFrameSet;
    public bool bLastFrameSet;

    public Action OnStartedPlayback;
    public Action OnFinishedPlayback;

    public Action OnStarted;
    public Action OnFinished;

    public class Frame
    {
    }

    // Moved to here from base replay. This way, whether a frame is recorded or not isn't tied to the construction of the
    // object.
    private bool _bRecordingActive;
    public bool bRecordingActive
    {
        get { return _bRecordingActive; }
        private set { _bRecordingActive = value; }
    }

    //Enables to turn on/off of playback interpolation within individual physics update streams, for instance the Level player full physics streams, which automatically update the current replay fruit state - so do physics must not be returned as they effect the live simulation.
    public bool bReturnPhysics = true;

    public void SetRecordingController(BaseReplay controller)
    {
        this.controller = controller;
    }

    public virtual void RecordFrame()
    {
        if (firstTimeStampIdx == -1)
        {
            // The start is one before the controller's count, which includes the frame being
            // recorded now.
            firstTimeStampIdx = controller.frameCount - 1;
        }
        lastTimeStampIdx = controller.frameCount;
    }

    // Whever we hit a frame without the stream recording, we need to push the indexes.
    //
    // Note that this could cause some inconsistency if frames within a stream are affected by the number of
    // frames they're recorded for. For physics streams, such as what we have in level and BFS replays, the
    // frame rate doesn't affect the recording in any way.
    private void PushAnyPendingFrameIndexes()
    {
        // Only a range with both ends set is pushed, so ending without recording anything adds no
        // pair.
        if (firstTimeStampIdx == -1 || lastTimeStampIdx == -1) return;

        startStopFrames.Add(firstTimeStampIdx);
        startStopFrames.Add(lastTimeStampIdx);
        firstTimeStampIdx = -1;
        lastTimeStampIdx = -1;
    }

    public void StartRecording()
    {
        bRecordingActive = true;
    }

    public void EndRecording()
    {
        PushAnyPendingFrameIndexes();
        bRecordingActive = false;
    }

    // Because we have variable framerate, we actually need to store the first and last frame each interpolation stream is used in.
    public void PlayFrame()
    {
        int idx = controller.GetCurrentFrameIter();
        int lowIdx = 0;

        // startStopFrames holds start, stop pairs, so an even i is a recorded range and an odd i
        // the gap after it.
        for (int i = 0; i < startStopFrames.Count - 1; i++)
        {
            if (idx >= startStopFrames[i] && idx < startStopFrames[i + 1])
            {
                if (i % 2 == 0)
                {
                    firstTimeStampIdx = startStopFrames[i];
                    lastTimeStampIdx = startStopFrames[i + 1];
                    break;
                }
                else
                {
                    firstTimeStampIdx = -1;
                    lastTimeStampIdx = -1;
                    break;
                }
            }

            if (i % 2 == 0)
            {
                // lowIdx sums the lengths of earlier recorded ranges, giving the offset into
                // frames where the current range starts. With pairs 10,20 and 30,40 at idx 35,
                // lowIdx is 10 and the frame read is 35 - 30 + 10 = 15.
                lowIdx += (startStopFrames[i + 1] - startStopFrames[i]);
            }

        }

        if (startStopFrames.Count > 0)
        {
            bFirstFrameSet = (idx >= startStopFrames[0]);
            bLastFrameSet = (idx >= startStopFrames[startStopFrames.Count - 1] - 1); //-1 to ensure we run Finish one frame before, to re-run rendered frame after return from sim.
        }
        else
        {
            bFirstFrameSet = true;
            bLastFrameSet = true;
        }

        if (firstTimeStampIdx != -1 && lastTimeStampIdx != -1)
        {
            if (idx - firstTimeStampIdx < 0)
            {
                lastFrameInterpolationState = FrameInterpolationState.BEFORE_PLAYBACK;
                return;
            }
            else if (idx >= lastTimeStampIdx - 1)
            {
                // Fires finish handlers once on entering the end of the range, not every frame
                // after it.
                if (lastFrameInterpolationState != FrameInterpolationState.AFTER_PLAYBACK)
                {
					if (OnFinished != null)
					{
						OnFinished();
					}

					if (bLastFrameSet)
					{
						FinishedPlayback();
					}
                    lastFrameInterpolationState = FrameInterpolationState.AFTER_PLAYBACK;
                }
            }
            else
            {
                if (lastFrameInterpolationState != FrameInterpolationState.DURING_PLAYBACK)
                {
					if (OnStarted != null)
					{
						OnStarted();
					}

					if (bFirstFrameSet)
					{
						StartedPlayback();
					}
					lastFrameInterpolationState = FrameInterpolationState.DURING_PLAYBACK;
                }

                //Find simulation time scaled to current virtual time
                float totalTime = (Time.time - controller.timestampAtStart);
                float[] times = controller.frameTimestamps.ToArray();
                // Needs a timestamp at idx + 1; a zero length frame is skipped to avoid dividing
                // by zero.
                float frametime = times[idx + 1] - times[idx];
				if (frametime > float.Epsilon)
				{
					// Fraction of the way between this frame and the next, for example 0.5 when
					// halfway between timestamps.
					float fTime = (float)(totalTime - times[idx]) / frametime;
					
					Frame fr1, fr2;
					fr1 = frames[(idx - firstTimeStampIdx) + lowIdx];
					fr2 = frames[(idx - firstTimeStampIdx) + lowIdx + 1];

					if (!bIgnoreResults)
					{
						Interpolate(fr1, fr2, fTime, frametime);
					}
				}
            }
        }
    }

    public virtual void StartedPlayback()
    {
		if (OnStartedPlayback != null)
		{
			OnStartedPlayback();
		}
    }

    public virtual void Interpolate(Frame fr1_, Frame fr2_, float interpolation, float frametime)
    {

    }
    public virtual void FinishedPlayback()
    {
		if (OnFinishedPlayback != null)
		{
			OnFinishedPlayback();
		}
    }

    public virtual void ReturnPhysics()
    {

    }

    public virtual void Read(BinaryReader bin)
    {

    }

    public virtual void Write(BinaryWriter bin)
    {

    }

    float[] GetLocalTimestamps()
    {
        // Count the frames belonging to the local startStopFrames indexes
        int localFrameCount = 0;
        // Assumes startStopFrames has an even count, one stop for each start.
        for (int i = 0; i < startStopFrames.Count; i += 2)
        {
            localFrameCount += startStopFrames[i + 1] - startStopFrames[i];
        }
    
        // Create a new array to store those frames
        var localTimestamps = new List<float>(localFrameCount);
        for (int i = 0; i < startStopFrames.Count; i += 2)
        {
            localTimestamps.AddRange(controller.frameTimestamps.GetRange(startStopFrames[i], startStopFrames[i + 1] - startStopFrames[i]));
        }
    
        return localTimestamps.ToArray();
    }

    protected void ReadTimeStamps(BinaryReader bin, out int frameCount, out float[] timestamps)
    {
        // Frame indexes are stored as 16 bit values, so ranges beyond 65535 frames do not fit.
        ReplayFunctions.ReadUInt16List(startStopFrames, bin);
    
        timestamps = GetLocalTimestamps();
        frameCount = timestamps.Length;
    }

    protected void WriteTimeStamps(BinaryWriter bin, out int frameCount, out float[] timestamps)
    {
        ReplayFunctions.WriteUInt16List(startStopFrames, bin);
    
        timestamps = GetLocalTimestamps();
        frameCount = timestamps.Length;
    }
}
