using System;
using UnityEngine;

/// <summary>
/// Turns off the non-trigger colliders while prop collisions are off, and puts them back when the
/// component is disabled.
/// </summary>
public class DisableCollidersOnShieldActive : MonoBehaviour
{
    Collider[] colliders;
    bool collidersDisabled;

    void OnEnable()
    {
        if (GameManager.GetPropCollisionsEnabled() == false)
        {
            DisableColliders();
        }
    }

    void OnDisable()
    {
        if (collidersDisabled)
        {
            EnableColliders();
        }

        // Cleared so the next enable looks up the child colliders again.
        colliders = null;
    }

    void DisableColliders()
    {
        if (colliders == null)
        {
            //Get all the colliders we need to shut off (all the non trigger ones)
            Collider[] allColliders = GetComponentsInChildren<Collider>(true);
            colliders = Array.FindAll(allColliders, collider => !collider.isTrigger);
        }

        for (int c = 0; c < colliders.Length; c++)
        {
            colliders[c].enabled = false;
        }

        collidersDisabled = true;
    }

    void EnableColliders()
    {
        if (colliders == null)
        {
            //Get all the colliders we need to turn back on (all the non trigger ones)
            Collider[] allColliders = GetComponentsInChildren<Collider>(true);
            colliders = Array.FindAll(allColliders, collider => !collider.isTrigger);
        }

        for (int c = 0; c < colliders.Length; c++)
        {
            colliders[c].enabled = true;
        }

        collidersDisabled = false;
    }
}
