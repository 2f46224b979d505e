/*
 * Plays the splash sound, survives the scene change, and loads the next scene in the background
 * while holding activation until LoadNextScene has been called; it destroys itself once any scene
 * other than the splash scene loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
	public int nextScene;

	private bool animComplete;

	private AsyncOperation sceneLoad;

	private AudioSource sound;

	private void Awake()
	{
		sound = GetComponentInChildren<AudioSource>();
		sound.clip = (AudioClip)Resources.Load(Global.ResourceRoot + "/SplashAudio");
		sound.Play();
		Object.DontDestroyOnLoad(base.gameObject);
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void Start()
	{
		GameManager.LoadSaveGame();
		BrakesGlobal.Create();
		GameManager.ConfigureNextScene(true);
		StartCoroutine(LoadScene());
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.buildIndex != (int)SceneEnum.Splash)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			Object.Destroy(base.gameObject);
		}
	}

	public void LoadNextScene()
	{
		SkyboxRenderer.LoadFromResources();
		animComplete = true;
		// Either order works: if loading hasn't started yet, LoadScene reads animComplete when it
		// creates the operation.
		if (sceneLoad != null)
		{
			sceneLoad.allowSceneActivation = true;
		}
	}

	private IEnumerator LoadScene()
	{
		// World preloading finishes before the scene load begins.
		yield return StartCoroutine(WorldBuilder.PreloadAsync());
		sceneLoad = SceneManager.LoadSceneAsync(nextScene);
		sceneLoad.allowSceneActivation = animComplete;
	}
}
