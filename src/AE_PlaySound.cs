/*
 * Plays the configured sound effect through the shared AudioManager instance.
 */
using UnityEngine;

public class AE_PlaySound : MonoBehaviour
{
    public AudioManager.SoundType sound;

    public void PlaySound()
    {
        AudioManager.instance.PlaySoundEffect(sound);
    }
}
