/*
 * Shows a set of armor ring objects around the player's vehicle body while the armor ability is
 * active. SetScale attaches the effect to the vehicle, and it has to run before any state update,
 * because it sets the mesh those updates read. The ring visibility is refreshed whenever the game
 * starts or the armor pickup status changes, and any remaining armor is cleared when the vehicle
 * crashes or goes over a cliff. The ability manager is taken from the game manager's player
 * vehicle in Start.
 */
using UnityEngine;

public class ArmorEffectsController : MonoBehaviour
{
    public GameObject[] armorRings;
    private Bounds vehicleBodyBounds;
    private MeshRenderer myMesh;
    private VehicleAbilityManager playerAbilities;

    /// <summary>
    /// Centers the effect on the parent's renderer bounds and scales it to 1.05 times the bounds
    /// size on each axis, so the rings sit just outside the body. For example, a body 2 units wide
    /// gives an x scale of 2.1.
    /// </summary>
    public void SetScale(Transform parent)
    {
        myMesh = parent.GetComponent<MeshRenderer>();
        vehicleBodyBounds = myMesh.bounds;

        transform.parent = parent;
        transform.position = vehicleBodyBounds.center;

        transform.localScale = new Vector3(vehicleBodyBounds.size.x * 1.05f, vehicleBodyBounds.size.y * 1.05f, vehicleBodyBounds.size.z * 1.05f);
    }

    void Start()
    {
        if (GameManager.instance)
        {
            playerAbilities = GameManager.instance.playerVehicle.abilityManager;
        }
    }

    /// <summary>
    /// Handlers are added here and removed in OnDisable, so a disabled effect no longer reacts to
    /// static game and vehicle events.
    /// </summary>
    private void OnEnable()
    {
        GameManager.onGameStarted += UpdateState;
        VehicleAbilityManager.onPickupStatusChanged += ArmorUpdateListener;
        Vehicle.onVehicleCliffed += TurnOff;
        Vehicle.onVehicleCrashed += TurnOff;
    }

    private void OnDisable()
    {
        GameManager.onGameStarted -= UpdateState;
        VehicleAbilityManager.onPickupStatusChanged -= ArmorUpdateListener;
        Vehicle.onVehicleCliffed -= TurnOff;
        Vehicle.onVehicleCrashed -= TurnOff;
    }

    // Clear any armor pickup the player was using when they crashed or went over the cliff
    private void TurnOff()
    {
        while (playerAbilities.GetCurrentArmorPoints() > 0)
        {
            playerAbilities.DeactivateAbility(Vehicle.Ability.Armor);
        }
    }

    /// <summary>
    /// Pickup events for other abilities are ignored; only armor changes trigger a refresh.
    /// </summary>
    private void ArmorUpdateListener(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Armor) { return; }

        UpdateState();
    }

    /// <summary>
    /// All rings are hidden first, so they stay hidden when armor is inactive. The first ring is
    /// then moved to the current body center, because the vehicle has moved since SetScale ran.
    /// </summary>
    private void UpdateState()
    {
        foreach (GameObject ring in armorRings)
        {
            ring.SetActive(false);
        }

        if (!playerAbilities.IsAbilityActive(Vehicle.Ability.Armor))
        {
            return;
        }

        for (int index = 0; index < armorRings.Length; index++)
        {
            armorRings[index].SetActive(true);
        }

        vehicleBodyBounds = myMesh.bounds;
        armorRings[0].transform.position = vehicleBodyBounds.center;
    }
}
