using UnityEngine;

/// <summary>
/// The game's theme rules behind ThemeInfo's hooks: which themes the random pick and the theme menu
/// offer, and the theme a season puts in place of a regular one.
/// </summary>
public static class BrakesThemeInfo
{
	/// <summary>
	/// Themes 0 to 5 are the regular ones. The later ones (Halloween 6, Christmas 7, ...) come
	/// with a vehicle (GameManager.GetThemeOverrideForVehicle) or a season.
	/// </summary>
	const int REGULAR_THEME_COUNT = 6;
	/// <summary>
	/// The theme with the Christmas music and present pickups (AudioManager, PickupPool).
	/// </summary>
	const int CHRISTMAS_THEME = 7;
	/// <summary>
	/// The snowy regular theme, which the Christmas theme replaces while Christmas is on.
	/// </summary>
	const int SNOW_THEME = 2;

	public static int GetRandomThemeRange()
	{
		return Mathf.Min(REGULAR_THEME_COUNT, ThemeInfoSet.instance.data.Length);
	}

	/// <summary>
	/// -1 (random) and every other index pass through unchanged.
	/// </summary>
	public static int OverrideThemeIndex(int index)
	{
		if (index == SNOW_THEME && Seasons.Christmas.active && CHRISTMAS_THEME < ThemeInfoSet.instance.data.Length)
		{
			return CHRISTMAS_THEME;
		}
		return index;
	}
}
