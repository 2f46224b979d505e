/*
 * Wraps an Android Context Java object and forwards calls to it through JNI. The directory getters
 * ask Java for a File, read its absolute path and dispose the File wrapper before returning the
 * string.
 */
using UnityEngine;

namespace android.content
{
    public class Context
    {
        /// <summary>
        /// Public so subclasses such as Activity make their own calls on the same Java object.
        /// </summary>
        public AndroidJavaObject jo;

        public Context(AndroidJavaObject obj) { this.jo = obj; }

        public string getPackageName()
        {
            return this.jo.Call<string>("getPackageName");
        }

        public string getFilesDir()
        {
            using (AndroidJavaObject javaFileObj = jo.Call<AndroidJavaObject>("getFilesDir"))
            {
                return javaFileObj.Call<string>("getAbsolutePath");
            }
        }

        public string getCacheDir()
        {
            using (AndroidJavaObject javaFileObj = jo.Call<AndroidJavaObject>("getCacheDir"))
            {
                return javaFileObj.Call<string>("getAbsolutePath");
            }
        }

        /// <summary>
        /// Android returns null here when shared storage is unavailable, and the path call on that
        /// null result then throws.
        /// </summary>
        public string getExternalCacheDir()
        {
            using (AndroidJavaObject javaFileObj = jo.Call<AndroidJavaObject>("getExternalCacheDir"))
            {
                return javaFileObj.Call<string>("getAbsolutePath");
            }
        }

        public void startActivity(AndroidJavaObject intent)
        {
            this.jo.Call("startActivity", intent);
        }
    }
}
