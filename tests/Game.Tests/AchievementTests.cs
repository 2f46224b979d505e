// Achievements and leaderboards: a finished run's lifetime stats become achievement progress (config.json's ids), reported to the sign-in service, which, never signed in, refuses the reports and gives none back.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AchievementTests : EngineTest
	{
		[Fact]
		public void RunStatsBecomeAchievementProgressAndTheServiceRefusesItAndGivesNoneBack()
		{
			List<string> logs = new List<string>();
			LogCallback onLog = (condition, stackTrace, type) => logs.Add(condition);
			Application.logMessageReceived += onLog;
			GameData.Load();
			Achievements.Reset();
			GameData.ResetSessionStats();
			GameData.travelledDistance = 750f;
			GameData.coinsCollected = 250;
			GameData.carFlips = 1;
			GameData.ApplySessionStats();
			GameData.ApplyAchievements();

			Assert.Equal(1f, Achievements.GetProgress("runbronze"));
			Assert.Equal(0.5f, Achievements.GetProgress("runsilver"));
			Assert.Equal(0.5f, Achievements.GetProgress("coinbronze"));
			Assert.Equal(0.1f, Achievements.GetProgress("flipsilver"), 4);
			Assert.Equal(0f, Achievements.GetProgress("treebronze"));
			Assert.Equal(0f, Achievements.GetProgress("nosuchachievement"));

			// ReportAll handed the progress (as 0..100) to the service, which refused it: still dirty, it is reported again.
			Achievements.ReportAll();
			Application.logMessageReceived -= onLog;
			Assert.Equal(2, logs.FindAll(line => line.Contains("progress 100 of gpgs.runbronze")).Count);
			bool? reported = null;
			Leaderboards.ReportScore("failyleaderboard", 780, false, ok => reported = ok);
			Assert.False(reported);

			// The service holds no achievements for a player who is not signed in.
			Achievements.Refresh();
			Assert.Equal(0f, Achievements.GetProgress("runbronze"));
		}
	}
}
