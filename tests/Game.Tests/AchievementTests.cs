// Job 14, achievements and leaderboards: a finished run's lifetime stats become achievement progress (config.json's ids), and the sign-in service, never signed in, gives none back.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AchievementTests : EngineTest
	{
		[Fact]
		public void RunStatsBecomeAchievementProgressAndTheServiceGivesNoneBack()
		{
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

			// The service holds no achievements for a player who is not signed in.
			Achievements.Refresh();
			Assert.Equal(0f, Achievements.GetProgress("runbronze"));
		}
	}
}
