/*
 * Rotates its image around Z in proportion to the player vehicle's speed.
 */
using UnityEngine;

public class SpeedoNeedle : MonoBehaviour
{
	public float baseVelocity;

	public float peakVelocity;

	public float needleMin;

	public float needleMax;

	private RectTransform imageRect;

	private void Awake()
	{
		imageRect = GetComponent<RectTransform>();
	}

	private void NormaliseNeedleAngle()
	{
		// Linear map from speed to angle: with base 0, peak 50, needleMin 120 and needleMax -120,
		// a speed of 25 gives 120 + 25 * -240 / 50 = 0.
		float angle = needleMin + (GameManager.instance.playerVehicle.rBody.velocity.magnitude - baseVelocity) * (needleMax - needleMin) / (peakVelocity - baseVelocity);
		// needleMax is passed as the lower bound, which fits a needle whose angle falls as speed
		// rises.
		angle = Mathf.Clamp(angle, needleMax, needleMin);
		imageRect.localEulerAngles = new Vector3(0f, 0f, angle);
	}

	private void Update()
	{
		if (!(GameManager.instance.playerVehicle == null))
		{
			NormaliseNeedleAngle();
		}
	}
}
