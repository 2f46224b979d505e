using UnityEngine;

/// <summary>
/// Throws the loose props a vehicle carries (its child rigidbodies) out of it when it crashes.
/// </summary>
public class PropEjector : MonoBehaviour
{
	/// <summary>
	/// Most random speed added to each prop, so they scatter instead of flying as one.
	/// </summary>
	public float scatter = 3f;

	/// <summary>
	/// Each prop leaves the vehicle with the vehicle's velocity at the crash. Props are unparented,
	/// so a second call finds none.
	/// </summary>
	public void Eject(Vector3 velocity)
	{
		foreach (Rigidbody prop in GetComponentsInChildren<Rigidbody>(true))
		{
			prop.transform.SetParent(null, true);
			prop.gameObject.SetActive(true);
			prop.isKinematic = false;
			prop.velocity = velocity + Random.insideUnitSphere * scatter;
		}
	}
}
