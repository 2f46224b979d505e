// Stand-in for the Unity engine: lights, lens flares, LOD groups, terrain data and the global render and quality settings, kept as state.
using System;

namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
	}

	public sealed class LensFlare : Behaviour
	{
	}

	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
		}
	}

	/// <summary>
	/// No level is ever chosen, so every listed renderer keeps its state, unlike Unity, which draws
	/// only the renderers of the level picked from the object's height on screen.
	/// </summary>
	public class LODGroup : Component
	{
		LOD[] lods = new LOD[0];

		public LOD[] GetLODs()
		{
			LOD[] copy = new LOD[lods.Length];
			for (int i = 0; i < lods.Length; i++)
				copy[i] = new LOD(lods[i].screenRelativeTransitionHeight, lods[i].renderers != null ? (Renderer[])lods[i].renderers.Clone() : new Renderer[0]);
			return copy;
		}

		public void SetLODs(LOD[] value)
		{
			lods = new LOD[value.Length];
			for (int i = 0; i < value.Length; i++)
				lods[i] = new LOD(value[i].screenRelativeTransitionHeight, value[i].renderers != null ? (Renderer[])value[i].renderers.Clone() : new Renderer[0]);
		}
	}

	public sealed class TreePrototype
	{
		public GameObject prefab;
	}

	public sealed class SplatPrototype
	{
		public Texture2D texture;
		public Texture2D normalMap;
		public Vector2 tileSize = new Vector2(15f, 15f);
		public Vector2 tileOffset;
		public Color specular;
		public float metallic;
		public float smoothness;
	}

	public sealed class TerrainData : Object
	{
		TreePrototype[] trees = new TreePrototype[0];
		SplatPrototype[] splats = new SplatPrototype[0];

		public TreePrototype[] treePrototypes
		{
			get { return (TreePrototype[])trees.Clone(); }
			set { trees = value != null ? (TreePrototype[])value.Clone() : new TreePrototype[0]; }
		}

		public SplatPrototype[] splatPrototypes
		{
			get { return (SplatPrototype[])splats.Clone(); }
			set { splats = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0]; }
		}

		/// <summary>Nothing is drawn, so there is nothing to rebuild from the prototypes.</summary>
		public void RefreshPrototypes()
		{
		}
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData;

		/// <summary>An enabled terrain in an active object, or null.</summary>
		public static Terrain activeTerrain
		{
			get
			{
				Terrain[] all = Object.FindObjectsOfType<Terrain>();
				for (int i = 0; i < all.Length; i++)
				{
					if (all[i].isActiveAndEnabled)
						return all[i];
				}
				return null;
			}
		}
	}

	public sealed class RenderSettings
	{
		public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogStartDistance = 0f;
		public static float fogEndDistance = 300f;
		public static Material skybox;
	}

	public sealed class QualitySettings
	{
		public static float shadowDistance = 150f;
	}
}
