// Stand-in for the ad SDK (AppicPlay.APSDK): an ad service with no ads, so nothing is ever available or shown; loads and shows report failure a second later.
using System;
using System.Collections;
using UnityEngine;

namespace AppicPlay
{
	public static class APSDK
	{
		public enum BANNER_SIZE
		{
		}

		const string NoFill = "no ad available";
		const float AnswerDelay = 1f;

		public static event Action<string> interstitialADPresent;
		public static event Action<string> interstitialADClick;
		public static event Action<string> interstitialADDismiss;
		public static event Action<string, string> interstitialADLoadFail;
		public static event Action<string> interstitialADLoadSuccess;

		public static event Action<string, string> splashPresentFail;
		public static event Action<string> splashPresentSuccess;
		public static event Action<string> splashADClick;
		public static event Action<string> splashADDismiss;

		public static event Action rewardVideoADPresentSuccess;
		public static event Action<string> rewardVideoADPresentFail;
		public static event Action rewardVideoADPresentSkip;
		public static event Action rewardVideoADPresentComplete;

		public static event Action<string> bannerLoadComplete;
		public static event Action<string, string> bannerLoadFailed;
		public static event Action<string> bannerPresentScreenDismissed;
		public static event Action<string> bannerPresentScreen;

		public static event Action<string> nativeADLoadSuccess;
		public static event Action<string, string> nativeADLoadFail;
		public static event Action<string> nativeADShowSuccess;
		public static event Action<string> nativeADRemoved;

		// carries the SDK's answers back on the main loop
		class Runner : MonoBehaviour
		{
		}

		static Runner runner;

		static void Answer(Action answer)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("APSDK");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			runner.StartCoroutine(AnswerLater(answer));
		}

		static IEnumerator AnswerLater(Action answer)
		{
			yield return new WaitForSecondsRealtime(AnswerDelay);
			answer();
		}

		public static void init(string appKey)
		{
			Debug.Log("APSDK: init (no ads in this build)");
		}

		public static int[] getDeviceScreenSize()
		{
			return new int[] { Screen.width, Screen.height };
		}

		public static bool isInterstitialAvaliable(string slotId)
		{
			return false;
		}

		public static bool isRewardVideoADAvaliable()
		{
			return false;
		}

		public static bool isNativeAvaliable(string slotId)
		{
			return false;
		}

		public static void loadInterstitial(string slotId)
		{
			Answer(() => { if (interstitialADLoadFail != null) interstitialADLoadFail(slotId, NoFill); });
		}

		public static void showInterstitial(string slotId)
		{
		}

		public static void showSplash(string slotId)
		{
			Answer(() => { if (splashPresentFail != null) splashPresentFail(slotId, NoFill); });
		}

		public static void showRewardVideoAD()
		{
			Answer(() => { if (rewardVideoADPresentFail != null) rewardVideoADPresentFail(NoFill); });
		}

		public static void loadAndPresentBanner(string slotId, BANNER_SIZE size, int x, int y)
		{
			Answer(() => { if (bannerLoadFailed != null) bannerLoadFailed(slotId, NoFill); });
		}

		public static void showBanner(string slotId)
		{
		}

		public static void hideBanner(string slotId)
		{
		}

		public static void removeAndDestroyBanner(string slotId)
		{
		}

		public static void loadNativeAD(string slotId, int width, int height)
		{
			Answer(() => { if (nativeADLoadFail != null) nativeADLoadFail(slotId, NoFill); });
		}

		public static void showNativeAD(string slotId, int x, int y, int width, int height, bool option1, bool option2)
		{
		}

		public static void removeNativeAD(string slotId)
		{
		}
	}
}
