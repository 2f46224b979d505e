/*
 * Holds per-camera-state tuning values, with separate distance, field of view and height values
 * for portrait and landscape orientation.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CameraSettings
{
    public CameraManager.CameraState state;
    public bool doTrack = true;
    public float portraitDistance = 8f;
    public float landscapeDistance = 8f;
    public float portraitFOV = 90f;
    public float landscapeFOV = 70f;
    public float portraitHeight = 10f;
    public float landscapeHeight = 8f;
    public float heightDamping = 3f;
    public float rotationDamping = 3f;
    public float horizontalRate = 0.5f;
}
