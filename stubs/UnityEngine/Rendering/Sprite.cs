// Stand-in for the Unity engine: Sprite (a rectangle of a texture) and UnityEngine.Sprites.DataUtility (its UVs and padding).
using System;

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		// For placeholders made by reflection (a missing sprite asset): an empty rectangle of no texture.
		Sprite()
		{
			pixelsPerUnit = 100f;
		}

		/// <summary>pivot is given relative to the rectangle (0..1), as in Unity; the sprite keeps it in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}
	}
}

namespace UnityEngine.Sprites
{
	public sealed class DataUtility
	{
		/// <summary>The sprite's rectangle in UV space of its texture: (xMin, yMin, xMax, yMax).</summary>
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			Texture2D tex = sprite.texture;
			if (tex == null || tex.width == 0 || tex.height == 0)
				return new Vector4(0f, 0f, 1f, 1f);
			Rect r = sprite.rect;
			return new Vector4(r.xMin / tex.width, r.yMin / tex.height, r.xMax / tex.width, r.yMax / tex.height);
		}

		/// <summary>Transparent border trimmed from the sprite (left, bottom, right, top): sprites made here are never trimmed.</summary>
		public static Vector4 GetPadding(Sprite sprite)
		{
			return new Vector4(0f, 0f, 0f, 0f);
		}
	}
}
