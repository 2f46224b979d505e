/*
 * Shows the player's shield when the Shield ability turns on. It plays particles, grows the shield
 * mesh over 0.3 s and disables prop collisions. Update watches the remaining shield time and
 * starts a 1 s shrink so the shield vanishes as it expires. A cliff or crash also ends it. Prop
 * collisions come back only when the shrink coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShieldFXController : MonoBehaviour {
	public ParticleSystem fx;
	public GameObject mesh;
	
	float scaleUpDuration = 0.3f;
	float scaleDownDuration = 1f;
	
	Transform meshXForm;
	float shieldDuration;
	Vector3 initScale;
	bool on;
	
	VehicleAbilityManager abilityManager;
	
	void Awake() {
		meshXForm = mesh.transform;
		initScale = meshXForm.localScale;
	}
	
	void OnEnable() {
		VehicleAbilityManager.onPickupStatusChanged += ToggleShield;
		Vehicle.onVehicleCliffed += TurnOff;
		Vehicle.onVehicleCrashed += TurnOff;
	}
	
	void OnDisable() {
		VehicleAbilityManager.onPickupStatusChanged -= ToggleShield;
		Vehicle.onVehicleCliffed -= TurnOff;
		Vehicle.onVehicleCrashed -= TurnOff;
	}
	
	void ToggleShield(Vehicle.Ability type, bool isOn) {
		if(type != Vehicle.Ability.Shield) return;
		// A status change to off is ignored here. Switching off is driven by Update and by the
		// cliff and crash events.
		if(isOn) {
			fx.Play();
			on = true;
			abilityManager = GameManager.instance.playerVehicle.abilityManager;
			shieldDuration = abilityManager.GetAbilityDuration(Vehicle.Ability.Shield);
			// Stopping the coroutines cancels any shrink still running, so a shield picked up
			// again during scale-down starts growing from zero.
			StopAllCoroutines();
			StartCoroutine(ScaleShieldUp());
			GameManager.SetPropCollisionsEnabled(false);
		}
	}
	void Update() {
		// The remaining seconds are the duration times the normalized time left. For example, 10 s
		// × 0.1 = 1 s, which reaches scaleDownDuration and starts the shrink.
		if(on && shieldDuration * abilityManager.GetNormalizedTimeRemaining(Vehicle.Ability.Shield) <= scaleDownDuration) {
			TurnOff();
		}
	}
	
	// Also happens when cliffed or crashed
	void TurnOff() {
		// The guard keeps a crash after expiry, or a repeated event, from replaying the sound or
		// restarting the shrink.
		if(!on) return;
		on = false;
		fx.Stop();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.ShieldPickupOff);
		StartCoroutine(ScaleShieldDown());
	}
	
	IEnumerator ScaleShieldUp() {
		float lerp = 0f;
		Vector3 scale = initScale;
		float t = 0;
		meshXForm.localScale = Vector3.zero;
		mesh.SetActive(true);
		while(lerp < scaleUpDuration) {
			lerp += Time.deltaTime;
			t = lerp / scaleUpDuration;
			// The last frame can overshoot the duration, so t is clamped before scaling.
			if(t > 1) t = 1;
			meshXForm.localScale = scale * t;
			yield return 0;
		}
		meshXForm.localScale = initScale;
	}
		
	IEnumerator ScaleShieldDown() {
		float lerp = 0f;
		Vector3 scale = initScale;
		float t = 0;
		while(lerp < scaleDownDuration) {
			lerp += Time.deltaTime;
			t = 1 - (lerp / scaleDownDuration);
			if(t < 0) t = 0;
			meshXForm.localScale = scale * t;
			yield return 0;
		}
		mesh.SetActive(false);
		// The original scale is restored after hiding the mesh, so the next scale-up starts from a
		// known size.
		meshXForm.localScale = initScale;
		GameManager.SetPropCollisionsEnabled(true);
	}
}
