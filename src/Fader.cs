using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{
	// singleton
	public static Fader instance;
	
	// internal refs
	private Image image;
	
	// fade progress
	private bool fadeInProgress;
	private bool fadeIn;
	private Action onCompleteCB;
	
	/// <summary>
	/// Fade System is expected to be setup in scene before other game behaviour
	/// </summary>
	void Awake()
	{
		image = transform.GetComponent<Image>();
		
		// hide by default
		image.enabled = false;
		
		// create instance
		instance = this;
	}
	
	/// <summary>
	/// Clear the singleton reference if it points to this fader
	/// </summary>
	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}
	
	public void AbortFadeInProgress()
	{
		// if faded already, nothing to do
		if (!fadeInProgress) {
			return;
		}
		
		// else remove faded in progress
		StopAllCoroutines();
		// An aborted fade jumps straight to its end value: clear for a fade in, black for a fade
		// out. Its callback still runs.
		SetFadeLevel(fadeIn ? 0 : 1);
		fadeInProgress = false;
		if (onCompleteCB != null){
			// The callback is cleared before it is invoked, so a callback that starts a new fade
			// does not get run or cleared twice.
			var oc = onCompleteCB;
			onCompleteCB = null;
			oc();
		}
	}
	
	bool fadeVolume = true;
	
	public Coroutine FadeIn (float fadeTime, bool fadeSound, Action onComplete = null)
	{
		AbortFadeInProgress();
		
		SetFadeLevel(1);
		image.enabled = true;
		fadeIn = true;
		onCompleteCB = onComplete;
		fadeInProgress = true;
		// This is set after the abort, so SetFadeLevel during the abort uses the previous fade's
		// sound setting.
		fadeVolume = fadeSound;
		
		return StartCoroutine(FadeCo(fadeTime));
	}

	public Coroutine FadeOut (float fadeTime, bool fadeSound, Action onComplete = null)
	{
		AbortFadeInProgress();
		
		SetFadeLevel(0);
		image.enabled = true;
		fadeIn = false;
		onCompleteCB = onComplete;
		fadeInProgress = true;
		fadeVolume = fadeSound;
		
		return StartCoroutine(FadeCo(fadeTime));
	}

	public void SetFadeLevel (float value)
	{
		if (AudioManager.instance.IsSoundEnabled() && fadeVolume) {
			// Volume is the inverse of the overlay alpha: fully black means silent.
			AudioListener.volume = (1f - value);
		}
		
		image.enabled = (value > 0);
		image.color = new Color(0, 0, 0, value);
	}

	private IEnumerator FadeCo (float fadeTime)
	{
		float progress = 0;
		
		fadeInProgress = true;
		
		// Additional delay when fading in scene. We need to wait for assets to simmer down. 
		if (fadeIn) {
			yield return 0;
			yield return 0;
			yield return 0;
		}
		
		do {
			// Unscaled time keeps the fade running while the game is paused. The step is capped at
			// 1/30 s, so a long hitch cannot skip the fade; 0.5 s therefore takes at least 15
			// frames.
			var deltaTime = Mathf.Min(Time.unscaledDeltaTime, 1f/30f);
			
			// A fadeTime of 0 makes progress infinite, which is clamped to 1, so the fade finishes
			// in one step.
			progress += deltaTime / fadeTime;
			progress = Mathf.Min(progress, 1);
			
			var fadeValue = (fadeIn ? 1f - progress : progress);
			
			if (AudioManager.instance.IsSoundEnabled() && fadeVolume) {
				AudioListener.volume = (1f - fadeValue);
			}
			image.color = new Color(0, 0, 0, fadeValue);

			yield return 0;
		}
		while (progress < 1);
		
		// Additional delay for fade out
		if (!fadeIn) {
			yield return 0;
			yield return 0;
			yield return 0;
		}
		
		// if fading in, disable image when done
		if (fadeIn){
			image.enabled = false;
		}
		
		fadeInProgress = false;
		if (onCompleteCB != null){
			var oc = onCompleteCB;
			onCompleteCB = null;
			oc();
		}
	}
}
