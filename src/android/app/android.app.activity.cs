/*
 * Wraps the Android activity that Unity's player reports as current, fetching it once through the
 * UnityPlayer class and caching it. Its methods forward to the Java object. They can queue a C#
 * action on the Android UI thread, read the launch intent, or send the user to the home screen by
 * starting a MAIN intent with the HOME category.
 */
using UnityEngine;

namespace android.app
{
    public class Activity : android.content.Context
    {
        public Activity(AndroidJavaObject obj) : base(obj) { }

        private static Activity _current;
        public static Activity current
        {
            get
            {
                if (Activity._current == null)
                {
                    using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        Activity._current = new Activity(UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"));
                    }
                }
                return Activity._current;
            }
        }
        // ------------------------------------------

        public void runOnUiThread(System.Action runnable)
        {
            // AndroidJavaRunnable lets Java call back into the C# delegate, so the action runs on
            // the Android UI thread rather than Unity's main thread.
            jo.Call("runOnUiThread", new AndroidJavaRunnable(runnable));
        }

        public AndroidJavaObject getIntent()
        {
            return jo.Call<AndroidJavaObject>("getIntent");
        }

        /// <summary>
        /// 跳回桌面
        /// </summary>
        public  void exitToHome()
        {
            using (var intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
            {
                intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                this.startActivity(intent);
            }
        }
    }
}
