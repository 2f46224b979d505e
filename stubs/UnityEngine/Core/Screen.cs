// Stand-in for the Unity engine: Screen (a 1080x1920 portrait phone screen: its size, orientation and sleep timeout kept as
// state; tests may set another size), ScreenOrientation, SleepTimeout.
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		Landscape = 3
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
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

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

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

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			if (width <= 0 || height <= 0)
				return;
			s_Width = width;
			s_Height = height;
		}

		internal static void Reset()
		{
			s_Width = DefaultWidth;
			s_Height = DefaultHeight;
			s_Orientation = ScreenOrientation.Portrait;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
}
