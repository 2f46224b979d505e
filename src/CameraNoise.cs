/*
 * Bobs the camera's local position with Perlin noise sampled along time. Each enabled axis is set
 * to scale times noise, replacing rather than adding to any offset on that axis. CameraManager
 * disables this while the vehicle is airborne.
 */
using UnityEngine;

public class CameraNoise : MonoBehaviour
{
    public bool horizontalNoise = false;
    public bool verticalNoise = true;
    public float heightScale = 1f;
    public float widthScale = 1f;
    public float yfrequency = 1f;
    public float xfrequency = 1f;

    Transform xForm;
    void Awake()
    {
        xForm = transform;
    }
    void Update()
    {
        float heightDelta = heightScale * Mathf.PerlinNoise(Time.time * yfrequency, 0);
        float widthDelta = widthScale * Mathf.PerlinNoise(Time.time * xfrequency, 0);
        Vector3 localPosition = xForm.localPosition;
        if (verticalNoise)
            localPosition.y = heightDelta;

        if (horizontalNoise)
            localPosition.x = widthDelta;

        xForm.localPosition = localPosition;
    }
}
