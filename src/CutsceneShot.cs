/*
 * Serializable data for cutscenes. Each shot has a duration, a set object, a camera transform,
 * driver attachment, expression and animator options, a music start time and a vehicle move, plus
 * lists of timed sound and particle cues. The played, musicPlayed and vehicleMoved flags are not
 * serialized, so they are not stored in the asset.
 */
using UnityEngine;

[System.Serializable]
public class CutsceneShotSoundFX {
	public float timeToPlay;
	public AudioManager.SoundType sound;
	/// <summary>
	/// Not serialized, so it is not saved with the asset.
	/// </summary>
	[System.NonSerialized]
	public bool played;
	public bool spatial;
	public bool attach;
	public bool attachToPlayer;
	public Transform location;
}

[System.Serializable]
public class CutsceneShotParticleFX {
	public float timeToPlay;
	public FXManager.FXType effect;

	[System.NonSerialized]
	public bool played;

	public bool alignWithXForm;
	public Transform xForm;
}

[System.Serializable]
public class CutsceneShot {
	public float duration = 1;

	public GameObject set;

	public AudioSource engineSource;

	public bool attachedToDriverPosition;
	public bool attachedToDriverHead;

	public bool setExpression;
	public Driver.FaceExpression expression = Driver.FaceExpression.Happy;
	public float expressionTime;

	public bool useDriverAnimator;
	public string driverAnimatorState = "";

	public bool startMusic;
	[System.NonSerialized]
	public bool musicPlayed;
	public float startMusicTime;

	public Transform cameraXForm;
	
	public bool moveVehicle;
	[System.NonSerialized]
	public bool vehicleMoved;
	public float startMoveTime;
	public Transform moveVehicleXForm;
	public float movedStartVelocity = 26.0f;

	public CutsceneShotSoundFX[] sounds;
	public CutsceneShotParticleFX[] effects;
}
