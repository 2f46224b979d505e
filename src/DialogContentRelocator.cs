/*
 * Each frame, sets the content's anchored y to a quarter of the height difference between parent
 * and content, keeping the x read in Start.
 */
using UnityEngine;

public class DialogContentRelocator : MonoBehaviour {
	[SerializeField] RectTransform rectTransform;
	[SerializeField] RectTransform parentRect;
	Vector2 anchoredPos;

	void Start () {
		anchoredPos = rectTransform.anchoredPosition;
	}

	void Update ()
	{
		anchoredPos.y = (parentRect.sizeDelta.y - rectTransform.sizeDelta.y) / 4f;
		rectTransform.anchoredPosition = anchoredPos;
	}
}
