/*
 * A UI Image that draws its sprite as a single quad carrying signed-distance-field edge values in
 * the second texture-coordinate channel, for a material's shader to read. Without a sprite it
 * falls back to the base Image mesh. Otherwise it takes the quad corners from GetDrawingDimensions
 * and compares the sprite's unpadded pixel diagonal with the quad's on-screen diagonal. From that
 * ratio it derives a band around the 0.5 threshold that widens as the sprite is drawn smaller.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class SdfImage : Image {
	static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
	static readonly Vector3 s_DefaultNormal = Vector3.back;

	/// <summary>
	/// Softness scales the band by the sprite-to-screen ratio; aaMax caps the half-width so edge ±
	/// roughness stays within 0.01..0.99.
	/// </summary>
	const float softness = 0.125f;
	const float edge = 0.5f;
	const float aaMax = 0.49f;
	/// <summary>
	/// Multiplies the on-screen size, so values above 1 narrow the band.
	/// </summary>
	public float antiAliasScale = 1.0f;

	protected override void OnPopulateMesh(VertexHelper vh) {

		// Default behavior
		if (overrideSprite == null) {
			base.OnPopulateMesh(vh);
			return;
		}

		// Vertex UVs
		Vector4 drawingDimensions = GetDrawingDimensions(preserveAspect);
		Vector4 v = DataUtility.GetOuterUV(overrideSprite);

		Vector2 spriteSize = overrideSprite.rect.size;
		Vector4 padding = DataUtility.GetPadding(overrideSprite);
		spriteSize.x -= (padding.x + padding.z);
		spriteSize.y -= (padding.y + padding.w);
		float magnitude = spriteSize.magnitude;

		float magnitudeUi = new Vector3(drawingDimensions.z - drawingDimensions.x, drawingDimensions.w - drawingDimensions.y).magnitude * canvas.scaleFactor * antiAliasScale;
		// A 100x100 sprite (diagonal ≈141) drawn 50x50 at scale 1 (≈70.7) gives 0.125*141/70.7 =
		// 0.25, so uv2 = (0.25, 0.75); drawn 200x200 it gives 0.0625.
		float roughness = Mathf.Min(aaMax, (softness * magnitude) / magnitudeUi);

		Vector2 uv2 = new UnityEngine.Vector2(edge - roughness, edge + roughness);

		Color32 color32 = color;


		// Adjust
		vh.Clear();
		// Corners run bottom-left, top-left, top-right, bottom-right, and triangles 0-1-2 and
		// 2-3-0 cover the quad.
		vh.AddVert(new Vector3(drawingDimensions.x, drawingDimensions.y), color32, new Vector2(v.x, v.y), uv2, s_DefaultNormal, s_DefaultTangent);
		vh.AddVert(new Vector3(drawingDimensions.x, drawingDimensions.w), color32, new Vector2(v.x, v.w), uv2, s_DefaultNormal, s_DefaultTangent);
		vh.AddVert(new Vector3(drawingDimensions.z, drawingDimensions.w), color32, new Vector2(v.z, v.w), uv2, s_DefaultNormal, s_DefaultTangent);
		vh.AddVert(new Vector3(drawingDimensions.z, drawingDimensions.y), color32, new Vector2(v.z, v.y), uv2, s_DefaultNormal, s_DefaultTangent);
		vh.AddTriangle(0, 1, 2);
		vh.AddTriangle(2, 3, 0);
	}

	/// <summary>
	/// Returns min x, min y, max x, max y in local space: the pixel-adjusted rect, first fitted to
	/// the sprite's aspect ratio when requested, then inset by the sprite's padding fractions.
	/// </summary>
	private Vector4 GetDrawingDimensions(bool shouldPreserveAspect) {
		var padding = overrideSprite == null ? Vector4.zero : DataUtility.GetPadding(overrideSprite);
		var size = overrideSprite == null ? Vector2.zero : new Vector2(overrideSprite.rect.width, overrideSprite.rect.height);

		var r = GetPixelAdjustedRect();

		int spriteW = Mathf.RoundToInt(size.x);
		int spriteH = Mathf.RoundToInt(size.y);

		// Padding as fractions of the sprite size: a 100-wide sprite with 10 px of left padding
		// gives x = 0.1.
		var v = new Vector4(
			padding.x / spriteW,
			padding.y / spriteH,
			(spriteW - padding.z) / spriteW,
			(spriteH - padding.w) / spriteH);

		if (shouldPreserveAspect && size.sqrMagnitude > 0.0f) {
			var spriteRatio = size.x / size.y;
			var rectRatio = r.width / r.height;

			// A relatively wider sprite keeps the rect width and shrinks the height, shifted by
			// the pivot; a 2:1 sprite in a 100x100 rect becomes 100x50, moved up 25 with pivot y
			// 0.5.
			if (spriteRatio > rectRatio) {
				var oldHeight = r.height;
				r.height = r.width * (1.0f / spriteRatio);
				r.y += (oldHeight - r.height) * rectTransform.pivot.y;
			} else {
				var oldWidth = r.width;
				r.width = r.height * spriteRatio;
				r.x += (oldWidth - r.width) * rectTransform.pivot.x;
			}
		}

		// this is now setting the vertices
		v = new Vector4(
			r.x + r.width * v.x,
			r.y + r.height * v.y,
			r.x + r.width * v.z,
			r.y + r.height * v.w
		);

		return v;
	}
}
