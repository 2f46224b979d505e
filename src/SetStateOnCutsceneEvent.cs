/*
 * Turns its own GameObject on or off when a chosen cutscene event fires. The listener is added in
 * OnEnable and removed in OnDisable, so it only reacts while the object is active. If SetState
 * deactivates the object, it also unsubscribes. The value None subscribes nothing.
 */
using UnityEngine;

public class SetStateOnCutsceneEvent : MonoBehaviour
{
	public enum CutsceneEvent {
		None,
		Started,
		CameraChanged,
		Ended
	}
	
	public CutsceneEvent theEvent;
	public bool isActive;
	
	void OnEnable() {
		switch(theEvent) {
		case CutsceneEvent.Started:
			Cutscene.onCutSceneStarted += SetState;
			break;
		case CutsceneEvent.CameraChanged:
			Cutscene.onCameraChanged += SetState;
			break;
		case CutsceneEvent.Ended:
			Cutscene.onCutSceneEnded += SetState;
			break;
		}
	}
	
	void OnDisable() {
		switch(theEvent) {
		case CutsceneEvent.Started:
			Cutscene.onCutSceneStarted -= SetState;
			break;
		case CutsceneEvent.CameraChanged:
			Cutscene.onCameraChanged -= SetState;
			break;
		case CutsceneEvent.Ended:
			Cutscene.onCutSceneEnded -= SetState;
			break;
		}
	}
	
	void SetState() {
		gameObject.SetActive(isActive);
	}
}
