/*
 * Credits a coin when a collector that is not a ghost touches it, showing a bling, bumping the
 * coin count and raising a static event. It then spawns a collect effect driven by the collector's
 * velocity before the base collection runs.
 */
using System;
using UnityEngine;

public class CoinPickup : Pickup
{
	public static event Action onCoinCollected;

	protected override void OnCollected(Collider other)
	{
		int layer = other.gameObject.layer;
		// Any layer other than the three checked counts as not ghost.
		bool ghost = false;
		if (layer == vehicleLayer)
		{
			ghost |= other.GetComponentInParent<Vehicle>().bGhost;
		}
		else if (layer == driverLayer)
		{
			ghost |= GameManager.instance.playerVehicle.myDriver.bGhost;
		}
		else if (layer == hamsterLayer)
		{
			ghost |= other.GetComponent<HamsterBall>().wasDriverGhost;
		}
		if (!ghost)
		{
			GameData.AddCollectedCoin();
			Vector3 pos = RectTransformExtension.WorldToCanvasPosition(CoinBlinger.instance.canvasRect, CameraManager.instance.activeCamera, base.transform.position);
			CoinBlinger.instance.SpawnBling(pos, GameData.GetCoinValue(), false);
			PickupManager.CoinNum++;
			if (CoinPickup.onCoinCollected != null)
			{
				CoinPickup.onCoinCollected.Invoke();
			}
		}
		Rigidbody rBody = ((other.gameObject.layer == vehicleLayer) ? other.transform.root.GetComponent<Vehicle>().rBody : other.GetComponent<Rigidbody>());
		if (rBody != null)
		{
			Vector3 force = rBody.velocity;
			// A velocity of (2, -1, 8) becomes a force of (10, 5, 8): x times five, y at least
			// five.
			force = new Vector3(force.x * 5f, Mathf.Max(force.y, 5f), force.z);
			FXManager.instance.CreateFX(FXManager.FXType.CoinCollect, base.transform.position, Quaternion.identity, force);
		}
		base.OnCollected(other);
	}
}
