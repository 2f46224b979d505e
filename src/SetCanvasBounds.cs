/*
 * Polls a screen rectangle every frame and maps it onto the panel's anchors whenever it changes.
 * GetSafeArea returns the whole screen, so the first Update applies an anchorMax of (1,1). The
 * all-zero starting value makes that first comparison differ.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour {
	public RectTransform canvas;
	public RectTransform panel;
	Rect lastSafeArea = new Rect(0,0,0,0);
 
	Rect GetSafeArea () {
		return new Rect (0, 0, Screen.width, Screen.height);
	}
 
	void Start () {
	}
 
	void ApplySafeArea (Rect area) {
		var anchorMin = area.position;
		var anchorMax = area.position + area.size;
		anchorMin.x /= Screen.width;
		anchorMin.y /= Screen.height;
		anchorMax.x /= Screen.width;
		anchorMax.y /= Screen.height;

		panel.anchorMax = anchorMax;
		
		lastSafeArea = area;
	}
	
	void Update () {
		var area = GetSafeArea ();
		if (area != lastSafeArea)
			ApplySafeArea (area);
	}
}
