/*
 * Each LateUpdate, snaps this object's world position (target plus offset) and/or rotation to a
 * target transform. If no target is set, it looks one up by name with GameObject.Find and skips
 * moving for that frame.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour
{
	public bool copyRotation = true;
	public bool copyPosition = true;

	public Transform target;
	public string targetName;
	public Vector3 offset;

	private Transform xForm;

	void Awake()
	{
		xForm = transform;
	}

	void Start()
	{
		if (!target && (!string.IsNullOrEmpty(targetName)))
		{
			GameObject tar = GameObject.Find(targetName);
			target = tar ? tar.transform : null;
		}
	}

	void LateUpdate()
	{
		// The name lookup repeats every frame until a target is found, including after a found
		// target is destroyed.
		if (!target)
		{
			if (!string.IsNullOrEmpty(targetName))
			{
				GameObject tar = GameObject.Find(targetName);
				target = tar ? tar.transform : null;
			}

			return;
		}

		if (copyPosition)
		{
			xForm.position	= target.position + offset;
		}

		if (copyRotation)
		{
			xForm.rotation	= target.rotation;
		}
	}
}
