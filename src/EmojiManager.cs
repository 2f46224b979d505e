/*
 * Shows a random emoji above the vehicle in reaction to static game events: hits, crashes, pickups
 * and coming near the start position. Awake subscribes the handlers and OnDestroy removes them, so
 * the static events keep no destroyed instance. Each trigger first resets by deactivating the
 * object and animator, then reactivates both and plays a clip. SetEmojiSet must run before any
 * trigger, since every handler indexes currentEmojiSet.
 */
using UnityEngine;

public class EmojiManager : MonoBehaviour {
	[SerializeField] Sprite[] failyEmojis;
	[SerializeField] Sprite[] anitaEmojis;
	[SerializeField] SpriteRenderer background;
	[SerializeField] SpriteRenderer emoji;
	[SerializeField] Animator animator;
	Vector3 startPosition;
	bool isShownHappyFace = false;
	Vector3 rendererPos = Vector3.zero;
	Sprite[] currentEmojiSet;
	bool isScared;

	void Awake () {
		CollisionManager.OnVehicleHit += OnScared;
		Vehicle.OnVehicleMove += UpdatePosition;
		Vehicle.onVehicleCrashed += OnOver;
		VehicleAbilityManager.OnPickUp += OnHappy;
		
		startPosition = background.transform.position;
	}

	public void SetEmojiSet(DriverType type)
	{
		if (type == DriverType.Faily)
		{
			currentEmojiSet = failyEmojis;
		}
		else
		{
			currentEmojiSet = anitaEmojis;
		}

		background.transform.localScale = Vector3.zero;
	}

	void OnDestroy () {
		CollisionManager.OnVehicleHit -= OnScared;
		Vehicle.OnVehicleMove -= UpdatePosition;
		VehicleAbilityManager.OnPickUp -= OnHappy;
		Vehicle.onVehicleCrashed -= OnOver;
	}

	/// <summary>
	/// Follows the vehicle at an offset of -1.2 in x and +2.5 in y; the first time it is within 20
	/// units of the start z it shows a happy face, once per instance.
	/// </summary>
	void UpdatePosition(Vector3 pos) {
		rendererPos.x = pos.x - 1.2f;
		rendererPos.y = pos.y + 2.5f;
		rendererPos.z = pos.z;
		background.transform.position = rendererPos;
		if (Mathf.Abs(pos.z - startPosition.z) <= 20f)
		{
			if (isShownHappyFace)
				return;
			OnHappy();
			isShownHappyFace = true;
		}
	}

	void OnHappy () {
		ResetAnimator();
		animator.enabled = true; //Animator must be enabled to play animation, changing instance vars doesn't count. 
		gameObject.SetActive(true);
		// Random.Range with ints excludes the maximum, so happy uses indices 0-4, scared 5-9 and
		// crash 10-14; each sprite set needs at least 15 entries.
		emoji.sprite = currentEmojiSet[Random.Range(0, 5)];
		animator.Play("TriggerEmoji");
	}

	void OnScared () {
		// isScared blocks repeats until ResetAnimator runs, which every other emoji trigger calls.
		if (isScared) 
			return;
		ResetAnimator();
		animator.enabled = true; //Animator must be enabled to play animation, changing instance vars doesn't count. 
		gameObject.SetActive(true);
		isScared = true;
		emoji.sprite = currentEmojiSet[Random.Range(5, 10)];
		animator.Play("TriggerEmoji");
	}

	void OnOver () {
		ResetAnimator();
		animator.enabled = true; //Animator must be enabled to play animation, changing instance vars doesn't count. 
		gameObject.SetActive(true);
		emoji.sprite = currentEmojiSet[Random.Range(10, 15)];
		animator.Play("TriggerOverEmoji");
	}

	public void ResetAnimator () {
		if (isScared)
		{
			isScared = false;
		}
		gameObject.SetActive(false);
		animator.enabled = false;
	}
}
