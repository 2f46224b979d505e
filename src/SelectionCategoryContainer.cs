/*
 * Fades its Image toward the highlight color while the gamepad selection is this object and back
 * otherwise, closing 15% of the remaining gap each physics step.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionCategoryContainer : MonoBehaviour
{
	public Color BGColor;

	public Color BGHighlightedColor;

	private Image targetImage;

	private void Awake()
	{
		targetImage = GetComponent<Image>();
	}

	private void Start()
	{
	}

	private void FixedUpdate()
	{
		Color color = BGColor;
		if (Gamepad.GetCurrentlySelected() == base.gameObject)
		{
			color = BGHighlightedColor;
		}
		targetImage.color += (color - targetImage.color) * 0.15f;
	}
}
