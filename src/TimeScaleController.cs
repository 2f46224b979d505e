/*
 * Owns Time.timeScale for pause, screenshot mode, the slow and fast buttons, and a scripted
 * slow-motion effect. Events from GameManager, TimeControlButton, Vehicle and
 * VehicleAbilityManager set flags, and Update reads them each frame. Screenshot mode comes first,
 * then pause, then the scripted effect, then the manual buttons; otherwise normal speed is
 * restored. The scripted effect eases down, holds, then eases back up over fullDuration, and
 * slowTimeMode picks the hourglass target scale. All timing uses unscaled time because the scale
 * itself changes.
 */
using UnityEngine;

public class TimeScaleController : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the most recently awakened controller is the one referenced.
	/// </summary>
	public static TimeScaleController instance;

    [System.NonSerialized]
    public bool timescaling;
    public float minScale = 0.25f;
    public float maxScale = 2;
    public float manualDuration = 0.5f;
    public float slowTimeModeScale = 0.5f;
    [System.NonSerialized]
    public float fullDuration;
    /// <summary>
    /// How long the scripted effect holds after easing down. SetTimescale replaces it.
    /// </summary>
    private float effectDuration = 1.5f;
    private float changeDuration = 0.25f;
    [System.NonSerialized]
    public float timeCurrent = 0;
    float lerp;

    /// <summary>
    /// Phases of the scripted effect. None set means it has not begun; after that come starting, on
    /// and ending, in that order.
    /// </summary>
    bool starting,on,ending;
    bool paused;
    bool screenshotMode;

    public bool slowTimeMode;
    [System.NonSerialized]
    public bool slowDown;
    public bool speedUp;

    void Awake()
    {
        instance = this;
    }
    void OnEnable()
    {
        GameManager.onPaused += Pause;
        GameManager.onUnPaused += UnPause;
        GameManager.onScreenShotToggled += SetScreenShotState;
        TimeControlButton.onSlowButtonDown += SlowButtonDown;
        TimeControlButton.onSlowButtonUp += SlowButtonUp;
        TimeControlButton.onFastButtonDown += FastButtonDown;
        TimeControlButton.onFastButtonUp += FastButtonUp;
        Vehicle.onVehicleCliffed += CheckState;
        Vehicle.onVehicleCrashed += CheckState;
        VehicleAbilityManager.onPickupStatusChanged += HourglassToggle;
    }
    void OnDisable()
    {
        GameManager.onPaused -= Pause;
        GameManager.onUnPaused -= UnPause;
        GameManager.onScreenShotToggled -= SetScreenShotState;
        TimeControlButton.onSlowButtonDown -= SlowButtonDown;
        TimeControlButton.onSlowButtonUp -= SlowButtonUp;
        TimeControlButton.onFastButtonDown -= FastButtonDown;
        TimeControlButton.onFastButtonUp -= FastButtonUp;
        Vehicle.onVehicleCliffed -= CheckState;
        Vehicle.onVehicleCrashed -= CheckState;
        VehicleAbilityManager.onPickupStatusChanged -= HourglassToggle;
    }
    void CheckState()
    {
        // A cliff or crash drops hourglass mode, so any remaining scripted phases use minScale
        // instead of slowTimeModeScale.
        slowTimeMode = false;
    }
    void SetScreenShotState()
    {
        // The local flag flips on every toggle, but pausing follows GameManager's own
        // screenshotMode flag.
        screenshotMode = !screenshotMode;
        if(GameManager.instance.screenshotMode)
        {
            Pause();
        }
        else
        {
            UnPause();
        }
    }
    private void HourglassToggle(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Hourglass)
        {
            return;
        }
        // Ignored once the player has crashed. slowTimeMode is set first, so SetTimescale treats
        // the ability duration as the length of the whole effect.
        if(isOn && !GameManager.instance.playerVehicle.crashed)
        {
            slowTimeMode = true;
            SetTimescale(1, GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(Vehicle.Ability.Hourglass));
        }
    }
    
    public bool isPaused()
    {
        return paused;
    }
    public void Pause()
    {
        paused = true;
        
        Time.timeScale = 0f;
    }
    public void UnPause()
    {
        paused = false;
        // An hourglass effect resumes. Otherwise speed returns to 1 only if no scripted effect is
        // running, since that effect sets its own scale.
        if(slowTimeMode)
        {
            timescaling = true;
        }
        else if(!timescaling)
        {
            Time.timeScale = 1f;
        }
    }
    public void SlowButtonDown()
    {
        slowDown = true;
        
        // Cancels a running scripted effect, except in hourglass mode.
        if(!slowTimeMode)
        {
            timescaling = false;
            on = false;
            ending = false;
            starting = false;
            timeCurrent = 0;
            lerp = 0;
        }
    }
    public void SlowButtonUp()
    {
        slowDown = false;
    }
    public void FastButtonDown()
    {
        speedUp = true;
        // The fast button always cancels the scripted effect, including hourglass mode.
        timescaling = false;
        slowTimeMode = false;
        on = false;
        ending = false;
        starting = false;
        timeCurrent = 0;
        lerp = 0;
        
    }
    public void FastButtonUp()
    {
        speedUp = false;
    }
    
    void InAndOutScale()
    {
        if (ending)
        {
            // Eases back during the last changeDuration. timeCurrent runs from changeDuration plus
            // effectDuration up to fullDuration, which SetTimescale makes one more changeDuration
            // than that sum.
            if (timeCurrent < fullDuration)
            {
                lerp += Time.unscaledDeltaTime / (changeDuration);
                if(slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(slowTimeModeScale, 1, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(minScale, 1, lerp);
                }
            }
            else
            {
                ending = false;
                lerp = 0;
                Time.timeScale = 1;
                timescaling = false;
                slowTimeMode = false;
            }
        }
        else if (!starting && !on)
        {
            // The first call only arms the effect; easing begins on the next frame.
            timeCurrent = 0;
            lerp = 0;
            starting = true;
        }
        else if (starting && !on)
        {
            if (timeCurrent < changeDuration)
            {
                // Mathf.Lerp clamps its factor, so a lerp value past 1 still gives exactly the
                // target scale.
                lerp += Time.unscaledDeltaTime / (changeDuration);
                if(slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(1, slowTimeModeScale, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(1,minScale,lerp);
                }
            }
            else
            {
                starting = false;
                on = true;
                lerp = 0;
            }
        }
        else if (on && !ending)
        {
            if(slowTimeMode)
            {
                Time.timeScale = slowTimeModeScale;
            }
            else
            {
                Time.timeScale = minScale;
            }

            // Example with changeDuration 0.25 and effectDuration 1.5: the scale eases down until
            // 0.25 s, holds until 1.75 s, then eases back until 2 s.
            if (timeCurrent >= changeDuration + effectDuration)
            {
                on = false;
                ending = true;
            }

        }
        timeCurrent += Time.unscaledDeltaTime;
    }
    /// <summary>
    /// The total duration is made of the effectDuration and 2* change duration
    /// since the function uses the effect duration to calculate change in time scale
    /// this makes sure the variable durations combine to get the required output
    /// </summary>
    /// <param name="_changeDuration"></param>
    /// <param name="_totalDuration"></param>
    public void SetTimescale(float _changeDuration, float _totalDuration)
    {
        changeDuration = _changeDuration;
        effectDuration = _totalDuration;
        // In normal mode, a change of 0.25 and a total of 1.5 give a fullDuration of 2. In
        // hourglass mode the total is the whole length, so a change of 1 and a total of 6 give a 4
        // s hold and a fullDuration of 6.
        if (!slowTimeMode)
        {
            fullDuration = effectDuration + 2 * changeDuration;
        }
        else
        {
            effectDuration = _totalDuration-2*changeDuration;
            fullDuration = _totalDuration;
        }
        timeCurrent = 0;
        lerp = 0;
        starting = false;
        on = false;
        ending = false;
        timescaling = true;
    }
    void Update()
    {
        if(screenshotMode)
        {
            // Screenshot mode freezes time unless slow is held. While it is held, the scale rises
            // toward minScale at 1/manualDuration per real second; with manualDuration 0.5 it goes
            // from 0 to 0.25 in 0.125 s.
            if(slowDown)
            {
                if(Time.timeScale < minScale)
                {
                    Time.timeScale += Time.unscaledDeltaTime / manualDuration;
                }
                timeCurrent += Time.unscaledDeltaTime;
            }
            else
            {
                Time.timeScale = 0f;
            }
            return;
        }
        if (paused)
        {
            return;
        }

        if (timescaling && !screenshotMode)
        {
            InAndOutScale();
        }
        // This runs after the scripted effect, so a held button overrides that frame's scripted
        // scale.
        if (slowDown)
        {
            if (Time.timeScale > minScale)
            {
                Time.timeScale -= Time.unscaledDeltaTime / manualDuration;
            }

        }
        else if (speedUp)
        {
            if (Time.timeScale < maxScale)
            {
                Time.timeScale += Time.unscaledDeltaTime / manualDuration;
            }
        }
        else if(!timescaling)
        {
            // With no button held and no scripted effect running, speed returns to normal.
            if(Time.timeScale!=1)
            {
                Time.timeScale = 1;
            }
            
        }
        
    }
    /// <summary>
    /// Starts the scripted effect with the current durations.
    /// </summary>
    public void TimeScale()
    {
        timescaling = true;
    }
}
