/*
 * Creates water splashes when vehicle or driver colliders enter the trigger. Each splash places a
 * pooled ripple and an effect at the water surface height and plays a splash sound. Splashes are
 * spaced at least 0.1 s apart.
 */
using UnityEngine;

public class WaterZone : MonoBehaviour
{
    public Transform surfacePoint;
    private int driverLayer;
    private int vehicleLayer;
    private float nextSplash = 0;
    private float splashDelay = 0.1f;
    private float surfaceYOffset = 0.05f;

    private void Awake()
    {
        driverLayer = LayerMask.NameToLayer("Driver");
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        // Raises the surface point by 0.05 once, so ripples and effects sit just above the water.
        surfacePoint.Translate(Vector3.up * surfaceYOffset);
    }

    private void OnTriggerEnter(Collider other)
    {
        int otherLayer = other.gameObject.layer;
        if (otherLayer == vehicleLayer || otherLayer == driverLayer)
        {
            // Splashes are throttled by nextSplash, which each CreateSplash call sets to 0.1 s
            // later.
            if (Time.time > nextSplash)
            {
                CreateSplash(other.transform);
            }
        }
    }

    public void CreateSplash(Transform source)
    {
        Vector3 pos = source.position;
        // Only the source's height is replaced by the surface height, so the splash appears where
        // the object crossed the water.
        pos.y = surfacePoint.position.y;
        surfacePoint.position = new Vector3(0, surfacePoint.position.y, 0);
        WaterRipplePool.instance.CreateRipple(pos);

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterSplash, true, false, source);
        FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, pos, Quaternion.identity);

        nextSplash = Time.time + splashDelay;

    }

    public void CreateSplash(Vector3 point)
    {
        Vector3 pos = point;
        pos.y = surfacePoint.position.y;
        // The surface point is moved under the hit point, so the splash sound, which plays at
        // surfacePoint, comes from the splash.
        surfacePoint.position = new Vector3(point.x, surfacePoint.position.y, point.z);
        WaterRipplePool.instance.CreateRipple(pos);

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterSplash, true, false, surfacePoint);
        FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, pos, Quaternion.identity);

        nextSplash = Time.time + splashDelay;

    }
}
