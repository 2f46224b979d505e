/*
 * Holds one theme's fog, lighting, sky, environment assets, effect overrides and state flags, and
 * keeps the current theme for the whole program. The current theme is chosen on first read. It is
 * the overridden or saved preference if that index is valid in ThemeInfoSet.instance.data, and
 * otherwise a random pick that the two static delegates can widen and remap.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class FXOverride
{
	public FXManager.FXType type;
	public GameObject effect = null;
}

[CreateAssetMenu(fileName = "NewTheme")]
public class ThemeInfo : ScriptableObject
{
	/// <summary>
	/// Returns the exclusive upper bound for random picks; while it is unset the pick is always 0.
	/// </summary>
	public static Func<int>	GetRandomThemeRange = null;
	public static Func<int,int> OverrideThemeIndex = null;

	private static ThemeInfo _current = null;

	public string themeUIname   = "";
	public Sprite themeIcon;
	public Color themeIconBGColor = Color.blue;

	[Tooltip("A space separated list of state flag names.")]
	public string[] stateFlags = new string[0];

	public Color fogColor = new Color(0.2784314f, 0.43529412f, 0.2509804f);
	public float fogStart = 75.0f;
	public float fogEnd = 350.0f;
	public string envScene = "Skybox";

	[Tooltip("This will override the sky gradient in the environment scene.")]
	public Material envSky = null;
	public Color envFogColor = new Color(0.2509804f, 0.43529412f, 0.33333334f);
	public float envFogStart = -37.72f;
	public float envFogEnd = 403.33f;
	public float slowTimeIntensityScale = 1f;
	public Vector3 lightRotation = new Vector3(-26.72953f, -63.81067f, 56.5094f);
	public Color lightColor = Color.white;
	public float lightIntensity = 1.03f;

	public GameObject[] envTrees = null;
	public Texture2D[] envSplats = null;

	/// <summary>
	/// Any value of 0 or more takes the place of the saved preference.
	/// </summary>
	public static int themeOverride = -1;

	public static ThemeInfo current
	{
		get
		{
			EnsureInit();
			return _current;
		}
	}

	public static int currentIndex
	{
		get;
		private set;
	}

	public static void EnsureInit()
	{
		if (_current != null)
			// We're ready to go.
			return;
		// Set theme.
		int itheme = GetThemePreference();
		// With nothing saved, PlayerPrefs yields 0, so theme 0 is used whenever the set is
		// non-empty.
		if (itheme >= 0 && itheme < ThemeInfoSet.instance.data.Length)
		{
			SetTheme(itheme);
		}
		else
		{
			SetRandomTheme();
		}
	}

	public static int GetThemePreference()
	{
		if (themeOverride < 0)
			return PlayerPrefs.GetInt("ThemeIndex", 0);
		return themeOverride;
	}

	/// <summary>
	/// Only stores the index for later EnsureInit calls; it leaves an already chosen theme
	/// unchanged.
	/// </summary>
	public static void SetThemePreference(int index)
	{
		PlayerPrefs.SetInt("ThemeIndex", index);
	}

	/// <summary>
	/// The index must be valid for ThemeInfoSet.instance.data; nothing here checks it.
	/// </summary>
	public static void SetTheme(int index)
	{
		currentIndex = index;
		_current = ThemeInfoSet.instance.data[index];
	}

	public static void SetRandomTheme()
	{
		var index = UnityEngine.Random.Range(0, GetRandomThemeRange != null ? GetRandomThemeRange() : 1);

		// With GetRandomThemeRange returning 4 the roll is 0 to 3, which OverrideThemeIndex may
		// then map to another index.
		if (OverrideThemeIndex != null) index = OverrideThemeIndex(index);

		SetTheme(index);
	}

	public GameObject[] environmentTemplateTree = null;
	public Texture2D[] environmentTemplateSplat = null;

	public FXOverride[] fxOverrides = null;

	public Material wheelTrail = null;
	public GameObject wheelGroundFX;
	public GameObject wheelWaterFX;

	public void LoadEnvScene()
	{
		// LoadScene without a mode replaces all open scenes with the named one.
		SceneManager.LoadScene(envScene);
	}

	public string ambienceSound;

	public bool GetState(string stateName)
	{
		foreach (string stateFlag in stateFlags)
		{
			// Exact, case-sensitive match.
			if (stateFlag.Equals(stateName))
				return true;
		}
		return false;
	}

	public Color ambientSkyColor;
	public Color ambientEquatorColor;
	public Color ambientGroundColor;

	public bool overrideLighting = false;

	/// <summary>
	/// Copies the three ambient colours; overrideLighting is not consulted here.
	/// </summary>
	public void ApplyAmbientLightSettings()
	{
		RenderSettings.ambientSkyColor = ambientSkyColor;
		RenderSettings.ambientEquatorColor = ambientEquatorColor;
		RenderSettings.ambientGroundColor = ambientGroundColor;
	}
}
