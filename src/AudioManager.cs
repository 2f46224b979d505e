/*
 * Plays sound effects, music, ambience and an outro through the scene's audio objects. Awake
 * builds a lookup table indexed by sound type and restores the sound and music preferences.
 * PlaySoundEffect resolves a type through that table and hands a random clip to the shared
 * AudioSourcePool. The music flags shared by the methods work together: musicPlaying records that
 * play was requested, musicEnabled records the user's choice, and outroPlayed locks out further
 * outro calls and pitch changes. Every frame in the main scene, the music pitch follows the time
 * scale, and a heartbeat object is shown while time is slowed or sped up.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SoundEffect
{
    public AudioManager.SoundType type;

    public AudioClip[] clips;
    private int lastIndex;

    public float volume = 1f;
    public float pitch = 1f;
    public bool timeScalePitch = true;
    public bool important = false;

    // Prevent the same index playing if there are more than one in the array
    public AudioClip GetRandomClip()
    {
        if (clips.Length == 1)
        {
            return clips[0];
        }
        else if (clips.Length > 1)
        {
            int index = Random.Range(0, clips.Length);
            if (index == lastIndex)
            {
                index++;
                if (index == clips.Length)
                {
                    index = 0;
                }
            }

            lastIndex = index;
            return clips[lastIndex];
        }

        return null;
    }
}

public class AudioManager : MonoBehaviour
{
    public bool mainScene = true;
    bool soundEnabled = true;
    /// <summary>
    /// Values are byte-sized because Awake and PlaySoundEffect index the lookup table by the byte
    /// value minus the smallest configured type.
    /// </summary>
    public enum SoundType : byte
    {
        None = 0,

        // Common UI SFX - Put all UI audio here to prevent accidental id collisions
        UI_Button_Forward=1,
        UI_Button_Back=2,
        UI_Error=3,
        UI_Click=4,
        UI_Select=5,
        UI_WooshIn=6,
        UI_WooshOut=7,
        UI_ToggleOn=8,
        UI_ToggleOff=9,

        // Game Audio
        Crash = 64,
        PlayerScream,
        PlayerHurt,
        SmallDustImpact,
        CoinPickup,
        DistantExplosion,
        TreeHit,
        ShieldPickup,
        PressPedal,
        ShortScream,
        GrassHit,
        ShieldPickupOff,
        TimePickupOn,
        TimePickupOff,
        WaterSplash,
        MissileLaunch,
        MissilePickup,
        PresentAwardSmall,
        PresentAwardMedium,
        PresentAwardLarge,
        LMG,
        ArmorHit
    }

    public static AudioManager instance;
    public SoundEffect[] soundEffects;
    /// <summary>
    /// These hold the lowest and highest configured type values, which bound the valid range of the
    /// sortedEffects table.
    /// </summary>
    private int effectMin, effectMax;
    private SoundEffect[] sortedEffects;

    [System.NonSerialized]
    public GameObject music;
    public GameObject ambience;
    public AudioClip outroClip;
    private bool outroPlayed = false;
    public float outroDelay = 1f;
    bool musicPlaying = false;
    [System.NonSerialized]
    public bool musicEnabled = true;
    private AudioSource musicSource;
    private AudioSource ambienceSource;
    public bool loadAmbient = true;
    /// <summary>
    /// This object is only looked up in the main scene, which matches the mainScene guard in
    /// Update.
    /// </summary>
    private GameObject heartBeatSource;

    private float defaultVolume = 0.7f;
    private bool dipped;

    void Awake()
    {
        instance = this;

        music = transform.Find("Music").gameObject;
        musicSource = music.GetComponent<AudioSource>();
        ambience = transform.Find("Ambience").gameObject;
        ambienceSource = ambience.GetComponent<AudioSource>();

        if (mainScene)
        {
            heartBeatSource = transform.Find("HeartBeat").gameObject;
        }

        // The table spans only the configured range. For example, with types 64 and 66 configured,
        // min is 64, max is 66 and the length is 3. Slot 1 stays null, so PlaySoundEffect skips
        // type 65. If two entries share a type, the later one overwrites the earlier.
        effectMin = int.MaxValue;
        effectMax = 0;
        for (int i=0; i<soundEffects.Length; i++)
        {
            effectMin = Mathf.Min(effectMin, (byte)soundEffects[i].type);
            effectMax = Mathf.Max(effectMax, (byte)soundEffects[i].type);
        }

        int numEffects = (effectMax + 1) - effectMin;
        sortedEffects = new SoundEffect[numEffects];
        foreach (SoundEffect effect in soundEffects)
        {
            sortedEffects[(byte)effect.type - effectMin] = effect;
        }

        // A missing key reads as the default, so sound is on unless "sound_off" is nonzero, and
        // music is on unless "Music" is set to something other than 1.
        soundEnabled = (PlayerPrefs.GetInt("sound_off", 0) == 0);
        AudioListener.volume = soundEnabled ? 1 : 0;
        musicEnabled = (PlayerPrefs.GetInt("Music", 1) == 1);
        music.gameObject.SetActive(musicEnabled);
    }

    void Start()
    {
        if (loadAmbient && ThemeInfo.current.ambienceSound != null)
        {
            ambienceSource.clip = Resources.Load<AudioClip>("Common/Sounds/" + ThemeInfo.current.ambienceSound);
            ambienceSource.Play();
        }

        // Theme index 7 gets its own music clip at full volume instead of the 0.7 default. The
        // null check below loads the resource-root music only when no clip was set by this branch
        // or beforehand.
        if (ThemeInfo.currentIndex == 7)
        {
            musicSource.clip = Resources.Load<AudioClip>("Common/Music_Christmas");
            defaultVolume = 1f;
            musicSource.volume = defaultVolume;
        }
        if (musicSource.clip == null)
        {
            musicSource.clip = Resources.Load<AudioClip>(Global.ResourceRoot + "/Music");
        }
        outroClip = Resources.Load<AudioClip>(Global.ResourceRoot + "/Music_Outro");
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
    
    /// <summary>
    /// Types outside the configured range, and gaps in the table, are ignored silently. The spatial
    /// and attach options are passed straight through to the pool.
    /// </summary>
    public void PlaySoundEffect(SoundType type, bool spatial3D=false, bool attach=false, Transform parentSource=null)
    {
        if ((byte)type < effectMin || (byte)type > effectMax)
        {
            return;
        }
        SoundEffect effect = sortedEffects[(byte)type - effectMin];
        if (effect != null)
        {
            AudioSourcePool.instance.Play(effect.GetRandomClip(), effect.volume, effect.pitch, spatial3D, attach, parentSource, effect.timeScalePitch, effect.important);
        }
    }

    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }

    public bool IsMusicEnabled()
    {
        return musicEnabled;
    }

    /// <summary>
    /// Each call toggles between half and full default volume. With the 0.7 default, the first call
    /// gives 0.35 and the second gives 0.7 again.
    /// </summary>
    public void DipMusic()
    {
        if (!dipped)
        {
            musicSource.volume = defaultVolume * 0.5f;
            dipped = true;
        }
        else
        {
            musicSource.volume = defaultVolume;
            dipped = false;
        }
    }
    
    public bool ToggleMusic()
    {
        if (musicEnabled)
        {
            music.SetActive(false);
            musicEnabled = false;
            // Turning music off stores 0. Turning it on deletes the key, so Awake reads the
            // default of 1.
            PlayerPrefs.SetInt("Music", 0);
        }
        else
        {
            music.SetActive(true);
            musicEnabled = true;
            PlayerPrefs.DeleteKey("Music");
            
            // Playback resumes only if StartMusic was requested and not stopped while music was
            // disabled.
            if (musicPlaying)
            {
                musicSource.Play();
            }
        }
        return musicEnabled;
    }

    public void EnableSound(bool enable)
    {
        if (soundEnabled == enable) { return; }

        if (enable)
        {
            PlayerPrefs.DeleteKey("sound_off");
        }
        else
        {
            PlayerPrefs.SetInt("sound_off", 1);
        }
        PlayerPrefs.Save();

        soundEnabled = enable;
        AudioListener.volume = enable ? 1 : 0;
    }

    /// <summary>
    /// musicPlaying is set even when music is disabled, so ToggleMusic can start the track later.
    /// The start time is applied after Play.
    /// </summary>
    public void StartMusic(float startTime=0f)
    {
        musicPlaying = true;
        if (musicEnabled)
        {
            musicSource.loop = true;
            musicSource.Play();
            musicSource.time = startTime;
        }
    }

    public void StopMusic()
    {
        musicPlaying = false;
        if (musicEnabled)
        {
            musicSource.Stop();
        }
    }

    /// <summary>
    /// The outro runs at most once and is refused during a slow-down. The delayed form stops the
    /// music at once and starts the outro clip after outroDelay, provided music is still enabled
    /// and no slow-down is active.
    /// </summary>
    public void PlayOutro(bool delayed=true)
    {
        if (outroPlayed || TimeScaleController.instance.slowDown) { return; }

        if (delayed)
        {
            StartCoroutine(DelayOutro());
        }
        else
        {
            outroPlayed = true;
            musicPlaying = false;
            musicSource.Stop();
            if (musicEnabled && !TimeScaleController.instance.slowDown)
            {
                musicSource.loop = false;
                musicSource.clip = outroClip;
                musicSource.Play();
            }
        }
    }

    /// <summary>
    /// Replaces the clips of the first table entry with the given type. Types with no configured
    /// entry are left unchanged.
    /// </summary>
    public void SetClipArray(AudioClip[] clips, SoundType type)
    {
        foreach (SoundEffect effect in sortedEffects)
        {
            if (effect == null) { continue; }
            if (effect.type == type)
            {
                effect.clips = clips;
                return;
            }
        }
    }

    IEnumerator DelayOutro()
    {
        outroPlayed = true;
        musicPlaying = false;
        musicSource.Stop();

        // WaitForSeconds uses scaled time, so a slowed time scale lengthens this delay.
        yield return new WaitForSeconds(outroDelay);
        if (musicEnabled && !TimeScaleController.instance.slowDown)
        {
            musicSource.loop = false;
            musicSource.clip = outroClip;
            musicSource.Play();
        }
    }
    
    void Update()
    {
        if (mainScene)
        {
            if (outroPlayed)
            {
                musicSource.pitch = 1f;
                return;
            }

            // Music follows TimeScale. Keeps TimeScale speed up effects and a general sync
            if (TimeScaleController.instance != null)
            {
                // At a time scale of 0.5, the music plays at half pitch.
                musicSource.pitch = Time.timeScale;

                if (TimeScaleController.instance.slowTimeMode || TimeScaleController.instance.slowDown || TimeScaleController.instance.speedUp)
                {
                    // The heartbeat is shown only while the player has not crashed and no replay
                    // is playing.
                    if (!heartBeatSource.activeInHierarchy && !GameManager.instance.playerVehicle.crashed && !BrakesReplayManager.PlayingReplay())
                    {
                        heartBeatSource.SetActive(true);
                    }
                }
                else
                {
                    if (heartBeatSource.activeInHierarchy)
                    {
                        heartBeatSource.SetActive(false);
                        musicSource.pitch = Time.timeScale;
                    }
                }
            }
        }
    }
}
