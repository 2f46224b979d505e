// Stand-in for the Unity engine: SystemInfo (the machine's memory) and Handheld (the activity indicator's style, which
// nothing shows).
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>
		/// Memory of the machine in megabytes.
		/// </summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}

	public enum AndroidActivityIndicatorStyle
	{
		DontShow = -1,
		Large = 0
	}

	public static class Handheld
	{
		/// <summary>
		/// No activity indicator is ever shown, so the style is not kept.
		/// </summary>
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
		{
		}
	}
}
