using UnityEngine;

/// <summary>
/// A vertex colour filter asset (Resources "Common/VertexFilters"): the hue, saturation and value
/// range it takes and how it changes those colours.
/// </summary>
[CreateAssetMenu(fileName = "NewFilter")]
public class VertexFilterSettings : ScriptableObject
{
	[Tooltip("Hue range, 0 to 1. A minimum above the maximum wraps round through red.")]
	public float hueMin = 0f;
	public float hueMax = 1f;
	public float saturationMin = 0f;
	public float saturationMax = 1f;
	public float valueMin = 0f;
	public float valueMax = 1f;

	[Tooltip("Added to the hue, wrapping round.")]
	public float hueShift = 0f;
	public float saturationScale = 1f;
	public float valueScale = 1f;

	public bool Matches(float h, float s, float v)
	{
		bool hueMatches = hueMin <= hueMax ? (h >= hueMin && h <= hueMax) : (h >= hueMin || h <= hueMax);
		return hueMatches && s >= saturationMin && s <= saturationMax && v >= valueMin && v <= valueMax;
	}

	public void ApplyHSV(ref float h, ref float s, ref float v)
	{
		h = Mathf.Repeat(h + hueShift, 1f);
		s = Mathf.Clamp01(s * saturationScale);
		v = Mathf.Clamp01(v * valueScale);
	}
}
