/*
 * Plays a sound, spawns an effect at xForm's position and rotation, then sends message to
 * objectToMessage; both references must be assigned.
 */
using UnityEngine;

public class AE_PlayFX : MonoBehaviour
{
    public AudioManager.SoundType sound;
    public FXManager.FXType fx;
    public Transform xForm;
    public GameObject objectToMessage;
    public string message;

    public void PlayEffect()
    {
        AudioManager.instance.PlaySoundEffect(sound);
        FXManager.instance.CreateFX(fx, xForm.position, xForm.rotation);
        objectToMessage.SendMessage(message);
    }
}
