/*
 * Reads Android's SDK_INT once from Build.VERSION and caches it; -1 marks not yet read, since a
 * real API level is positive.
 */
using UnityEngine;

namespace android.os
{
    public static class Build
    {
        private static int sdkVersion = -1;
        public static int GetSdkVersion()
        {
            if (sdkVersion < 0)
            {
                using (AndroidJavaClass c = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    sdkVersion = c.GetStatic<int>("SDK_INT");
                }
            }
            return sdkVersion;
        }
    }
}
