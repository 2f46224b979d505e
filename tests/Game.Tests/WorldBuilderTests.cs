// Job 4, generate the world from rules: WorldBuilder produces the section sequence from the seed and the Rules text assets.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WorldBuilderTests
	{
		static List<string> Build(int seed)
		{
			EngineLoop.Reset();
			ThemeInfo.SetTheme(0);
			WorldBuilder.GetRNGSeed = null;
			WorldBuilder.rulesHash = null;
			WorldBuilder.propRulesHash = null;
			WorldBuilder.rngSeed = seed;
			Transform driver = new GameObject("Driver").transform;
			WorldBuilder builder = new GameObject("WorldBuilder").AddComponent<WorldBuilder>();
			builder.StartBuild(driver);
			// No section prefab ships, so the builder records the sequence and places nothing.
			return new List<string>(builder.sequence);
		}

		[Fact]
		public void TheSameSeedBuildsTheSameWorld()
		{
			List<string> world = Build(7);

			Assert.Equal("StartLine", world[0]);
			Assert.True(world.Count > 1);
			Assert.Equal(world, Build(7));
			Assert.NotEqual(world, Build(8));
		}
	}
}
