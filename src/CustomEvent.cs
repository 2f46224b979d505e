/*
 * Forwards its serialized key string to EventPush.PushEvent whenever PushEvent is called.
 */
using UnityEngine;

public class CustomEvent : MonoBehaviour {
	public string key;

	public void PushEvent()
	{
		EventPush.PushEvent(key);
	}
}
