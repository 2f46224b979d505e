/*
 * Base pickup: on a trigger from a collect layer it plays a sound, activates its ability on the
 * player vehicle, records the claim when a replay is being recorded or challenged, and returns to
 * the pool. Update also returns it once the player is more than 25 units past it along z.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public Vehicle.Ability abilityType;

	public AudioManager.SoundType soundEffect;

	public LayerMask collectLayers;

	protected int driverLayer;

	protected int hamsterLayer;

	protected int vehicleLayer;

	[System.NonSerialized]
	public int index;

	private Transform xForm;

	private Rigidbody carRB;

	private void Awake()
	{
		driverLayer = LayerMask.NameToLayer("Driver");
		hamsterLayer = LayerMask.NameToLayer("HamsterBall");
		vehicleLayer = LayerMask.NameToLayer("Vehicle");
		xForm = base.transform;
		carRB = GameManager.instance.playerVehicle.rBody;
	}

	private void OnTriggerEnter(Collider other)
	{
		Vehicle vehicle = other.GetComponentInParent<Vehicle>();
		// Colliders under a ghost vehicle are ignored only while a replay is being challenged.
		if (!(vehicle != null) || !vehicle.bGhost || !BrakesReplayManager.ChallengingReplay())
		{
			// Tests the collider's layer bit against the mask; for example, layer 8 checks bit
			// 256.
			if ((1 << other.gameObject.layer & (int)collectLayers) != 0)
			{
				OnCollected(other);
			}
		}
	}

	protected virtual void OnCollected(Collider other)
	{
		AudioManager.instance.PlaySoundEffect(soundEffect, true, false, base.transform);
		if (abilityType != Vehicle.Ability.None)
		{
			GameManager.instance.playerVehicle.abilityManager.ActivateAbility(abilityType);
		}
		if (BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay())
		{
			float duration = ((abilityType != Vehicle.Ability.None) ? GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(abilityType) : 0f);
			BrakesReplayManager.instance.AddClaimedPickupToCurrent(index, duration);
		}
		ReturnToPool();
	}

	private void Update()
	{
		if (carRB == null)
		{
			carRB = GameManager.instance.playerVehicle.rBody;
		}
		else if (carRB.position.z - xForm.position.z > 25f)
		{
			ReturnToPool();
		}
	}

	private void ReturnToPool()
	{
		PickupPool.instance.ReleasePickup(base.gameObject);
	}
}
