// Stand-in for the Unity engine: Material (shader, keyed property values kept as state) and Shader (found by name, global values kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Shader shader { get; set; }

		// For placeholders made by reflection (a missing material asset).
		Material() : this(Shader.Find("Standard"))
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>No material asset ships to set a tiling, so the main texture has none: offset (0, 0).</summary>
		public Vector2 mainTextureOffset
		{
			get { return new Vector2(0f, 0f); }
		}

		/// <summary>No material asset ships to set a tiling, so the main texture has none: scale (1, 1).</summary>
		public Vector2 mainTextureScale
		{
			get { return new Vector2(1f, 1f); }
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		Color GetColor(string name)
		{
			Color value;
			// An unset colour answers white, the default the shaders give their colour properties.
			return colors.TryGetValue(name, out value) ? value : new Color(1f, 1f, 1f, 1f);
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		Texture GetTexture(string name)
		{
			Texture value;
			return textures.TryGetValue(name, out value) ? value : null;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

		/// <summary>The shader of that name; the game's shaders ship with the build, so each name answers one shader object.</summary>
		public static Shader Find(string name)
		{
			lock (shaders)
			{
				Shader shader;
				if (!shaders.TryGetValue(name, out shader))
				{
					shader = new Shader();
					shader.name = name;
					shaders[name] = shader;
				}
				return shader;
			}
		}

		public static void SetGlobalColor(string name, Color value)
		{
			lock (globalColors)
				globalColors[name] = value;
		}
	}
}
