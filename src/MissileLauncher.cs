/*
 * Builds one missile parked on missileRef and hides the launcher base until the Missiles ability
 * turns on. Turning on shows the base and plays the Enable animation. Turning off, or the vehicle
 * cliffing, only plays the Disable animation.
 */
using UnityEngine;

public class MissileLauncher : MonoBehaviour
{
    public GameObject missilePrefab;
    public Transform missileRef;

    GameObject baseObject;
    Animator animator;

    void Awake()
    {
        Missile newMissile = Instantiate(missilePrefab, missileRef.position, missileRef.rotation).GetComponent<Missile>();
        newMissile.transform.parent = missileRef;
        // The missile returns to this transform when parked and launches from it.
        newMissile.parentXForm = missileRef;

        baseObject = transform.Find("Launcher_Base").gameObject;
        baseObject.SetActive(false);

        animator = GetComponent<Animator>();
    }

    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ToggleLauncher;
        Vehicle.onVehicleCliffed += DisableLauncher;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleLauncher;
        Vehicle.onVehicleCliffed -= DisableLauncher;
    }

    void ToggleLauncher(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Missiles) return;
        if (isOn)
        {
            baseObject.SetActive(true);
            animator.SetTrigger("Enable");
        }
        else
        {
            animator.SetTrigger("Disable");
        }
    }

    void DisableLauncher()
    {
        animator.SetTrigger("Disable");
    }

    /// <summary>
    /// Hides the launcher base. The off and cliff paths above only trigger the animation and leave
    /// the base active.
    /// </summary>
    void DisableBase()
    {
        baseObject.SetActive(false);
    }

}
