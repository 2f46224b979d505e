// The rules beneath the missions: day streak on the stored day keys, shown progress, rank multipliers and the shown reward, on a missions config each test writes.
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

		// The missions save at rank r0 with trees_hit and its day streak last changed daysAgo days ago.
		void SaveStreak(long streak, int daysAgo)
		{
			// The day key GameServices stores: whole days since 1 January of year 1.
			long day = DateTime.UtcNow.Ticks / TimeSpan.TicksPerDay - daysAgo;
			MemoryStream user = new MemoryStream();
			BinaryWriter w = new BinaryWriter(user);
			// User v1: magic, version, uuid, rank, round, round active, the stats (each v1: value, day),
			// no achievement sets, last processed.
			w.Write(0xFA117800); w.Write((byte)1); w.Write(""); w.Write("r0"); w.Write(0L); w.Write(false);
			w.Write(2);
			foreach (string stat in new[] { "trees_hit", "trees_hit_day_streak" })
			{
				w.Write(stat); w.Write((byte)1); w.Write(streak); w.Write(day);
			}
			w.Write(0); w.Write(0L);
			Directory.CreateDirectory(Application.persistentDataPath);
			Persist.WriteAllBytes(Path.Combine(Application.persistentDataPath, "user-missions.dat"), user.ToArray(), true);
		}

		// A tree hit, applied as the start screen does.
		static void Hit()
		{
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
			GameServices.usingRankingMultiplier = false;
			Resources.root = resourcesRoot;
			base.Dispose();
		}

		[Fact]
		public void DayStreakGrowsOnNextDayKeepsOnSameDayAndRestartsAfterAGap()
		{
			SaveStreak(4, 1);
			Start(StreakRanks, "Once", "");
			Hit();
			Assert.Equal(5, RankStat());
			Hit();
			Assert.Equal(5, RankStat());
			SaveStreak(4, 2);
			GameServices.Initialize("test");
			Hit();
			Assert.Equal(1, RankStat());
		}

		[Fact]
		public void ShownProgressCountsAMetLessEqualCondition()
		{
			Start("{'id':'r0','stat':'trees_hit','value':0}", "Once",
				"{'id':'a','conditions':[{'stat':'trees_hit','comparison':'LessEqual','value':1},{'stat':'car_flips','comparison':'GreaterEqual','value':2}]}");
			DraranorCompass.IncrementStat("car_flips", 1);
			Hit();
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
			Hit();
			int shown = -1;
			GameServices.CreateAchievementStubs(count => { }, (name, desc, ratio, rewards, qtys, image) => shown = qtys[0]);
			Hit();
			Assert.Equal(new[] { "two" }, completed.ToArray());
			Assert.Equal(new long[] { 0, 20 }, granted.ToArray());
			Assert.Equal(20, shown);
		}
	}
}
