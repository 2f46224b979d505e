/*
 * Keeps one lazily created DebugGraph component: GetInstance builds a GameObject, and AddComponent
 * runs Awake at once, so the static instance is set before it is returned.
 */
using UnityEngine;

public class DebugGraph : MonoBehaviour
{

    static DebugGraph instance;
    static Material lineMaterial;

    Vector2 pos = new Vector2(-0.5f, -0.5f);
    Vector2 size = Vector2.one;
    public float shadowOffset = 1.0f;
    public float SHADE_SCALE = 5.0f;

    public static DebugGraph GetInstance()
    {
        if (!instance)
        {
            var go = new GameObject("DebugGraph");
            go.AddComponent<DebugGraph>();
        }

        return instance;
    }

    public void AddData(float sample, int dataSet = 0) { }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Checked so that destroying a second copy doesn't null the live instance.
        if (instance == this)
        {
            instance = null;
        }
    }

}
