/*
 * Scrolls the parent ScrollRect by hand from the first touch: each frame's vertical finger
 * movement shifts the normalized position, and lifting the finger leaves a vertical velocity for
 * the ScrollRect's own inertia.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollElement : MonoBehaviour
{
	private ScrollRect scrollRect;

	private Vector3 startPos;

	private float lastY;

	private float velocityScale = 10f;

	private void Awake()
	{
		scrollRect = GetComponentInParent<ScrollRect>();
	}

	private void Update()
	{
		if (Input.touchCount >= 1)
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began)
			{
				OnTouchDown(touch.position);
			}
			if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
			{
				Drag(touch.position);
			}
			if (touch.phase == TouchPhase.Ended)
			{
				OnTouchUp(touch.position);
			}
		}
	}

	private void OnTouchDown(Vector3 pos)
	{
		startPos = pos;
		lastY = startPos.y;
	}

	private void Drag(Vector3 pos)
	{
		float deltaY = pos.y - lastY;
		// Movement is scaled by screen height: 192 px up on a 1920 px screen lowers the position
		// by 0.1.
		scrollRect.verticalNormalizedPosition -= deltaY / (float)Screen.height;
		lastY = pos.y;
	}

	private void OnTouchUp(Vector3 pos)
	{
		// Uses only the movement since the last Drag, times velocityScale.
		scrollRect.velocity = new Vector2(0f, (pos.y - lastY) * velocityScale);
	}
}
