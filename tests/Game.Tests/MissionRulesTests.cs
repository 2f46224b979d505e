// Job 13's rules beneath the missions: day streak and day key, shown progress, rank multipliers and the shown reward, on a missions config each test writes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MissionRulesTests : EngineTest
	{
		const string StreakRanks = "{'id':'r0','stat':'trees_hit_day_streak','value':0},{'id':'r1','stat':'trees_hit_day_streak','value':100}";
		readonly string resourcesRoot = Resources.root;
		readonly Func<DateTime> clock = GameServices.utcNow;
		readonly List<string> completed = new List<string>();
		readonly List<long> granted = new List<long>();

		void OnComplete(string id, string title, string desc, string image) { completed.Add(id); }
		void OnGrant(string product, long qty) { granted.Add(qty); }

		// Loads GameServices on a missions config with these ranks and one set of these achievements (each with a title and text).
		void Start(string ranks, string recurs, string achievements)
		{
			// The scene's Global; the translations are read once, from the game's own Resources.
			new GameObject("Global").AddComponent<BrakesGlobal>();
			Assert.NotNull(Translation.Language);
			GameData.Load();
			string root = Path.Combine(dataRoot, "Resources");
			Directory.CreateDirectory(Path.Combine(root, "Game"));
			File.WriteAllText(Path.Combine(root, "ResourceRoot.txt"), "Game");
			File.WriteAllText(Path.Combine(root, "Game", "missions.json.txt"), ("{'ranks':[" + ranks + "],'achSets':[{'id':'s','starts':'2000-01-01T00:00:00Z','ends':'2100-01-01T00:00:00Z','recurs':'"
				+ recurs + "','achievements':[" + achievements + "]}]}").Replace("'id'", "'title':'t','desc':'t','id'").Replace('\'', '"'));
			Resources.root = root;
			GameServices.onMissionComplete += OnComplete;
			GameServices.OnGrantDigitalProductItem += OnGrant;
			GameServices.Initialize("test");
		}

		// A tree hit on that day, applied as the start screen does.
		static void Hit(int year, int month, int day)
		{
			GameServices.utcNow = () => new DateTime(year, month, day, 12, 0, 0, DateTimeKind.Utc);
			DraranorCompass.IncrementStat("trees_hit", 1);
			GameServices.RefreshStats();
		}

		// The current rank's stat as the rank header shows it (the first rank's threshold is 0).
		static long RankStat()
		{
			long stat = -1;
			GameServices.CreateRankStub((index, name, description, progress, value, valueToNext) => stat = value);
			return stat;
		}

		public override void Dispose()
		{
			GameServices.onMissionComplete -= OnComplete;
			GameServices.OnGrantDigitalProductItem -= OnGrant;
			GameServices.utcNow = clock;
			GameServices.usingRankingMultiplier = false;
			Resources.root = resourcesRoot;
			base.Dispose();
		}

		[Fact]
		public void DayStreakGrowsOnNextDayKeepsOnSameDayAndRestartsAfterAGap()
		{
			Start(StreakRanks, "Once", "");
			Hit(2026, 3, 1);
			Hit(2026, 3, 2);
			Assert.Equal(2, RankStat());
			Hit(2026, 3, 2);
			Assert.Equal(2, RankStat());
			Hit(2026, 3, 5);
			Assert.Equal(1, RankStat());
		}

		[Fact]
		public void NewYearsDayAfterALeapYearIsANewDay()
		{
			Start(StreakRanks, "Daily", "{'id':'hit','conditions':[{'stat':'trees_hit','comparison':'GreaterEqual','value':1}]}");
			Hit(2024, 12, 31);
			Hit(2025, 1, 1);
			Assert.Equal(2, RankStat());
			Assert.Equal(new[] { "hit", "hit" }, completed.ToArray());
		}

		[Fact]
		public void ShownProgressCountsAMetLessEqualCondition()
		{
			Start("{'id':'r0','stat':'trees_hit','value':0}", "Once",
				"{'id':'a','conditions':[{'stat':'trees_hit','comparison':'LessEqual','value':1},{'stat':'car_flips','comparison':'GreaterEqual','value':2}]}");
			DraranorCompass.IncrementStat("car_flips", 1);
			Hit(2026, 3, 1);
			float shown = -1;
			GameServices.CreateAchievementStubs(count => { }, (name, desc, ratio, rewards, qtys, image) => shown = ratio);
			Assert.Empty(completed);
			Assert.Equal(0.75f, shown);
		}

		[Fact]
		public void IntegerRankMultiplierScalesTheRewardShownAndGranted()
		{
			Start("{'id':'r0','stat':'trees_hit','value':0,'rewardId':'coins','qty':0},{'id':'r1','stat':'trees_hit','value':1,'rewardId':'coins','qty':0,'multiplier':2}", "Once",
				"{'id':'two','conditions':[{'stat':'trees_hit','comparison':'GreaterEqual','value':2}],'reward':{'rewardId':'coins','qty':10}}");
			Hit(2026, 3, 1);
			int shown = -1;
			GameServices.CreateAchievementStubs(count => { }, (name, desc, ratio, rewards, qtys, image) => shown = qtys[0]);
			Hit(2026, 3, 1);
			Assert.Equal(new[] { "two" }, completed.ToArray());
			Assert.Equal(new long[] { 0, 20 }, granted.ToArray());
			Assert.Equal(20, shown);
		}
	}
}
