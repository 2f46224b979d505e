/*
 * A trigger that marks the car as going over a cliff, checking the entering collider's layer. The
 * driver layer sets Driver.cliffed, and the vehicle layer calls Vehicle.Cliffed.
 */
using UnityEngine;

public class CliffCamZone : MonoBehaviour
{
	static int vehicleLayer = -1;
	static int driverLayer = -1;
	
	void Awake()
	{
		// The layer numbers are static, so they are looked up once and shared by every zone.
		if(vehicleLayer < 0 && driverLayer < 0)
		{
			vehicleLayer = LayerMask.NameToLayer("Vehicle");
			driverLayer = LayerMask.NameToLayer("Driver");
		}
	}
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.layer == driverLayer)
		{
			Driver driver = other.transform.GetComponentInParent<Driver>();
			if(driver != null)
			{
				driver.cliffed = true;
			}
		}
		else if(other.gameObject.layer == vehicleLayer)
		{
            Vehicle vehicle = other.transform.GetComponentInParent<Vehicle>();
            if (vehicle != null)
            {
                vehicle.Cliffed();
            }
        }
    }
}
