/*
 * Copies this object's position, rotation and scale onto otherObject after each frame's updates,
 * in play mode and in the editor. Each of the three flags turns one part on. Awake decides once
 * whether this is a UI element. UI elements then take the RectTransform path and everything else
 * takes the plain Transform path.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SetObjectTransform : MonoBehaviour {
	public GameObject otherObject;
	public bool setPosition;
	public bool setRotation;
	public bool setScale;
	
	Transform otherXForm;
	Transform thisXForm;
	
	RectTransform otherRect;
	RectTransform thisRect;
	bool isCanvasElement;
	
	void Awake() {
		isCanvasElement = GetComponent<RectTransform>() != null;
	}
	
	void LateUpdate() {
		if(isCanvasElement) SetCanvasElement();
		else SetTransform();
	}
	
	/// <summary>
	/// Position and rotation are copied in world space, while scale is copied as localScale.
	/// </summary>
	void SetTransform() {
		if(!thisXForm || otherXForm ) {
			thisXForm = transform;
			otherXForm = otherObject.transform;
		}
		if(setPosition) otherXForm.position = thisXForm.position;
		if(setScale) otherXForm.localScale = thisXForm.localScale;
		if(setRotation) otherXForm.rotation = thisXForm.rotation;
	}
	
	void SetCanvasElement() {
		// The references are fetched again whenever either one is missing or destroyed.
		if(!thisRect || !otherRect) {
			thisRect = GetComponent<RectTransform>();
			otherRect = otherObject.GetComponent<RectTransform>();
		}
		if(setPosition) {
			if(!setScale) {
				otherRect.transform.position = thisRect.transform.position;
			}
			else {
				otherRect.anchorMax = thisRect.anchorMax;
				otherRect.anchorMin = thisRect.anchorMin;
				otherRect.anchoredPosition = thisRect.anchoredPosition;
				otherRect.sizeDelta = thisRect.sizeDelta;
			}
		}
		if(setScale) otherRect.transform.localScale = thisRect.transform.localScale;
		if(setRotation) otherRect.eulerAngles = thisRect.eulerAngles;
	}
}
