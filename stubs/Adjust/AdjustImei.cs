// Stand-in for the attribution SDK's IMEI plugin (com.adjust.sdk.imei.AdjustImei): logs the call, reads nothing.
using System;

namespace com.adjust.sdk.imei
{
	public static class AdjustImei
	{
		public static void ReadImei()
		{
			UnityEngine.Debug.Log("AdjustImei: ReadImei (nothing is read)");
		}
	}
}
