// Missions and stats: BrakesGlobal.Create runs DraranorCompassWrapper.Setup, a round's stats complete missions of missions.json, and their coins reach GameData's saved total.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
	public class MissionsTests : EngineTest
	{
		[Fact]
		public void RoundStatsCompleteMissionsAndPayCoinsIntoTheSave()
		{
			// The scene's event system, which Gamepad looks for.
			new GameObject("EventSystem").AddComponent<EventSystem>();
			GameData.Load();
			GameData.ResetSessionStats();
			int coinsBefore = GameData.GetTotalCoinCount();

			// DraranorCompassWrapper.Setup runs here; the game calls this once per process.
			BrakesGlobal.Create();

			List<string> completed = new List<string>();
			Action<string, string, string, string> onComplete = (id, title, desc, image) => completed.Add(id);
			GameServices.onMissionComplete += onComplete;
			try
			{
				DraranorCompass.StartRound();
				GameData.travelledDistance = 600f;
				DraranorCompass.ApplySessionStats();
				DraranorCompass.EndRound();
			}
			finally
			{
				GameServices.onMissionComplete -= onComplete;
			}

			// rounds >= 1 and 600 m in the round (>= 500 m); the flip mission waits for a flip.
			Assert.Equal(new[] { "first_round", "drive_500" }, completed.ToArray());
			Assert.Equal(coinsBefore + 25 + 50, GameData.GetTotalCoinCount());

			long distance = -1, toNextRank = -1;
			GameServices.CreateRankStub((index, name, description, progress, value, valueToNext) =>
			{
				distance = value;
				toNextRank = valueToNext;
			});
			Assert.Equal(600000, distance);
			Assert.Equal(1000000, toNextRank);

			// DraranorCompass saves the game once the grants are in, on its next frame; Persist
			// writes the file on a worker thread.
			EngineLoop.Step();
			WaitForSaves();
			Assert.True(GameData.Load());
			Assert.Equal(coinsBefore + 75, GameData.GetTotalCoinCount());
		}
	}
}
