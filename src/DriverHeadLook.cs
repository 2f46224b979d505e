/*
 * Points the driver's head at a scene object found by name until the game starts or a cutscene
 * begins. It then restores the head's original local rotation and disables itself; with no target
 * found, it just disables.
 */
using UnityEngine;

public class DriverHeadLook : MonoBehaviour {

	public string targetName = "";
	Transform target;
	Transform xForm;
	Quaternion startRotation;

	void Awake()
	{
		xForm = transform;
		startRotation = xForm.localRotation;
	}

	void OnEnable()
	{
		// If the game is already running, tracking stops at once instead of waiting for the
		// cutscene event.
		if (GameManager.gameStarted)
			DisableHeadTracking();
		else
			Cutscene.onCutSceneStarted += DisableHeadTracking;
	}

	void OnDisable()
	{
		Cutscene.onCutSceneStarted -= DisableHeadTracking;
	}

	void Start () {
		if (GameObject.Find(targetName) != null)
			target = GameObject.Find(targetName).transform;
	}
	
	void LateUpdate () {
		if (GameManager.gameStarted)
			DisableHeadTracking();
		else if (target == null)
			enabled = false;
		else
			xForm.LookAt(target);
	}

	void DisableHeadTracking()
	{
		xForm.localRotation = startRotation;
		enabled = false;
	}
}
