// Stand-in for the Unity engine: Screen (a 1080x1920 portrait phone screen kept as state), ScreenOrientation, SleepTimeout, Resolution, Cursor.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen
	{
		const int DefaultWidth = 1080;
		const int DefaultHeight = 1920;

		static int s_Width = DefaultWidth;
		static int s_Height = DefaultHeight;
		static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static float dpi
		{
			get { return 0f; }
		}

		public static bool fullScreen { get; set; } = true;

		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static bool autorotateToPortrait { get; set; } = true;

		public static bool autorotateToPortraitUpsideDown { get; set; } = true;

		public static bool autorotateToLandscapeLeft { get; set; } = true;

		public static bool autorotateToLandscapeRight { get; set; } = true;

		/// <summary>
		/// Setting a landscape orientation on a portrait screen (or the reverse) turns the screen: width and height swap.
		/// </summary>
		public static ScreenOrientation orientation
		{
			get { return s_Orientation; }
			set
			{
				if (value == ScreenOrientation.Unknown)
					return;
				s_Orientation = value;
				bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
				if ((landscape && s_Width < s_Height) || (portrait && s_Width > s_Height))
				{
					int w = s_Width;
					s_Width = s_Height;
					s_Height = w;
				}
			}
		}

		public static Rect safeArea
		{
			get { return new Rect(0f, 0f, s_Width, s_Height); }
		}

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = s_Width;
				r.height = s_Height;
				r.refreshRate = 60;
				return r;
			}
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			if (width <= 0 || height <= 0)
				return;
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			SetResolution(width, height, fullscreen);
		}

		public static void SetResolution(int width, int height, FullScreenMode mode)
		{
			SetResolution(width, height, mode != FullScreenMode.Windowed);
			fullScreenMode = mode;
		}

		internal static void Reset()
		{
			s_Width = DefaultWidth;
			s_Height = DefaultHeight;
			s_Orientation = ScreenOrientation.Portrait;
			fullScreen = true;
			fullScreenMode = FullScreenMode.FullScreenWindow;
			sleepTimeout = SleepTimeout.SystemSetting;
			autorotateToPortrait = true;
			autorotateToPortraitUpsideDown = true;
			autorotateToLandscapeLeft = true;
			autorotateToLandscapeRight = true;
		}
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		public static CursorLockMode lockState { get; set; }
	}
}
