/*
 * Scales a root, non-world-space canvas so the UI covers about the same share of the screen as it
 * would at the reference resolution. It recomputes on enable and then every frame, in the editor
 * as well as in play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[ExecuteInEditMode]
public class DraranorCanvasScaler : MonoBehaviour {
	[Tooltip("The resolution the UI layout is designed for. If the screen resolution is larger, the UI will be scaled up, and if it's smaller, the UI will be scaled down. This is done in accordance with the Screen Match Mode.")]
	public Vector2 referenceResolution = new Vector2(1280.0f, 720.0f);

	private Canvas m_Canvas;
	private Vector2 screenSize;

	void OnEnable() {
		m_Canvas = GetComponent<Canvas>();
		Handle();
	}

	private void Update() {
		Handle();
	}

	void Handle() {
		if (m_Canvas == null || !m_Canvas.isRootCanvas || m_Canvas.renderMode == RenderMode.WorldSpace)
			return;

		if (screenSize.x == Screen.width && screenSize.y == Screen.height)
			return;

		float desiredArea = referenceResolution.x * referenceResolution.y;
		float area = Screen.width * Screen.height;

		// The square root of the area ratio gives a linear factor: 2560x1440 against 1280x720 is
		// an area ratio of 4, so the scale is 2.
		float scale = Mathf.Sqrt(area / desiredArea);
		float finalScale, finalScaleSteps;
		if (area < desiredArea) {
			finalScaleSteps = 0.125f;
		} else {
			finalScaleSteps = 0.25f;
		}
		// Snaps to steps of 0.125 below the reference area and 0.25 above it; for example, 1.3 /
		// 0.25 = 5.2 rounds to 5, giving 1.25.
		finalScale = finalScaleSteps * Mathf.Round(scale/finalScaleSteps);

		m_Canvas.scaleFactor = finalScale;
	}
}
