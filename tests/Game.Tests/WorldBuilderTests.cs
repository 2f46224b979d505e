// Generate the world from rules: WorldBuilder places the section sequence it produces from the seed and the Rules text assets.
using System.Collections.Generic;
using System.Reflection;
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
			Parts.Sections();
			Transform driver = new GameObject("Driver").transform;
			WorldBuilder builder = new GameObject("WorldBuilder").AddComponent<WorldBuilder>();
			builder.StartBuild(driver);
			WorldBuilder.ThemeTearDown();
			var world = new List<string>();
			builder.ForEachActiveSection(section => world.Add(section.name));
			return world;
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

		[Fact]
		public void PropFieldSpreadsItsPropsOverItsWholeBoxAtItsGridSizeAndARulePropPlacesOne()
		{
			EngineLoop.Reset();
			ThemeInfo.SetTheme(0);
			WorldBuilder.propRulesHash = null;
			// The rock props as the Props folder would hold them.
			var prefabs = (Dictionary<string, GameObject>)typeof(WorldBuilder).GetField("propPrefabs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (string name in new string[] { "Boulder", "Stone" })
			{
				prefabs[name] = new GameObject(name);
				prefabs[name].SetActive(false);
			}
			new GameObject("WorldBuilder").AddComponent<WorldBuilder>();
			WorldSection section = new GameObject("Section").AddComponent<WorldSection>();
			GameObject fieldObject = new GameObject("Field");
			fieldObject.SetActive(false);
			fieldObject.transform.SetParent(section.transform, false);
			fieldObject.AddComponent<BoxCollider>().size = new Vector3(20f, 4f, 20f);
			RandomPropField field = fieldObject.AddComponent<RandomPropField>();
			field.axiom = "Rock";
			field.min = 1;
			field.max = 1;
			field.gridSize = 4;
			fieldObject.SetActive(true);
			section.Generate(3);
			// A rule prop places one rock too, its symbol's mark left off as the pool names it.
			GameObject spot = new GameObject("RockSpot");
			spot.SetActive(false);
			spot.AddComponent<RuleProp>().axiom = "Rock";
			spot.SetActive(true);
			WorldBuilder.ThemeTearDown();
			Assert.Contains(spot.transform.GetChild(0).name, new[] { "Boulder", "Stone" });

			// Five rows 4 apart from the box's near edge, each prop inside the box (-10 to 10).
			var rows = new HashSet<float>();
			float maxX = -10f;
			foreach (Transform prop in fieldObject.transform)
			{
				Vector3 p = prop.position;
				Assert.True(p.x > -10f && p.x < 10f && p.z > -10f && p.z < 10f, p.ToString());
				rows.Add(p.z);
				maxX = Mathf.Max(maxX, p.x);
			}
			Assert.Equal(new HashSet<float> { -9f, -5f, -1f, 3f, 7f }, rows);
			Assert.True(maxX > 0f, "props only in the near half across: " + maxX);
		}

		[Fact]
		public void FractionalWeightsReadTheSameUnderADecimalCommaLocale()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				var rules = new GenerationRules();
				rules.Parse("Ground\n\t%12.5 Grass\n\t%50 Sand\n", "Rules");
				ProductionRule rule;
				Assert.True(rules.TryGetRule("Ground", out rule));
				// Halfway through a total of 62.5 falls past Grass's 12.5.
				Assert.Equal("Sand", rule.GetProduction(0.5f, 0)[0].symbol);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
