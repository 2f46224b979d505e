using UnityEngine;

public class KeyPickup : Pickup {

	public static event System.Action onKeyCollected;

	/// <summary>
	/// A ghost vehicle, driver or hamster ball collects nothing, but the base handling still runs.
	/// </summary>
	protected override void OnCollected(Collider other) {
		int layer = other.gameObject.layer;
		bool ghost = false;
		if (layer == vehicleLayer) {
			ghost |= other.GetComponentInParent<Vehicle>().bGhost;
		} else if (layer == driverLayer) {
			ghost |= GameManager.instance.playerVehicle.myDriver.bGhost;
		} else if (layer == hamsterLayer) {
			ghost |= other.GetComponent<HamsterBall>().wasDriverGhost;
		}
		if (!ghost) {
			Vector3 blingFrom = RectTransformExtension.WorldToCanvasPosition(CoinBlinger.instance.canvasRect, CameraManager.instance.activeCamera, transform.position);
			PickupManager.KeyNumber++;
			// Replaces any earlier finish callback, so only the latest bling fires the event.
			CoinBlinger.onFinishedBling = () => { onKeyCollected?.Invoke(); };
			CoinBlinger.instance.SpawnBling(blingFrom, 1, true);
		}
		base.OnCollected(other);

	}

	void ShowPickUpEffect()
	{
	}
}
