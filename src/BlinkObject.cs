/*
 * Toggles objectToBlink every rate seconds; nextBlink starts at zero, so the first Update hides
 * the object at once.
 */
using UnityEngine;

public class BlinkObject : MonoBehaviour
{
	public GameObject objectToBlink;
	public float rate = 0.5f;

	private float nextBlink;
	private bool on;

	void Update ()
	{
		if(Time.time > nextBlink)
		{
			on = !on;

			objectToBlink.SetActive (!on);

			nextBlink = Time.time + rate;
		}
	}
}
