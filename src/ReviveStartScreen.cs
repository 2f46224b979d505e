using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts 3, 2, 1 on unscaled time while the game is paused, then resumes play and raises
/// onCompleted.
/// </summary>
public class ReviveStartScreen : MonoBehaviour 
{
    public Text text;

    float timeRemaining;
    int lastTimeSet;

    public static event System.Action onCompleted;

	void Start()
    {
        TimeScaleController.instance.Pause();

        timeRemaining = 3f;
        // Starting at 3, the first value to differ is (int)2.9x, so "3" is shown first, with one
        // tick.
        lastTimeSet = 3;

	}

    void OnEnable()
    {
    }
    
	void Update()
    {
        // A long frame, as after a scene change, would skip a whole second; such frames are
        // dropped without counting.
        if (Time.unscaledDeltaTime > 0.5f) // dirty fix for timer skipping when switching from game scene to revive scene
            return;

        if ((int)timeRemaining != lastTimeSet)
        {
            lastTimeSet = (int)timeRemaining;
            // Shows the truncated value plus one, so 2.4 remaining shows "3".
            text.text = (lastTimeSet + 1).ToString();
            
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        }

		timeRemaining -= Time.unscaledDeltaTime;

		// Keeps running every frame after reaching zero, so the screen switch and onCompleted
		// repeat unless the Game screen disables this object.
		if (timeRemaining <= 0f)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PressPedal);

            TimeScaleController.instance.UnPause();

            if (onCompleted != null)
            {
                onCompleted();
            }
        }
	}
}
