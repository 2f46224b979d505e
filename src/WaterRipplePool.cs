/*
 * Keeps a fixed ring of ripple objects made in Awake and reuses them in order. When all are in
 * use, the oldest is moved to the new spot.
 */
using UnityEngine;

public class WaterRipplePool : MonoBehaviour
{
    public static WaterRipplePool instance;

    public GameObject ripplePrefab;
    public int numRipples;
    private int rippleIndex;
    private GameObject[] ripplePool;

    private void Awake()
    {
        instance = this;

        GameObject parentRippleGO = new GameObject();
        parentRippleGO.name = "Ripple_Pool";
        // numRipples must be above zero, or CreateRipple indexes an empty array.
        ripplePool = new GameObject[numRipples];
        for (int i = 0; i < numRipples; ++i)
        {
            ripplePool[i] = Instantiate(ripplePrefab, Vector3.zero, Quaternion.identity);
            ripplePool[i].gameObject.transform.parent = parentRippleGO.transform;
        }
    }

    public void CreateRipple(Vector3 pos)
    {
        ripplePool[rippleIndex].transform.position = pos;
        ripplePool[rippleIndex].SetActive(true);
        // Wraps around. With 3 ripples, the slots used run 0, 1, 2, 0, and so on.
        rippleIndex++;
        if (rippleIndex == ripplePool.Length)
        {
            rippleIndex = 0;
        }
    }
}
