/*
 * Spreads destruction through a hierarchy. On enable, each root subscribes to the nearest
 * DestructibleRoot above it. OnDestruct and OnShot raise the pre event first, which runs the
 * children's handlers, then the post event that props listen to, and finally deactivate the root's
 * own object.
 */
using System;
using UnityEngine;

public class DestructibleRoot : MonoBehaviour
{
	public event Action<Collider, bool> preDestruct;
	public event Action<Collider, bool> postDestruct;
	public event Action<Vector3, float> preShot;
	public event Action<Vector3, float> postShot;

	DestructibleRoot destructibleParent;

	DestructibleRoot FindDestuctibleParent()
	{
		var parent = transform.parent;
		if (parent == null)
		{
			return null;
		}
		// Starts the search at the parent, so this root never finds itself.
		return parent.GetComponentInParent<DestructibleRoot>();
	}

	void OnEnable()
	{
		// Skips a second subscription; OnDisable clears the link so that the next enable searches
		// again.
		if (destructibleParent != null)
		{
			return;
		}
		destructibleParent = FindDestuctibleParent();
		if (destructibleParent != null)
		{
			destructibleParent.preDestruct += OnDestruct;
			destructibleParent.preShot += OnShot;
		}
	}

	void OnDisable()
	{
		if (destructibleParent == null)
		{
			return;
		}
		destructibleParent.preDestruct -= OnDestruct;
		destructibleParent.preShot -= OnShot;
		destructibleParent = null;
	}

	public void OnDestruct(Collider other, bool blasted = false)
	{
		if (preDestruct != null)
			preDestruct(other, blasted);
		if (postDestruct != null)
			postDestruct(other, blasted);
		// Deactivation comes after both events, so every handler runs while the object is still
		// active.
		gameObject.SetActive(false);
	}

	public void OnShot(Vector3 fromDirection, float force)
	{
		if (preShot != null)
			preShot(fromDirection, force);
		if (postShot != null)
			postShot(fromDirection, force);
		gameObject.SetActive(false);
	}
}
