#if UNITY_ANDROID
using UnityEngine;
using android.app;

public class DraranorHaptic
{
	public static void Short()
	{
		Activity.current.jo.Call<AndroidJavaObject> ("getCurrentFocus").Call<bool>("performHapticFeedback", 1);
	}

	public static void Long()
	{
		Activity.current.jo.Call<AndroidJavaObject> ("getCurrentFocus").Call<bool>("performHapticFeedback", 0);
	}
}
#else
public class DraranorHaptic
{
}
#endif
