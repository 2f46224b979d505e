/*
 * A single mounted gun that the LightMachineGuns manager drives through Enable, Fire and Disable.
 * The first Enable looks up the manager, the line renderer and the casing direction, so it must
 * run before Fire. Fire raycasts along the barrel and applies the hit to props, traffic or water.
 * It then draws the tracer, plays the muzzle flash and sound, and throws a pooled casing. Update
 * fades the flash and tracer over fireEffectsDuration, after which ScaleFX hides them.
 */
using UnityEngine;

public class MachineGun : MonoBehaviour
{
    LightMachineGuns manager;

    Transform firePoint;
    AudioSource audioSource;
    Animator animator;
    Rigidbody carBody;
    LineRenderer bulletTrail;

    int destructibleTriggerLayer;
    int destructibleSmallLayer;
    int trafficLayer;
    int waterLayer;

    int enableHash;
    int fireHash;
    int disableHash;

    float effectFadeTimer;
    Vector3 flashScale;
    Vector3 firePointCurrent;
    Vector3 bulletEndPoint;
    Vector3 ejectDirection;

    void Awake()
    {
        firePoint = transform.Find("Barrel/Fire_Point");
        audioSource = GetComponentInChildren<AudioSource>();
        animator = GetComponent<Animator>();

        trafficLayer = LayerMask.NameToLayer("Vehicle_Traffic");
        destructibleTriggerLayer = LayerMask.NameToLayer("DestructibleTrigger");
        destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        waterLayer = LayerMask.NameToLayer("Water");

        enableHash = Animator.StringToHash("Enable");
        fireHash = Animator.StringToHash("Fire");
        disableHash = Animator.StringToHash("Disable");
    }

    public void Enable()
    {
        if (manager == null)
        {
            // This setup runs lazily on the first Enable, once the gun is already parented under
            // the manager.
            manager = GetComponentInParent<LightMachineGuns>();
            GetComponent<AE_DisableObject>().theObject = manager.baseObject;
            bulletTrail = GetComponentInParent<LineRenderer>();
            // Casing direction comes from the gun's position relative to the manager, doubled,
            // plus up, with z dropped. For example, local (0.5, 0.3, 1) becomes (1, 1.6, 0).
            ejectDirection = manager.transform.InverseTransformPoint(transform.position) * 2.0f + Vector3.up;
            ejectDirection.z = 0.0f;
        }
        animator.SetTrigger(enableHash);
    }

    public void Fire()
    {
        RaycastHit hit;

        // Only colliders on bulletTravelMask within fireRange are hit, and only the nearest one.
        if (Physics.Raycast(firePoint.position, firePoint.forward, out hit, manager.fireRange, manager.bulletTravelMask))
        {
            int hitLayer = hit.collider.gameObject.layer;
            if (hitLayer == destructibleTriggerLayer || hitLayer == destructibleSmallLayer)
            {
                DestructibleProp prop = hit.collider.gameObject.GetComponent<DestructibleProp>();
                if (prop != null) prop.Shot((hit.point - firePoint.position).normalized, 2.0f);
            }

            else if (hitLayer == trafficLayer)
            {
                ExplosionTrigger et = hit.collider.GetComponent<ExplosionTrigger>();
                if (et) et.Explode();
            }

            // This check is separate from the chain above, so a hit gets exactly one impact
            // effect: a water splash on the water layer, otherwise dust plus a spark.
            if (hitLayer == waterLayer)
            {
                FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, hit.point, Quaternion.identity);
                hit.collider.GetComponentInChildren<WaterZone>().CreateSplash(hit.point);
            }
            else
            {
                // The dust is placed one unit back along the barrel from the hit point.
                FXManager.instance.CreateFX(
                    FXManager.FXType.SmallDustImpact,
                    hit.point - firePoint.forward,
                    Quaternion.LookRotation(-firePoint.up, -firePoint.forward)
                );
                FXManager.instance.CreateFX(FXManager.FXType.Spark, hit.point, Quaternion.LookRotation(-firePoint.forward));
            }

            bulletEndPoint = hit.point;
        }
        else
        {
            // On a miss, the tracer ends at full range straight along the barrel.
            bulletEndPoint = firePoint.position + firePoint.forward * manager.fireRange;
        }

        bulletTrail.SetPosition(0, firePoint.position);
        bulletTrail.SetPosition(1, bulletEndPoint);
        bulletTrail.enabled = true;

        animator.SetTrigger(fireHash);
        InitFX();
        EjectCasing();
    }

    void InitFX()
    {
        // The flash gets a random uniform size from 3 to 5 and is stretched 1.5x along z. A random
        // roll makes each shot look different.
        flashScale = Vector3.one * Random.Range(3.0f, 5.0f);
        flashScale.z *= 1.5f;
        firePoint.localScale = flashScale;
        firePoint.Rotate(0, 0, Random.value * 360);
        firePoint.gameObject.SetActive(true);

        // Rewinding the clip restarts the shot sound even if it is still playing from the previous
        // shot.
        audioSource.time = 0.0f;
        if (!audioSource.isPlaying) audioSource.Play();

        // The tracer start is captured here; ScaleFX moves it toward the end point.
        firePointCurrent = firePoint.position;
        effectFadeTimer = 0.0f;
    }

    void EjectCasing()
    {
        GameObject casing = manager.casingPool.GetObject(0);
        casing.SetActive(true);
        casing.transform.position = transform.position + transform.up * 0.2f;
        casing.transform.rotation = transform.rotation;
        casing.GetComponent<TimedDisableOnEnable>().pool = manager.casingPool;

        Rigidbody rb = casing.GetComponent<Rigidbody>();
        // Half of the vehicle body's velocity is added so casings travel along with the moving
        // car.
        rb.AddForce(ejectDirection + GetComponentInParent<Rigidbody>().velocity / 2.0f);
        rb.AddTorque(5000.0f, 0.0f, 0.0f);
    }

    void Update()
    {
        if (effectFadeTimer < manager.fireEffectsDuration)
        {
            effectFadeTimer += Time.deltaTime;
            // The timer is converted to a 0–1 fraction, e.g. 0.05 s into a 0.1 s duration gives
            // 0.5.
            ScaleFX(effectFadeTimer * 1.0f / manager.fireEffectsDuration);
        }
    }

    void ScaleFX(float effectFadeCurrent)
    {
        if (effectFadeCurrent >= 1.0f)
        {
            firePoint.gameObject.SetActive(false);
            bulletTrail.enabled = false;
        }
        else
        {
            bulletTrail.SetPosition(0, firePointCurrent);
            // Each step lerps from the already-moved start, so the tracer tail closes on the end
            // point faster than linearly. At 0.5 it covers half of the remaining gap.
            firePointCurrent = Vector3.Lerp(firePointCurrent, bulletEndPoint, effectFadeCurrent);

            firePoint.localScale = Vector3.Lerp(flashScale, Vector3.zero, effectFadeCurrent);
        }
    }

    public void Disable()
    {
        animator.SetTrigger(disableHash);
        firePoint.gameObject.SetActive(false);
        bulletTrail.enabled = false;
    }
}
