using UnityEngine;
using UnityEngine.UI; // for accessing UI Stuffs

public class ImageColourCycle : MonoBehaviour
{
    public Color colorStart = Color.red;
    public Color colorEnd = Color.green;
    public float duration = 1.0F;

    // declare reference variable
    private Image image;

    void Awake()
    {
        // get a reference to the Image component attached to this GameObject
        image = GetComponent<Image>();
    }

    void Update()
    {
        // PingPong with unscaled time sweeps t from 0 to 1 and back every 2 x duration seconds,
        // even while paused. A duration of 0 gives a division by zero.
        float t = Mathf.PingPong(Time.unscaledTime, duration) / duration;
        image.color = Color.Lerp(colorStart, colorEnd, t);
    }
}
