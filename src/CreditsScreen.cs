/*
 * Shows the credits text and returns to the Settings screen from either its Back button or the
 * gamepad back button, playing the back sound both ways. Once, on Start, it swaps the English role
 * headings in the text for translated strings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CreditsScreen : MonoBehaviour
{
	private Button backButton;
	public Text targetText;

	void Awake()
	{
		backButton = transform.Find("Back").GetComponent<Button>();
		backButton.onClick.AddListener(() => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});
		// targetText is public, but this lookup replaces any value assigned in the inspector.
		targetText = transform.Find("Text (1)/BrakesCredits").GetComponent<Text>();
	}

	void Start(){
		LocalizeCredits();
	}

	void OnEnable(){
		// OnEnable runs every time the screen is shown, so gamepad focus starts on Back on each
		// visit.
		Gamepad.SetFirstButtonForNavigation(backButton);
	}

	void Update(){
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		}
	}

	/// <summary>
	/// Replace matches substrings, so order matters: "Lead 3D Artist" is translated before "3D
	/// Art", or the shorter heading would be replaced inside the longer one. It reads the current
	/// text, so a second run would see already translated headings.
	/// </summary>
	private void LocalizeCredits(){
		string CreditsString = targetText.text;
		CreditsString = CreditsString.Replace("Created By", Translation.Get("credits.createdby"));
		CreditsString = CreditsString.Replace("Producers", Translation.Get("credits.producers"));
		CreditsString = CreditsString.Replace("Lead Designer", Translation.Get("credits.leaddesigner"));
		CreditsString = CreditsString.Replace("Lead Programmer", Translation.Get("credits.leadprogrammer"));
		CreditsString = CreditsString.Replace("Lead 3D Artist", Translation.Get("credits.leadartist"));
		CreditsString = CreditsString.Replace("Programming", Translation.Get("credits.programming"));
		CreditsString = CreditsString.Replace("3D Art", Translation.Get("credits.3dart"));
		CreditsString = CreditsString.Replace("Marketing & Social Media", Translation.Get("credits.marketing"));
		CreditsString = CreditsString.Replace("Animation", Translation.Get("credits.animation"));
		CreditsString = CreditsString.Replace("Audio", Translation.Get("credits.audio"));
		CreditsString = CreditsString.Replace("2D Art & Concept", Translation.Get("credits.concept"));
		CreditsString = CreditsString.Replace("Music", Translation.Get("settings.music"));
		targetText.text = CreditsString;
	}
}
