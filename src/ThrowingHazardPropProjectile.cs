/*
 * A pooled projectile that faces along its velocity, returns itself to its pool after five
 * seconds, and bursts on contact with layers in burstMask. A vehicle hit may push the vehicle and
 * spawns burst FX carrying the vehicle's velocity. Small destructible props are destroyed, and
 * every burst returns the projectile to the pool. The thrower must set pool before the projectile
 * runs.
 */
using UnityEngine;
using System;

public class ThrowingHazardPropProjectile : MonoBehaviour
{

    public LayerMask burstMask;
    int vehicleLayer;
    int destructibleSmallLayer;
    public float hitForce;

    Rigidbody rBody;

    float startTime;
    float disablingTime;
    [NonSerialized]
    public ObjectPool pool;
   

    void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        rBody = GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        startTime = Time.time;
    }

    void Update()
    {
        transform.forward = rBody.velocity.normalized;
        // Timed from OnEnable in scaled time, so slow motion stretches the lifetime.
        if (Time.time - startTime > 5)
        {
            pool.ReleaseObject(this.gameObject);
        }
    }
    void OnTriggerEnter(Collider col)
    {
        int colLayer = col.gameObject.layer;
        // Tests the collider's layer bit in the mask. Layer 8, for example, has the bit value 256.
        if((burstMask & (1<< colLayer))==0)
        {
            return;
        }

        if(colLayer == vehicleLayer)
        {
            Rigidbody body = col.GetComponentInParent<Rigidbody>();
            // Pushes only when the player vehicle would not survive the hit. The force goes to the
            // rigidbody found above the struck collider.
            if(!GameManager.instance.playerVehicle.CouldSurviveHit())
            {
                body.AddForce(rBody.velocity.normalized * hitForce, ForceMode.Impulse);
            }
            
            Vector3 vehicleVelocity = body.velocity;
            // The x velocity is multiplied by five and y is raised to at least 5. For example, (2,
            // -3, 10) becomes (10, 5, 10).
            vehicleVelocity = new Vector3(vehicleVelocity.x * 5, Mathf.Max(vehicleVelocity.y,5), vehicleVelocity.z);
            FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity, vehicleVelocity);
        }
        else
        {
            if(colLayer == destructibleSmallLayer)
            {
                DestructibleProp prop = col.GetComponent<DestructibleProp>();
                if(prop)
                {
                    prop.Destruct(GetComponent<Collider>(), false);
                }
            }
            FXManager.instance.CreateFX(FXManager.FXType.SnowballBurst, transform.position, Quaternion.identity);
        }
        pool.ReleaseObject(this.gameObject);
    }
}
