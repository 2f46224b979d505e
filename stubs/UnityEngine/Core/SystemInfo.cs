// Stand-in for the Unity engine: SystemInfo (facts of the machine the program runs on) and Handheld (activity indicator, vibration: logged no-ops).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";

		/// <summary>
		/// A random identifier made once and kept in a file under Application.dataRoot.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.dataRoot, "device-id.txt");
				try
				{
					if (File.Exists(path))
					{
						string known = File.ReadAllText(path).Trim();
						if (known.Length > 0)
							return known;
					}
					string id = Guid.NewGuid().ToString("N");
					Directory.CreateDirectory(Application.dataRoot);
					File.WriteAllText(path, id);
					return id;
				}
				catch (IOException)
				{
					return unsupportedIdentifier;
				}
			}
		}

		public static string deviceModel
		{
			get { return Environment.MachineName; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Handheld; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>
		/// Memory of the machine in megabytes.
		/// </summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static bool supportsGyroscope
		{
			get { return false; }
		}

		public static bool supportsAccelerometer
		{
			get { return false; }
		}

		public static bool supportsVibration
		{
			get { return false; }
		}
	}

	public enum AndroidActivityIndicatorStyle
	{
		DontShow = -1,
		Large = 0,
		InversedLarge = 1,
		Small = 2,
		InversedSmall = 3
	}

	public static class Handheld
	{
		static AndroidActivityIndicatorStyle s_Style = AndroidActivityIndicatorStyle.DontShow;

		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
		{
			s_Style = style;
		}

		public static int GetActivityIndicatorStyle()
		{
			return (int)s_Style;
		}

		public static void StartActivityIndicator()
		{
		}

		public static void StopActivityIndicator()
		{
		}

		public static void Vibrate()
		{
		}
	}
}
