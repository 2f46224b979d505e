/*
 * Spawns a particle effect and a sound when this rigidbody hits ground or destructible layers hard
 * enough. It also records the effect with the replay manager and makes the parent driver wince. A
 * cooldown of maxRate seconds limits how often it fires.
 */
using UnityEngine;

public class ImpactEffect : MonoBehaviour {

    public FXManager.FXType fxType;

    public AudioManager.SoundType soundType;

    /// <summary>
    /// Minimum relative collision speed needed to trigger the effect.
    /// </summary>
    public float impactMagnitude = 1;

    public bool inheritVelocity;
    /// <summary>
    /// Multiplier on this body's velocity when inheritVelocity passes it to the particles.
    /// </summary>
    public float inheritVelocityScale = 1;

    /// <summary>
    /// Selects whether the effect's down axis or its up axis is aligned with the contact normal.
    /// </summary>
    public bool inverseNormal;

    /// <summary>
    /// Cooldown in seconds between emissions, 0.25 by default.
    /// </summary>
    public float maxRate = .25f;

    private float nextEmitTime;

    private Rigidbody rBody;

    /// <summary>
    /// May be null; the wince is skipped when no Driver is found above this object.
    /// </summary>
    private Driver parentDriver;

    void Awake(){
        
        parentDriver = GetComponentInParent<Driver>();

        // Layer indices are looked up once here, so collisions only compare integers.
        groundLayer = LayerMask.NameToLayer("Ground");
        destuctibleLayer = LayerMask.NameToLayer("Destructible");
        destuctibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");

        rBody = GetComponent<Rigidbody>();

    }

    int groundLayer, destuctibleLayer, destuctibleSmallLayer;

    void OnCollisionEnter(Collision collision) {

        int collidedLayer = collision.gameObject.layer;

        if (collidedLayer == groundLayer || collidedLayer == destuctibleLayer || collidedLayer == destuctibleSmallLayer) {
        
            if (Time.time > nextEmitTime){

                if (collision.relativeVelocity.magnitude > impactMagnitude){

                    // Only the first contact point is used for the effect's position and rotation.
                    ContactPoint contact = collision.contacts[0];

                    Quaternion rot;

                    if (inverseNormal){
                        rot = Quaternion.FromToRotation(Vector3.down, contact.normal);
                    }
                    else {
                        rot = Quaternion.FromToRotation(Vector3.up, contact.normal);
                    }

                    if (fxType != FXManager.FXType.None){

                        ParticleSystem ps = FXManager.instance.CreateFX(fxType, contact.point, rot);

                        if (inheritVelocity){

                            Vector3 v = rBody.velocity * inheritVelocityScale;

                            FXManager.instance.ApplyInheritedVelocityToParticleSystem(ps, v);

                            // Passes the same effect, placement and velocity to the replay manager
                            // that were used live.
                            BrakesReplayManager.SpawnFx(fxType, contact.point, rot, v);

                        }
                        else{
                        
                            BrakesReplayManager.SpawnFx(fxType, contact.point, rot);
                        
                        }

                    }

                    if (soundType != AudioManager.SoundType.None){
                        AudioManager.instance.PlaySoundEffect(soundType, true, false, transform);
                    }

                

                    // For example, a hit at time 10.0 with maxRate 0.25 blocks the next effect
                    // until after 10.25.
                    nextEmitTime = Time.time + maxRate;

                    if (parentDriver != null){
                        parentDriver.ChangeExpression(Driver.FaceExpression.Wince);
                    }

                }
            }

        }

    }

}
