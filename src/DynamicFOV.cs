/*
 * Sets the camera's field of view so that a span fovHeight tall at the target's depth fills the
 * view, clamped to minFov and maxFov. When no target is assigned, Awake takes it from a Lookat on
 * the same object.
 */
using UnityEngine;

public class DynamicFOV : MonoBehaviour
{
	const float RADTODEG = 57.29578f;

	public float fovHeight = 2;
	public float minFov = 35f;
	public float maxFov = 65f;

	Camera myCamera;
	Lookat lookAt;
	public Transform target;
	Transform xForm;
	void Awake()
	{
		xForm = transform;
		myCamera = GetComponent<Camera>();
		if(target == null)
		{
			lookAt = GetComponent<Lookat>();
			if(lookAt != null)
			{
				target = lookAt.target;
			}
		}
	}
	void LateUpdate()
	{
		UpdatFieldOfView();
	}
	void UpdatFieldOfView()
	{
		// Depth along the view axis. Example: fovHeight 2 at depth 2 gives atan(0.5), or 53.1°,
		// which lies within 35 to 65.
		float dist = Vector3.Dot(target.position - xForm.position, xForm.forward);
		float angle = Mathf.Atan(fovHeight * .5f / dist);	
		myCamera.fieldOfView = (angle * 2 * RADTODEG);
		
		if(myCamera.fieldOfView > maxFov)
			myCamera.fieldOfView = maxFov;
		else if(myCamera.fieldOfView < minFov)
			myCamera.fieldOfView = minFov;
	}
}
