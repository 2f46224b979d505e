/*
 * Keeps this object alive through scene loads, then unsubscribes and destroys it once the Main
 * scene has loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingObject : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex == (int)SceneEnum.Main)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Destroy(gameObject);
        }
    }
}
