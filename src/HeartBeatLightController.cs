/*
 * Animates a scene light while slow-time mode is on and copies its scaled colour into a global
 * shader colour. When the mode ends, it puts the light back to its starting colour and the theme
 * intensity.
 */
using UnityEngine;

public class HeartBeatLightController : MonoBehaviour{

	/// <summary>
	/// Set in Start, so it is only usable after this object has started.
	/// </summary>
	public static HeartBeatLightController instance;

	[System.NonSerialized]
	public Animator lightAnimator;

	private Light light;
	private Color originalColor;
	private float originalIntensity;

	/// <summary>
	/// Tracks whether the slow-time animation is running, so the Reset and Stop triggers fire once
	/// per mode change.
	/// </summary>
	private bool on;

	void Start(){

		instance = this;

		lightAnimator = GetComponent<Animator>();
		lightAnimator.enabled = false;

		light = GetComponent<Light>();

		originalColor = light.color;
		// The theme's intensity replaces the light's own and is kept as the baseline for restoring
		// and scaling.
		light.intensity = ThemeInfo.current.lightIntensity;

		originalIntensity = ThemeInfo.current.lightIntensity;

	}

	/// <summary>
	/// Uses the Flash trigger in slow-time mode and the Explode trigger otherwise.
	/// </summary>
	public void Flash(){

		lightAnimator.enabled = true;

		if (TimeScaleController.instance.slowTimeMode){
			lightAnimator.SetTrigger("Flash");
		}
		else{
			lightAnimator.SetTrigger("Explode");
		}

	}

	void Update () {

		if (TimeScaleController.instance.slowTimeMode && !on){

			lightAnimator.enabled = true;
			lightAnimator.SetTrigger("Reset");

			on = true;
		
		}
		else if (!TimeScaleController.instance.slowTimeMode && on){
		
			lightAnimator.SetTrigger("Stop");

			on = false;

			lightAnimator.enabled = false;
			light.color = originalColor;
			light.intensity = originalIntensity;

			// Resets the global tint to white so shaders lose the slow-time colour.
			Shader.SetGlobalColor("globalColor", Color.white);
		
		}

		if (on){

			// With intensity 2, baseline 1 and scale 1.5 the factor is 3. If the light dims to 0.5
			// with scale 1, the factor 0.5 is raised to the baseline 1.
			float intensityDiff = (light.intensity / originalIntensity) * ThemeInfo.current.slowTimeIntensityScale;
			
			if (intensityDiff < originalIntensity){
				intensityDiff = originalIntensity;
			}
			
			Shader.SetGlobalColor("globalColor", light.color * intensityDiff);
		
		}
		
	}

}
