using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles an item on and off.
/// </summary>
public class Flash : MonoBehaviour
{
    public float timePeriod = 0.25f;
    public List<GameObject> items;

    private float timer;

    private void Start()
    {
        // A random start phase in [0, timePeriod) keeps several flashers from blinking in step.
        timer = (float)new System.Random().NextDouble() * timePeriod;
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= timePeriod)
        {
            // Subtracting the period rather than zeroing keeps the leftover time, so the rhythm
            // does not drift with frame rate.
            timer -= timePeriod;
            for (int i = 0; i < items.Count; ++i)
            {
                GameObject item = items[i];
                // Each item flips its own state, so items that start in opposite states alternate.
                item.SetActive(!item.activeSelf);
            }
        }
    }
}
