// Themes and sky: the chosen theme is kept in PlayerPrefs ThemeIndex and set up for the next scene with its sky; a theme's state flags filter the colours of the props baked for it, which VertexBakeConfig keeps in a FileCache, saved as the world builder lets them go.
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ThemeTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public ThemeTests()
		{
			ForgetTheme();
		}

		public override void Dispose()
		{
			log.Dispose();
			ForgetTheme();
			base.Dispose();
		}

		// A new start: no theme set up yet and no sky loaded.
		static void ForgetTheme()
		{
			typeof(ThemeInfo).GetField("_current", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			ThemeInfo.themeOverride = -1;
			SkyboxRenderer.Unload(int.MaxValue);
			SkyboxRenderer.skyMaterial = null;
		}

		[Fact]
		public void AChosenThemeIsKeptForTheNextStartWithItsSky()
		{
			GameData.Load();
			BrakesGlobal.Create();
			ThemeInfo.SetThemePreference(2);
			ThemeInfo.SetTheme(2);

			EngineLoop.Reset();
			WaitForSaves();
			ForgetTheme();
			GameData.Load();
			BrakesGlobal.Create();
			GameManager.ConfigureNextScene(true);
			SkyboxRenderer.LoadFromResources(-1, false);
			SkyboxRenderer.ApplySkybox();

			Assert.Equal(2, ThemeInfo.currentIndex);
			Assert.Equal("Snow", ThemeInfo.current.name);
			Assert.NotNull(SkyboxRenderer.currentTex);
			Assert.Same(SkyboxRenderer.skyMaterial, RenderSettings.skybox);

			// "Random" (-1) picks one of the themes on each new level.
			ThemeInfo.SetThemePreference(-1);
			GameManager.ConfigureNextScene(true);
			Assert.InRange(ThemeInfo.currentIndex, 0, ThemeInfoSet.instance.data.Length - 1);
			Assert.Empty(log.exceptions);
		}

		static Material NewMaterial(string name)
		{
			Material material = new Material(Shader.Find("Standard"));
			material.name = name;
			return material;
		}

		// A bake config as it loads from its asset: fields first, then OnEnable.
		static VertexBakeConfig NewConfig(Material source, Material target, string version)
		{
			VertexBakeConfig asset = new VertexBakeConfig();
			asset.name = "PropBakes";
			asset.cacheVersion = version;
			asset.bakeGroups = new[] { new VertexBakeConfig.BakeGroup {
				sources = new[] { new VertexBakeConfig.BakeSource { material = source } },
				target = new VertexBakeConfig.BakeTarget { material = target, outputColors = true } } };
			return Object.Instantiate(asset);
		}

		// A prop of the world with one part in the given material; BakedPropMesh bakes it on waking.
		static GameObject NewProp(string name, VertexBakeConfig config, Material material)
		{
			GameObject prop = new GameObject(name);
			prop.SetActive(false);
			GameObject part = new GameObject("Leaves");
			part.transform.SetParent(prop.transform, false);
			Mesh mesh = new Mesh();
			mesh.name = "Leaves";
			mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
			mesh.normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward };
			mesh.colors = new[] { new Color(0.2f, 0.6f, 0.2f), new Color(0.2f, 0.6f, 0.2f), new Color(0.5f, 0.3f, 0.1f) };
			mesh.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
			part.AddComponent<MeshFilter>().sharedMesh = mesh;
			part.AddComponent<MeshRenderer>().sharedMaterial = material;
			BakedPropMesh baked = prop.AddComponent<BakedPropMesh>();
			typeof(BakedPropMesh).GetField("bakeConfig", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(baked, config);
			prop.SetActive(true);
			return prop;
		}

		static void AssertFrosted(Color[] colors)
		{
			// The snow theme's Frost filter pales the greens; the brown is out of its hue range.
			Assert.Equal(0.65f, colors[0].r, 2);
			Assert.Equal(0.78f, colors[0].g, 2);
			Assert.Equal(0.5f, colors[2].r, 2);
			Assert.Equal(0.3f, colors[2].g, 2);
		}

		[Fact]
		public void TheSnowThemeFiltersBakedPropsAndTheBakesAreCached()
		{
			ThemeInfo.SetTheme(2);
			Material bark = NewMaterial("Bark"), bakedProps = NewMaterial("BakedProps");
			VertexBakeConfig config = NewConfig(bark, bakedProps, "1");
			GameObject prop = NewProp("Bush", config, bark);

			Assert.False(prop.transform.Find("Leaves").GetComponent<MeshRenderer>().enabled);
			Mesh baked = prop.transform.Find("BakedProps_LOD0").GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal("Bush_BakedProps_LOD0", baked.name);
			AssertFrosted(baked.colors);

			// Leaving the Snow world the start preloaded, the world builder saves its bakes as it lets
			// them go: the next start reads them back and the next instance uses them.
			IEnumerator preload = WorldBuilder.PreloadAsync();
			while (preload.MoveNext()) { }
			WorldBuilder.ThemeTearDown();
			WorldBuilder.UnloadSectionMeshes(0);
			VertexBakeConfig next = NewConfig(bark, bakedProps, "1");
			Mesh[] cached;
			Assert.True(next.TryGetMeshes("Snow", "Bush", out cached));
			AssertFrosted(cached[0].colors);
			GameObject clone = NewProp("Bush(Clone)", next, bark);
			Assert.Same(cached[0], clone.transform.Find("BakedProps_LOD0").GetComponent<MeshFilter>().sharedMesh);

			// A new cache version drops the old bakes.
			string cacheFolder = Path.Combine(FileCache.GetParentCacheDir(), "PropBakes(Clone)");
			Assert.True(Directory.Exists(Path.Combine(cacheFolder, "1")));
			NewConfig(bark, bakedProps, "2");
			Assert.False(Directory.Exists(Path.Combine(cacheFolder, "1")));
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void APropWithNothingToBakeKeepsItsOwnRenderersAndAddsNoBake()
		{
			ThemeInfo.SetTheme(0);
			Material bark = NewMaterial("Bark"), bakedProps = NewMaterial("BakedProps");
			VertexBakeConfig config = NewConfig(bark, bakedProps, "1");
			GameObject prop = NewProp("Rock", config, NewMaterial("Stone"));
			GameObject again = NewProp("Rock(Clone)", config, NewMaterial("Stone"));
			NewProp("Bush", config, bark);

			Assert.True(prop.transform.Find("Leaves").GetComponent<MeshRenderer>().enabled);
			Assert.True(again.transform.Find("Leaves").GetComponent<MeshRenderer>().enabled);
			// The theme's bake file holds the bush and no rock.
			config.Save();
			Mesh[] cached;
			VertexBakeConfig next = NewConfig(bark, bakedProps, "1");
			Assert.True(next.TryGetMeshes(ThemeInfo.current.name, "Bush", out cached));
			Assert.False(next.TryGetMeshes(ThemeInfo.current.name, "Rock", out cached));
			Assert.Empty(log.exceptions);
		}
	}
}
