/*
 * In play mode and the editor, moves otherObject to this object's world position after each
 * frame's updates.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetTransformPosition : MonoBehaviour {

	public Transform otherObject;
	Transform xForm;
	
	void Awake() {
		xForm = transform;
	}
	
	void LateUpdate() {
		otherObject.position = xForm.position;
	}
}
