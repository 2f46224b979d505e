/*
 * Caches the android.os.Environment Java class on first use and calls its static methods for the
 * external storage state string and the external storage directory File.
 */
using UnityEngine;

namespace android.os
{
    public static class Environment
    {
        private static AndroidJavaClass clazz;
        public static AndroidJavaClass getClass()
        {
            if (Environment.clazz == null)
                Environment.clazz = new AndroidJavaClass("android.os.Environment");
            return Environment.clazz;
        }

        //Method
        public static string getExternalStorageState()
        {
            return Environment.getClass().CallStatic<string>("getExternalStorageState");
        }

        public static AndroidJavaObject getExternalStorageDirectory()
        {
            // The returned File wrapper is not disposed here, so the caller owns it.
            return Environment.getClass().CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
        }
    }
}
