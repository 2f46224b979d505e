/*
 * Marks a path point with a target velocity, motor torque and spawn flags. Its gizmo is red if
 * spawning is disabled, yellow if occupied, and green otherwise.
 */
using UnityEngine;

public class PathNode : MonoBehaviour
{
	public bool disableSpawn;
	public float targetVelocity = 5f;
	public float motorTorque = 10f;
	[System.NonSerialized]
	public bool occupied;
	[HideInInspector]
	public Transform xForm;
	private void Awake()
	{
		xForm = base.transform;
	}
	private void OnDrawGizmos()
	{
		if (disableSpawn)
		{
			Gizmos.color = Color.red;
		}
		else
		{
			Gizmos.color = ((!occupied) ? Color.green : Color.yellow);
		}
		Gizmos.DrawSphere(base.transform.position, 2f);
	}
}
