/*
 * Loads the theme set asset from Resources under Global.ResourceRoot on first read and caches it.
 * If the load finds nothing, the cache stays null and the next read tries again. Destroying the
 * cached asset clears the cache.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ThemeSet")]
public class ThemeInfoSet : ScriptableObject
{
	private static ThemeInfoSet _instance;

	[Tooltip("The order of this array is usually important, and defines the corresponding object index. (eg. May be used by the saved game.)")]
	public ThemeInfo[] data;

	public static ThemeInfoSet instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load<ThemeInfoSet>(Global.ResourceRoot + "/ThemeSet");
			}
			return _instance;
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
