/*
 * Blends an Image's color from startColor to endColor over duration seconds, advancing by frame
 * time, and disables this component once the time is used up.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeImageOverTime : MonoBehaviour
{
	public float duration = 3.0f;
	public Color startColor;
	public Color endColor;
	
	private Image image;

	private Color currentColor;

	private float currentTime;

	private bool fadeComplete = false;

	void Awake()
	{
		image = GetComponent<Image>();
	}

	void Update()
	{
		if (fadeComplete == false){
			image.color = Color.Lerp(startColor, endColor, currentTime / duration);
			currentTime += Time.deltaTime;
			if (currentTime >= duration) {
				fadeComplete = true;
				this.enabled = false;
			}
		}
	}
}
