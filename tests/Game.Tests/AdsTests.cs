// Ads and analytics: EvreToManager and a native ad slot asking the ad service, which has no ad, and the first-days attribution events of AppsflyerManager.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class AdsTests : EngineTest
	{
		/// <summary>
		/// Every log message, prefixed with its type, so a test can look for exceptions and for the
		/// attribution events the managers log.
		/// </summary>
		readonly List<string> logs = new List<string>();

		public AdsTests()
		{
			Application.logMessageReceived += OnLog;
		}

		/// <summary>
		/// Unhooks the handler so later tests' messages stay out of this list, and sets the static
		/// isPauseByAds back to false so no pause state outlasts this test.
		/// </summary>
		public override void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			EvreToManager.isPauseByAds = false;
			base.Dispose();
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			// The prefix lets the ad test reject any line starting with "Exception", the name
			// LogType.Exception formats to.
			logs.Add(type + ": " + condition);
		}

		[Fact]
		public void AdRequestsFindNoAdAndNoRewardIsPaid()
		{
			new GameObject("EventSystem").AddComponent<EventSystem>();
			EvreToManager ads = new GameObject("EvreToManager").AddComponent<EvreToManager>();
			RectTransform canvas = new GameObject("Canvas").AddComponent<RectTransform>();
			canvas.sizeDelta = new Vector2(1080f, 1920f);
			GameObject slot = new GameObject("Native");
			slot.transform.SetParent(canvas, false);
			slot.AddComponent<Image>();
			NativeContainer native = slot.AddComponent<NativeContainer>();
			native.canvas = canvas;
			native.rectTransform = slot.GetComponent<RectTransform>();
			// One step lets the new components run a first frame before any ad is asked for.
			EngineLoop.Step();

			bool rewarded = false, nativeShown = false;
			ads.ShowRewardVideo(() => rewarded = true);
			ads.ShowInterstitial();
			native.Show(id => nativeShown = true);
			// A minute of idle play: the idle interstitial finds no ad and looks again 5 s later.
			EngineLoop.Run(61 * 60, null);

			Assert.False(rewarded);
			Assert.False(nativeShown);
			Assert.Equal(0, ads.InterstitialInterval);
			Assert.InRange(ads.m_A_MinuteTime, 55f, 60f);
			Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
		}

		[Fact]
		public void FirstDaysPushTheirAttributionEventsOnce()
		{
			// Only the first call reports a first login; the second sees it already recorded.
			Assert.True(AppsflyerManager.IsFirstLogin());
			Assert.False(AppsflyerManager.IsFirstLogin());
			// Five games on the first day must log the event exactly once: Assert.Single fails on
			// none or on two.
			for (int i = 0; i < 5; i++)
				AppsflyerManager.AddOneGameForFirstDay();
			Assert.Single(logs, l => l.Contains("Adjust: event oprahf"));

			// Backdating the first login one day makes today the next day; two days back makes it
			// neither.
			AppsflyerManager.FirstDayLoginTime = DateTime.Today.AddDays(-1);
			Assert.True(AppsflyerManager.IsNextDayLogin());
			AppsflyerManager.AddOneGameForFirstDay();
			// A game on the next day leaves FirstDayGames at the five played on the first day.
			Assert.Equal(5, AppsflyerManager.FirstDayGames);
			AppsflyerManager.FirstDayLoginTime = DateTime.Today.AddDays(-2);
			Assert.False(AppsflyerManager.IsNextDayLogin());
		}
	}
}
