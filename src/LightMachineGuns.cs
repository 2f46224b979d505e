/*
 * Mounts copies of a gun prefab on the vehicle and, while the LMG ability is on, fires them one at
 * a time from Update. AttachGunToMount creates each gun and adds it to the firing list. The
 * ability-status and cliff events switch firing on and off. The first firing frame activates the
 * shared base object and enables every gun. After that, each fireDelay window fires the current
 * gun once and then moves to the next. DisableLMGs resets the rotation so the next burst starts at
 * the first gun.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightMachineGuns : MonoBehaviour
{
    public GameObject gunPrefab;
    public LayerMask bulletTravelMask;
    public float fireDelay = 0.125f;
    public float fireEffectsDuration = 0.1f;
    public float fireRange = 100.0f;
    [System.NonSerialized]
    public GameObject baseObject;
    [System.NonSerialized]
    public ObjectPool casingPool;

    /// <summary>
    /// Guns in attach order; gunIndex walks this list cyclically.
    /// </summary>
    private List<MachineGun> gunList = new List<MachineGun>();

    /// <summary>
    /// Index of the gun that already fired in the current window; -1 means none has, so the next
    /// window fires even when the index is unchanged.
    /// </summary>
    private int lastGunIndex = -1;
    private bool firing;
    private float fireTimer;
    private int gunIndex;

    void Awake()
    {
        baseObject = transform.Find("LMG_Base").gameObject;
        casingPool = GetComponent<ObjectPool>();
    }

    public void AttachGunToMount(Transform mount)
    {
        GameObject newGun = Instantiate(gunPrefab, mount.position, mount.rotation);
        newGun.transform.parent = mount;
        // The gun's AE_DisableObject is pointed at the shared base object.
        newGun.GetComponent<AE_DisableObject>().theObject = baseObject;

        gunList.Add(newGun.GetComponent<MachineGun>());

        // Parenting the mount under the base object makes it, and the gun on it, show and hide
        // whenever the base is activated or deactivated.
        mount.parent = baseObject.transform;
    }

    void OnEnable()
    {
        VehicleAbilityManager.onPickupStatusChanged += ToggleLMGs;
        Vehicle.onVehicleCliffed += DisableLMGs;
    }

    void OnDisable()
    {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleLMGs;
        Vehicle.onVehicleCliffed -= DisableLMGs;
    }

    void ToggleLMGs(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.LMG) return;
        if (isOn) firing = true;
        else DisableLMGs();
    }

    void DisableLMGs()
    {
        // Guard so repeated off or cliff events while idle do not re-trigger each gun's Disable
        // animation.
        if (!firing) return;
        foreach (MachineGun g in gunList) g.Disable();
        gunIndex = 0;
        lastGunIndex = -1;
        fireTimer = 0.0f;
        firing = false;           
    }

    void Update()
    {
        if (firing)
        {
            if (!baseObject.activeSelf)
            {
                // Start Firing
                baseObject.SetActive(true);
                foreach (MachineGun g in gunList) g.Enable();
            }
            if (fireTimer < fireDelay)
            {
                // Only the first frame of a window fires; later frames in the same window only add
                // time.
                if (gunIndex != lastGunIndex)
                {
                    gunList[gunIndex].Fire();
                    lastGunIndex = gunIndex;
                }
                fireTimer += Time.deltaTime;
            }
            else
            {
                if (gunList.Count > 1)
                {
                    // Advances cyclically, e.g. with 3 guns the order is 0, 1, 2, 0, 1, and so on.
                    gunIndex = gunIndex < gunList.Count-1 ?  gunIndex + 1 : 0;
                }
                else
                {
                    // With a single gun the index never changes, so clearing lastGunIndex lets
                    // that same gun fire again in the next window.
                    lastGunIndex = -1;
                }

                fireTimer = 0.0f;
            }
        }
    }
}
