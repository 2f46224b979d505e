// Stand-in for the Unity engine: UnityEngine.Video (VideoPlayer playing state and frame kept; no video is decoded) and VideoClip.
using System;

namespace UnityEngine.Video
{
	public sealed class VideoClip : UnityEngine.Object
	{
		/// <summary>Length in seconds; a placeholder for a clip not shipped has no known length (0).</summary>
		public double length { get; private set; }

		// For placeholders made by reflection (a missing clip asset).
		VideoClip()
		{
		}
	}

	public sealed class VideoPlayer : UnityEngine.Behaviour
	{
		public VideoClip clip;
		public long frame = -1;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}
	}
}
