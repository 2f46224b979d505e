/*
 * Restarts every tween on the listed targets from the beginning whenever anything collides with or
 * enters this object, at most once per cooldown seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TweenTrigger : MonoBehaviour
{
    List<BaseTween> tweens;
    public Transform[] tweenTargets;

    public float cooldown;
    float lastFireTime;

    void Awake()
    {
        tweens = new List<BaseTween>();
        foreach (var tweenTarget in tweenTargets) {
            tweens.AddRange(tweenTarget.GetComponents<BaseTween>());
        }
    }

    void OnCollisionEnter(Collision other)
    {
        Fire();
    }

    void OnTriggerEnter(Collider other)
    {
        Fire();
    }

    void Fire()
    {
        // lastFireTime starts at 0, so with cooldown 2 nothing fires during the first 2 seconds;
        // after a fire at time 10, the next is allowed at 12.
        if (Time.time < lastFireTime + cooldown)
            return;

        lastFireTime = Time.time;

        foreach (var tween in tweens) {
            tween.ResetAndPlay();
        }
    }
}
