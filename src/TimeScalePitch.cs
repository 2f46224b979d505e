using UnityEngine;

public class TimeScalePitch : MonoBehaviour
{

    AudioSource source;
    float startPitch = 1;
	// Use this for initialization
	void Awake ()
    {
        source = GetComponent<AudioSource>();
        startPitch = source.pitch;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Pitch follows game speed, so audio is silent while paused at scale 0.
        source.pitch = startPitch * Time.timeScale;
	}
}
