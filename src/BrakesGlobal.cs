using UnityEngine;

/// <summary>
/// The game's Global: the object kept across scenes, made once at start with the managers and
/// services that live on it.
/// </summary>
public class BrakesGlobal : Global
{
	/// <summary>
	/// Splash calls this before the first theme is chosen; later calls (PlayableManager) find the
	/// object already made and do nothing.
	/// </summary>
	public static void Create()
	{
		if (instance != null)
			return;

		new GameObject("Global").AddComponent<BrakesGlobal>();

		ThemeInfo.GetRandomThemeRange = BrakesThemeInfo.GetRandomThemeRange;
		ThemeInfo.OverrideThemeIndex = BrakesThemeInfo.OverrideThemeIndex;

		Gamepad.Create();
		GameCenter_GPGSManager.Create();
		DraranorCompassWrapper.Setup();
	}
}
