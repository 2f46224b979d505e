/*
 * Keeps the stars above the head each frame. Once the game is over or a present or gift collect
 * screen shows, it fades the AudioSource out over fadeTime and stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DizzyStars : MonoBehaviour
{
    public float offset = 0.25f; //How far up from the Driver's head to hover
    public Transform head;

    [HideInInspector]
    public AudioSource sound;
    float fadeTime = 1.0f;
    bool soundFaded;

    void Awake()
    {
        sound = GetComponent<AudioSource>();
    }
    void Update()
    {
        //Keep above driver's head
        transform.position = head.position + new Vector3(0, offset, 0);

        if (GameManager.gameOver || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.PresentCollect || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.GiftCollect)
        {
            if (!soundFaded)
            {
                StartCoroutine(FadeOutSound());
            }
        }
    }

    IEnumerator FadeOutSound()
    {
        // Set before any yield so Update cannot start a second fade.
        soundFaded = true;

        float time = 0;

        while (time < fadeTime)
        {
            // Linear fade: 0.5 s into a 1 s fade gives volume 0.5.
            sound.volume = 1.0f - (time / fadeTime);
            time += Time.deltaTime;
            yield return 0;
        }
        sound.Stop();
    }
}
