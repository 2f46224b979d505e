/*
 * Plays a scripted intro made of timed shots when GameManager raises onStartCutScene.
 * StartCustScene fades in, raises onCutSceneStarted, hides the frontend camera, enables the
 * driver's Animator and starts the ShotSequence coroutine. Each shot activates its set and
 * publishes its camera through activeCameraXForm and onCameraChanged. It then advances its own
 * clock every frame to fire sounds, effects, a vehicle move, music and a driver expression once
 * their times pass. CutsceneOver runs after the last shot, or from Update when input arrives after
 * the skip key exists; in test mode it brings back the frontend camera instead of raising
 * onCutSceneEnded.
 */
using System;
using System.Collections;
using UnityEngine;

public class Cutscene : MonoBehaviour
{
    /// <summary>
    /// Assigned in OnEnable, so it refers to the most recently enabled Cutscene.
    /// </summary>
    public static Cutscene instance;
    public CutsceneShot[] shots;
    public GameObject frontendCamera;
    /// <summary>
    /// Ticking this in the Inspector makes Update replay the shots once and set testing, which then
    /// stays true for this instance.
    /// </summary>
    public bool test;
    bool testing;

    public AudioClip engineSound;
    [HideInInspector]
    public AudioSource engineSource;
    /// <summary>
    /// When assigned, its time is reset to 0 at the start and later handed to
    /// AudioManager.StartMusic, so the game track picks up where this source had reached.
    /// </summary>
    [NonSerialized]
    public AudioSource music;

    Animator driverAnimator;
    Transform driverPosition;

    /// <summary>
    /// Set to the current shot's cameraXForm before onCameraChanged fires, so handlers can read it
    /// inside the event.
    /// </summary>
    public static Transform activeCameraXForm;

    public static event Action onCutSceneStarted;
    public static event Action onCutSceneEnded;
    public static event Action onCameraChanged;

    float timeIntroStarted;

    /// <summary>
    /// True from StartCustScene until CutsceneOver; the test replay never sets it, so a test run
    /// cannot be skipped.
    /// </summary>
    bool checkForSkip;

    //Current Shot's Time
    float currentShotTime;

    //Player's Vehicle
    Vehicle playerVehicle;

    void OnEnable()
    {
        instance = this;

        // Removed again in OnDisable so the static event does not call into a disabled component.
        GameManager.onStartCutScene += StartCustScene;

        if (GameManager.instance != null)
        {
            engineSound = GameManager.instance.playerVehicle.runningClip;
            engineSource = GameManager.instance.playerVehicle.engineSoundSource;
            driverPosition = GameManager.instance.playerVehicle.transform.Find("Body/DriverPosition");
        }
    }

    void Start()
    {
    }

    void OnDisable()
    {
        GameManager.onStartCutScene -= StartCustScene;
    }

    void StartCustScene()
    {
        Fader.instance.FadeIn(0.25f, true);

        if (onCutSceneStarted != null)
        {
            onCutSceneStarted();
        }

        frontendCamera.SetActive(false);
        // Must be set before ShotSequence starts, because shots with useDriverAnimator call Play
        // on it.
        driverAnimator = GameManager.instance.playerVehicle.myDriver.GetComponent<Animator>();
        driverAnimator.enabled = true;

        playerVehicle = GameManager.instance.playerVehicle;

        StartCoroutine(ShotSequence());

        // StartCoroutine runs ShotSequence up to its first yield before returning, so the first
        // shot is already set up and has ticked once when these two fields are set.
        timeIntroStarted = Time.time;
        checkForSkip = true;
    }

    /// <summary>
    /// Called every frame of a shot; each sound plays once, on the first frame the shot clock
    /// reaches its timeToPlay, and is then marked played.
    /// </summary>
    void EvaluateSounds(CutsceneShot shot)
    {
        for (int s = 0; s < shot.sounds.Length; s++)
        {
            //See is it's time to play
            if (currentShotTime >= shot.sounds[s].timeToPlay && !shot.sounds[s].played)
            {
                //Determine if we should attach to the player's head
                if (shot.sounds[s].attachToPlayer)
                {
                    // Replaces the stored location with the driver's head so the sound follows the
                    // head.
                    shot.sounds[s].location = playerVehicle.myDriver.driversHead.transform;
                }

                AudioManager.instance.PlaySoundEffect(shot.sounds[s].sound, shot.sounds[s].spatial, shot.sounds[s].attach, shot.sounds[s].location != null ? shot.sounds[s].location : null);
                shot.sounds[s].played = true;
            }
        }
    }

    void EvaluateEffects(CutsceneShot shot)
    {
        for (int e = 0; e < shot.effects.Length; e++)
        {
            //See if it's time to play this effect
            if (currentShotTime >= shot.effects[e].timeToPlay && !shot.effects[e].played)
            {
                // Spawns at the effect transform's position, using its rotation only when
                // alignWithXForm is set.
                FXManager.instance.CreateFX(shot.effects[e].effect, shot.effects[e].xForm.position, shot.effects[e].alignWithXForm ? shot.effects[e].xForm.rotation : Quaternion.identity);
                shot.effects[e].played = true;
            }
        }
    }

    /// <summary>
    /// Walks the shots in array order, one frame per loop pass. Example: a 2 s shot at 60 fps runs
    /// about 120 passes, and a sound with timeToPlay 0.5 fires on roughly the 30th. The clock is
    /// advanced before checking, so a time of 0 fires on the first pass.
    /// </summary>
    IEnumerator ShotSequence()
    {
        //If we have a music time, reset it to the beginning
        if (music != null)
        {
            music.time = 0;
        }

        for (int s = 0; s < shots.Length; s++)
        {
            //if not the first shot, disable the last shot
            if (s != 0)
            {
                // Only the previous set is turned off here; the final set is turned off in
                // CutsceneOver.
                shots[s - 1].set.SetActive(false);
            }
            // Copies the player's engine clip, current pitch and running volume onto the shot's
            // own looping source.
            if (shots[s].engineSource != null)
            {
				shots[s].engineSource.clip = engineSound;
                shots[s].engineSource.pitch = engineSource.pitch;
                shots[s].engineSource.volume = GameManager.instance.playerVehicle.runningVolume;
                shots[s].engineSource.loop = true;
            }

            //Play the correct animation
            if (shots[s].driverAnimatorState != "")
            {
                if (shots[s].useDriverAnimator)
                {
                    driverAnimator.Play(shots[s].driverAnimatorState, 0, 0);
                }
                else
                {
                    shots[s].set.GetComponent<Animator>().SetTrigger(shots[s].driverAnimatorState);
                }
            }

            //Parent to the driver
            if (shots[s].attachedToDriverPosition)
            {
                // Snaps the set onto DriverPosition with zero local offset and rotation.
                shots[s].set.transform.parent = driverPosition;
                shots[s].set.transform.localPosition = Vector3.zero;
                shots[s].set.transform.localEulerAngles = Vector3.zero;
            }
            if (shots[s].attachedToDriverHead)
            {
                // Applied after the DriverPosition parenting, so it wins when both flags are set;
                // only position is zeroed, and the local rotation is kept.
                shots[s].set.transform.parent = GameManager.instance.playerVehicle.myDriver.driversHead.transform;
                shots[s].set.transform.localPosition = Vector3.zero;
            }

            //Turn on the correct scene
            shots[s].set.SetActive(true);

            activeCameraXForm = shots[s].cameraXForm;

            //Invoke our camera changed message
            if (onCameraChanged != null)
            {
                onCameraChanged();
            }

            //Reset current shot time
            currentShotTime = 0;

            // A duration of 0 or less skips this loop and its yield, so the next shot replaces
            // this one within the same frame.
            while (currentShotTime < shots[s].duration)
            {
                currentShotTime += Time.deltaTime;

                //Update Sounds
                if (shots[s].sounds.Length > 0)
                {
                    EvaluateSounds(shots[s]);
                }
                //Update Effects
                if (shots[s].effects.Length > 0)
                {
                    EvaluateEffects(shots[s]);
                }

                //Check if we should move the vehicle
                if (shots[s].moveVehicle && !shots[s].vehicleMoved && currentShotTime >= shots[s].startMoveTime)
                {
                    // Moves the car only once per shot because of vehicleMoved. It also turns off
                    // attract mode and launches the car forward at the shot's start velocity.
                    playerVehicle.MoveVehicle(shots[s].moveVehicleXForm.position, shots[s].moveVehicleXForm.rotation);
                    // The position comes from MoveVehicle with the shot's transform pose, and the
                    // speed from movedStartVelocity along the car's new forward.
                    playerVehicle.attractMode = false;
                    playerVehicle.rBody.velocity = playerVehicle.transform.forward * shots[s].movedStartVelocity;

                    shots[s].vehicleMoved = true;
                }

                //Check if we should start the music
                if (shots[s].startMusic && !shots[s].musicPlayed && currentShotTime >= shots[s].startMusicTime)
                {
                    if (music != null)
                    {
                        // Resumes the game music at the cutscene source's position, then
                        // deactivates that source's object, which stops its playback.
                        AudioManager.instance.StartMusic(music.time);
                        music.gameObject.SetActive(false);
                    }
                    else
                    {
                        AudioManager.instance.StartMusic(0);
                    }

                    shots[s].musicPlayed = true;
                }

                //Check if we should set our piloting expression
                if (shots[s].setExpression && currentShotTime >= shots[s].expressionTime)
                {
                    GameManager.instance.playerVehicle.myDriver.ChangeExpression(shots[s].expression);
                }

                // Waits one frame before advancing the shot clock again.
                yield return 0;
            }
        }

        CutsceneOver();
    }

    void CutsceneOver()
    {
        // The analytics event is pushed only when both AppsflyerManager conditions hold.
        if (AppsflyerManager.FirstNonQuitGame && AppsflyerManager.FirstNonQuitGameTimes == 0)
        {
            EventPush.PushEvent("first_login_finish_video");
        }

        if (onCutSceneEnded != null && !testing)
        {
            onCutSceneEnded();
        }

        checkForSkip = false;
        // Update allows skipping only when this key exists, so a run can be skipped only after
        // some earlier run reached this point.
        PlayerPrefs.SetInt("CutsceneSkippable", 1);

        if (testing)
        {
            // Test replays turn off the last set and restore the frontend camera without touching
            // the driver.
            shots[shots.Length - 1].set.SetActive(false);
            frontendCamera.SetActive(true);
        }
        else
        {
            shots[shots.Length - 1].set.SetActive(false);
            // Bikes keep their driver Animator enabled.
            if (!GameManager.instance.playerVehicle.isBike)
            {
                driverAnimator.enabled = false;
            }

            if (GameManager.instance != null)
            {
                GameManager.instance.playerVehicle.myDriver.ChangeExpression(Driver.FaceExpression.Shock);
            }
        }
    }

    void Update()
    {
        if (checkForSkip)
        {
            // Any touch currently on the screen counts, not just one that began this frame.
            if (Input.GetMouseButtonDown(0) || Input.touches.Length > 0 || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
            {
                // Time.time is fixed within a frame, so input on the same frame that
                // StartCustScene ran is ignored.
                if (PlayerPrefs.HasKey("CutsceneSkippable") && Time.time - timeIntroStarted > 0.0f)
                {
                    // The sequence may be in the middle of any shot, so every set is turned off.
                    for (int s = 0; s < shots.Length; s++)
                    {
                        shots[s].set.SetActive(false);
                    }
                    // The ShotSequence coroutine is stopped here, and CutsceneOver clears
                    // checkForSkip, so this block runs only once.
                    StopAllCoroutines();
                    CutsceneOver();
                    // Restarts the music from the beginning, even if a shot had already started
                    // it.
                    AudioManager.instance.StartMusic(0);
                }
            }
        }

        //For testing
        if (test)
        {
            // testing keeps CutsceneOver from raising onCutSceneEnded for this replay.
            testing = true;
            test = false;

            frontendCamera.SetActive(false);
            StartCoroutine(ShotSequence());
        }
    }
}
