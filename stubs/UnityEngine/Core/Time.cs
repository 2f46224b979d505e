// Stand-in for the Unity engine: Time, advanced by EngineLoop.Step by a fixed 1/60 s of unscaled time per frame.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameLength = 1f / 60f;

		static float s_Time;
		static float s_DeltaTime;
		static float s_UnscaledTime;
		static float s_UnscaledDeltaTime;
		static float s_FixedTime;
		static float s_FixedUnscaledTime;
		static float s_FixedDeltaTime = 0.02f;
		static float s_TimeScale = 1f;
		static int s_FrameCount;
		static double s_Realtime;
		internal static bool s_InFixed;

		public static float time
		{
			get { return s_InFixed ? s_FixedTime : s_Time; }
		}

		public static float deltaTime
		{
			get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; }
		}

		public static float smoothDeltaTime
		{
			// The raw frame delta is returned, unlike Unity, which smooths deltaTime over recent
			// frames.
			get { return s_DeltaTime; }
		}

		public static float unscaledTime
		{
			get { return s_InFixed ? s_FixedUnscaledTime : s_UnscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDeltaTime; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = Math.Max(value, 0.0001f); }
		}

		public static float fixedUnscaledDeltaTime
		{
			get { return s_TimeScale > 0f ? s_FixedDeltaTime / s_TimeScale : s_FixedDeltaTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set
			{
				if (value < 0f || float.IsNaN(value))
				{
					Debug.LogError("Time.timeScale takes no negative value.");
					return;
				}
				s_TimeScale = value;
			}
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_Realtime; }
		}

		internal static void BeginFrame()
		{
			s_FrameCount++;
			// Every frame lasts 1/60 s, and realtimeSinceStartup moves with it, unlike Unity,
			// which measures the real time that passed.
			s_UnscaledDeltaTime = FrameLength;
			s_UnscaledTime += FrameLength;
			s_Realtime += FrameLength;
			s_DeltaTime = FrameLength * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		// True while a fixed step is due; moves the fixed clock one step on.
		internal static bool NextFixedStep()
		{
			if (s_FixedTime + s_FixedDeltaTime > s_Time + 0.00001f)
				return false;
			s_FixedTime += s_FixedDeltaTime;
			s_FixedUnscaledTime += fixedUnscaledDeltaTime;
			return true;
		}

		internal static void Reset()
		{
			s_Time = 0f;
			s_DeltaTime = 0f;
			s_UnscaledTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_FixedTime = 0f;
			s_FixedUnscaledTime = 0f;
			s_FixedDeltaTime = 0.02f;
			s_TimeScale = 1f;
			s_FrameCount = 0;
			s_Realtime = 0;
			s_InFixed = false;
		}
	}
}
