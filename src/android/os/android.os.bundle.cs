/*
 * Wraps an Android Bundle Java object, either created fresh or adopted from an existing reference,
 * and forwards key-based reads and writes to it through JNI. String arrays are copied element by
 * element to and from java.util.ArrayList. A Bundle can be written to a Parcel or rebuilt from one
 * through the class's CREATOR.
 */
using UnityEngine;

namespace android.os
{
    public class Bundle
    {
        public AndroidJavaObject jo;

        public Bundle()
        {
            this.jo = new AndroidJavaObject("android.os.Bundle");
        }

        public Bundle(AndroidJavaObject obj) { this.jo = obj; }

        public bool containsKey(string key)
        {
            return this.jo.Call<bool>("containsKey", key);
        }

        public void putStringArrayList(string key, string[] value)
        {
            // The int argument only sets initial capacity; each string is then added, so the list
            // ends with value.Length items.
            var array = new AndroidJavaObject("java.util.ArrayList", value.Length);
            foreach (string str in value)
            {
                array.Call<bool>("add", str);
            }
            this.jo.Call("putStringArrayList", key, array);
        }

        public AndroidJavaObject get(string key)
        {
            return this.jo.Call<AndroidJavaObject>("get", key);
        }

        public AndroidJavaObject getParcelable(string key)
        {
            return this.jo.Call<AndroidJavaObject>("getParcelable", key);
        }

        public int getInt(string key)
        {
            return this.jo.Call<int>("getInt", key);
        }

        public float getFloat(string key)
        {
            return this.jo.Call<float>("getFloat", key);
        }

        public string getString(string key)
        {
            return this.jo.Call<string>("getString", key);
        }

        public string[] getStringArrayList(string key)
        {
            // Reads the size, then each item by index; e.g. a list of "a" and "b" gives size 2 and
            // a two-element array.
            var array = this.jo.Call<AndroidJavaObject>("getStringArrayList", key);
            int count = array.Call<int>("size");
            var result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = array.Call<string>("get", i);
            }
            return result;
        }

        public void writeToParcel(Parcel parcel, int flags)
        {
            this.jo.Call("writeToParcel", parcel.jo, flags);
        }

        public static Bundle createFromParcel(Parcel source)
        {
            // CREATOR is the Parcelable factory; createFromParcel reads from the parcel's current
            // position.
            var creator = new AndroidJavaClass("android.os.Bundle");
            return new Bundle(creator.GetStatic<AndroidJavaObject>("CREATOR").Call<AndroidJavaObject>("createFromParcel", source.jo));
        }

        /// <summary>
        /// 反序列化关键字，返回交易状态
        /// </summary>
        public int getResponseCode()
        {
            AndroidJavaObject HashcodeObj;
            try
            {
                // Any Java exception during the lookup is reported as 0, the same value used for a
                // missing key.
                HashcodeObj = this.get("RESPONSE_CODE");
            }
            catch
            {
                return 0;
            }
            // A missing key comes back as null or as a wrapper around a zero pointer; both map to
            // 0.
            if (HashcodeObj == null || HashcodeObj.GetRawObject() == System.IntPtr.Zero)
                return 0;
            // The entry is a boxed Integer, so intValue unwraps it.
            return HashcodeObj.Call<int>("intValue");
        }
    }
}
