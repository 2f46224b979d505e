/*
 * Keeps a fixed ring of AudioSource objects and plays one-shot clips on them in round-robin order.
 * Play configures the next slot for 2D or 3D output and then advances the index. Update rescales
 * the pitch of time-scaled sources each frame and resets stopped sources to pitch 1. A source that
 * is playing and marked important is never cut off. Any source destroyed along with a parent it
 * was attached to is rebuilt by EnsureSource.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class AudioSourcePoolObject
{
    /// <summary>
    /// Marks a clip that a later Play must not interrupt while it is still playing.
    /// </summary>
    public bool important = false;
    public AudioSource source;
    public bool timeScale = true;
    public float volume = 1f;
    /// <summary>
    /// Base pitch before time scaling, kept separately so Update can reapply the time scale each
    /// frame.
    /// </summary>
    public float pitch = 1f;
}

public class AudioSourcePool : MonoBehaviour
{
    public AudioMixerGroup mixerGroup;
    public static AudioSourcePool instance;
    public int numSources = 16;
    public AudioSourcePoolObject[] sources;
    /// <summary>
    /// Slot to be used by the next Play call; it wraps modulo numSources, so with 16 sources slot
    /// 15 is followed by 0.
    /// </summary>
    private int nextIndex;

    void Awake()
    {
        // Sources are created here and recreated if destroyed with a parent; mixerGroup is applied only at creation.
        sources = new AudioSourcePoolObject[numSources];
        for (int i=0; i<numSources; i++)
        {
            sources[i] = new AudioSourcePoolObject();
            EnsureSource(i);
        }

        instance = this;
    }
    
    void Update()
    {
        // EnsureSource runs first, so a source destroyed with an attached parent is replaced
        // before its properties are read.
        for (int i=0; i<sources.Length; i++)
        {
            EnsureSource(i);
            if (sources[i].timeScale && sources[i].source.isPlaying)
            {
                sources[i].source.pitch = sources[i].pitch * Time.timeScale;
            }
            // Restore scaled audio source to base pitch once it has stopped playing
            else if (!sources[i].source.isPlaying)
            {
                sources[i].source.pitch = 1f;
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// A recreated slot has its important flag cleared, because the sound it held no longer exists.
    /// </summary>
    private void EnsureSource(int i)
    {
        if (sources[i].source == null)
        {
            GameObject sObj = new GameObject();
            sObj.name = "Source_" + i.ToString();
            sObj.transform.parent = transform;
            sources[i].source = sObj.AddComponent<AudioSource>();
            sources[i].source.outputAudioMixerGroup = mixerGroup;
            sources[i].important = false;
        }
    }

    /// <summary>
    /// If the next slot holds an important sound that is still playing, the new sound is dropped
    /// and only the index advances. For 3D playback, _parentSource must be supplied: attaching
    /// reparents the source to it, and otherwise only its position is copied.
    /// </summary>
    public void Play(AudioClip clip, float _volume, float _pitch, bool _spatial3D, bool _attach, Transform _parentSource, bool _timeScale, bool _important)
    {
        EnsureSource(nextIndex);
        // Don't pre-empt ongoing important sounds
        if (sources[nextIndex].source.isPlaying && sources[nextIndex].important)
        {
            nextIndex = (nextIndex + 1) % numSources;
            return;
        }

        // The slot's flags and base pitch are stored here so Update and later Play calls see this
        // clip's settings.
        sources[nextIndex].important = _important;

        if (_spatial3D)
        {
            sources[nextIndex].source.spatialBlend = 1f;
            sources[nextIndex].source.minDistance = 10f;
            sources[nextIndex].source.maxDistance = 50f;

            if (_attach)
            {
                sources[nextIndex].source.transform.parent = _parentSource;
                sources[nextIndex].source.transform.localPosition = Vector3.zero;
            }
            else
            {
                sources[nextIndex].source.transform.position = _parentSource.position;
            }
        }
        else
        {
            sources[nextIndex].source.spatialBlend = 0f;
            sources[nextIndex].source.minDistance = 15f;
            sources[nextIndex].source.transform.position = Vector3.zero;
        }

        sources[nextIndex].source.clip = clip;
        sources[nextIndex].source.volume = _volume;
        sources[nextIndex].timeScale = _timeScale;
        sources[nextIndex].pitch = _pitch;
        if (sources[nextIndex].timeScale)
        {
            sources[nextIndex].source.pitch = _pitch * Time.timeScale;
        }
        else
        {
            sources[nextIndex].source.pitch = _pitch;
        }

        sources[nextIndex].source.Play();

        nextIndex = (nextIndex + 1) % numSources;
    }
}
