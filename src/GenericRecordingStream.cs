using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// Recording stream of one value of type T per frame, taken from and played back onto a target of
/// type U.
/// </summary>
public class GenericRecordingStream<T, U> : BaseRecordingStream
{
	public class GenericRecordingFrame : Frame
	{
		public T data;
	}

	public U target;

	private Action<T, T, float, float> interpolate;
	private Func<T> record;
	private Action<BinaryReader> read;
	private Action<BinaryWriter> write;

	/// <summary>
	/// record takes the value of each frame, interpolate plays back between two values, and read and
	/// write store the frames after the stream's own frame ranges.
	/// </summary>
	public GenericRecordingStream(int numFrames, Action<T, T, float, float> interpolate, Func<T> record, Action<BinaryReader> read, Action<BinaryWriter> write)
	{
		frames = new List<Frame>(numFrames);
		this.interpolate = interpolate;
		this.record = record;
		this.read = read;
		this.write = write;
	}

	public void SetTargets(U target)
	{
		this.target = target;
	}

	public override void RecordFrame()
	{
		base.RecordFrame();

		GenericRecordingFrame frame = new GenericRecordingFrame();
		frame.data = record();
		frames.Add(frame);
	}

	public override void Interpolate(Frame fr1_, Frame fr2_, float interpolation, float frametime)
	{
		interpolate((fr1_ as GenericRecordingFrame).data, (fr2_ as GenericRecordingFrame).data, interpolation, frametime);
	}

	public override void Read(BinaryReader bin)
	{
		int count;
		float[] ts;
		ReadTimeStamps(bin, out count, out ts);
		frames = new List<Frame>(count);
		read(bin);
	}

	public override void Write(BinaryWriter bin)
	{
		int count;
		float[] ts;
		WriteTimeStamps(bin, out count, out ts);
		write(bin);
	}
}
