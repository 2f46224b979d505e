/*
 * Singleton list of DriverInfo assets, loaded from Resources on first access. OnEnable writes each
 * entry's array position into its index, and OnDestroy clears the cache so the next access reloads
 * it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DriverInfoSet")]
public class DriverInfoSet : ScriptableObject
{
    static DriverInfoSet _instance;
    public static DriverInfoSet instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<DriverInfoSet>(Global.ResourceRoot + "/DriverSet");
            }

            return _instance;
        }
    }

    [Tooltip("The order of this array is important, and defines the corresponding driver index. (This is used by the saved game.)")]
    public DriverInfo[] data;

    void OnEnable()
    {
        if (data == null)
            return;

        // Every entry must be non-null, since its index is set directly.
        for (int i = 0; i < data.Length; i++)
            data[i].index = i;
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }
}
