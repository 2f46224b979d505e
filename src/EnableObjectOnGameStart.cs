using UnityEngine;

//Used to enable or disable an object when the game is started. Mainly used to enable/disable the main menu screen depending on whether the 
//game has been started to stop it/show it on the car crash animations.
public class EnableObjectOnGameStart : MonoBehaviour
{
	public GameObject theObject;
	public bool state = true;

	void OnEnable()
	{
		GameManager.onGameStarted += EnableObject;
	}

	void OnDisable()
	{
		GameManager.onGameStarted -= EnableObject;
	}

	void EnableObject()
	{
		// Sets the object to state, so state false hides it when the game starts.
		theObject.SetActive(state);
	}
}
