/*
 * Instantiates the current theme's prefab, loaded from Resources by path, either on enable or when
 * Spawn is called. It can be limited to a single spawn.
 */
using UnityEngine;

public class ThemeSpawnObject: ThemeSelectObject
{
    public ThemeSelectString themeLoadPaths;
    public bool spawnOnEnable = false;
    public bool spawnOnce = false;
    private bool spawned = false;
    public Transform spawnParent;

    void OnEnable()
    {
        if (spawnOnEnable)
        {
            Spawn();
        }
    }
    public void Spawn()
    {
        if (spawnOnce && spawned)
        {
            return;
        }
        // The load path is Global.ResourceRoot, then a slash, then the theme's string.
        Transform xform = Instantiate(Resources.Load<GameObject>(Global.ResourceRoot + "/" + themeLoadPaths.result)).transform;
        if (spawnParent)
        {
            // With a parent set, the instance sits at the parent's origin. Otherwise it takes this
            // object's world position.
            xform.parent = spawnParent;
            xform.localPosition = Vector3.zero;
        }
        else
        {
            xform.position = transform.position;
        }
        spawned = true;
    }
}
