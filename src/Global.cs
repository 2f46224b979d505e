using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
#if UNITY_WEBGL
#endif
using System.Threading;
using android.app;

public class Global : MonoBehaviour
{
	public static Global instance;

	private static string _ResourceRoot;
	public static string ResourceRoot
	{
		get
		{
			if (_ResourceRoot == null)
			{
				TextAsset textAsset = Resources.Load<TextAsset> ("ResourceRoot");
				if (textAsset != null)
					_ResourceRoot = textAsset.text;
			}
			return _ResourceRoot;
		}
	}

	private static string _LightbakeVersion;
	public static string LightbakeVersion
	{
		get
		{
			if (_LightbakeVersion == null)
			{
				TextAsset textAsset = Resources.Load<TextAsset> (ResourceRoot + "/LightbakeVersion");
				if (textAsset != null)
					_LightbakeVersion = textAsset.text;
			}
			return _LightbakeVersion;
		}
	}

	public static Semaphore CreateWaiter(Action callback)
	{
		Semaphore handle = new Semaphore(0, 1);
		instance.StartCoroutine(WaitOnHandle(handle, callback));
		return handle;
	}

	public static void ReleaseWaiter(Semaphore sem)
	{
		sem.Release();
	}

	static IEnumerator WaitOnHandle(WaitHandle handle, Action callback)
	{
		while (!handle.WaitOne(0))
			yield return null;
		callback();
	}

	public static Coroutine After(YieldInstruction waitFor, Action callback)
	{
		return instance.StartCoroutine(WaitForYieldInstruction(waitFor, callback));
	}

	static IEnumerator WaitForYieldInstruction(YieldInstruction waitFor, Action callback)
	{
		yield return waitFor;
		callback();
	}
	
	protected virtual void Awake()
	{
		instance = this;
		
		DontDestroyOnLoad(transform.gameObject);

		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
	}

	private void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
		{
			Analytics.Flush();
		}
    }

	void OnApplicationQuit()
	{
		Analytics.Flush();
	}

	protected virtual void MuteGame(string str)
	{
	}

	protected virtual void UnmuteGame(string str)
	{
	}
	
	public void OnNewIntent(string action)
	{
	}

	public static void AndroidQuit()
	{
		android.app.Activity.current.exitToHome();
	}

	public virtual string[] GetAdditionalCommonTranslationFiles()
	{
		return null;
	}
	
	public virtual string[] GetAdditionalTranslationFiles()
	{
		return null;
	}

	static int dimmerCounter = 0;

	public static void DisableScreenDimmer()
	{
		++dimmerCounter;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public static void EnableScreenDimmer()
	{
		dimmerCounter = Mathf.Max(0, dimmerCounter - 1);
		if(dimmerCounter == 0)
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	static int activityIndicatorCounter = 0;
}
