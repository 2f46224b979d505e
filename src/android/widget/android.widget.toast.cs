/*
 * Shows an Android toast message from C#. The Toast Java class is cached on first use. showText
 * posts the work to the activity's UI thread, where it fetches the current activity, builds the
 * toast with makeText and shows it; duration takes LENGTH_SHORT or LENGTH_LONG.
 */
using UnityEngine;

namespace android.widget
{
    public class Toast
    {
        public const int LENGTH_SHORT = 0;
        public const int LENGTH_LONG = 1;

        private const string CLASS_NAME = "android.widget.Toast";

        private static AndroidJavaClass clazz;
        public static AndroidJavaClass getClass()
        {
            if (Toast.clazz == null)
                Toast.clazz = new AndroidJavaClass(Toast.CLASS_NAME);
            return Toast.clazz;
        }

        public static void showText(string text, int duration = LENGTH_SHORT)
        {
            // Android needs toasts created on a thread with a Looper, so the work is posted to the
            // UI thread instead of running on Unity's thread.
            android.app.Activity.current.runOnUiThread(() => {
                using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    //android.widget.Toast.LENGTH_SHORT = 0
                    AndroidJavaObject toast = Toast.getClass().CallStatic<AndroidJavaObject>("makeText", currentActivity, text, duration);
                    toast.Call("show");
                }
            });
        }
    }
}
