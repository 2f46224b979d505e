/*
 * Drops a spinning bomb above and behind the driver once the driver comes to rest, burns its fuse
 * for the effect's duration, then explodes. While enabled, ActivateBomb listens to
 * Driver.OnBecameRested, and the firing flag stops a later rest event from starting a second bomb.
 * BurnFuse animates the fuse and starts the timer UI before calling Explode. Explode launches the
 * driver unless in ghost mode, destructs props in range, releases the debris and hides the bomb,
 * then stops listening for rest events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BombBoost : CrashEffect {
	public float force;
	public float radius;

	public LayerMask forceMask;	

	private GameObject fuseFX;
	private Transform bomb;
	
	private bool firing;

	private AudioSource sound;

	public AnimationCurve bombBurst;

	private int destructableLayer;
	private int destructableSmallLayer;

	ParticleSystem debris;

	/// <summary>
	/// base.Awake runs only when driver is still unset, because it reads the player's driver and
	/// ghost flag from GameManager.
	/// </summary>
	void Awake() {
	    if (!driver) {
			base.Awake();
		}
		bomb = transform.Find("Bomb");
		fuseFX = transform.Find("Bomb/Fuse/FX").gameObject;
		debris = bomb.Find("Debris").GetComponent<ParticleSystem>();
		destructableLayer = LayerMask.NameToLayer("Destructible");
		destructableSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
		sound = transform.Find("Bomb/Sound").GetComponent<AudioSource>();
	}

	void OnEnable() {
		Driver.OnBecameRested += ActivateBomb;
	}

	/// <summary>
	/// Left empty because the bomb starts from the rest event, not from Initialize.
	/// </summary>
	public override void TriggerEffect() {
		// DO NOTHING
	}

	void ActivateBomb() {
		if (firing) {
			return;
		}
		
		bomb = transform.Find("Bomb");

		// Snap the item to above the top of the player
		bomb.transform.position = driver.mainBody.position - (Vector3.forward*1.5f) + (Vector3.up*4.0f);
		bomb.gameObject.SetActive(true);
	    // Each torque component is a random value from 0 to 500 applied as an impulse, so the spin
	    // differs on every drop.
	    bomb.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.value, Random.value, Random.value)*500.0f, ForceMode.Impulse);

	    firing = true;

		StartCoroutine(BurnFuse());
	}

	IEnumerator BurnFuse() {
		fuseFX.SetActive(true);

		sound.Play();

        ActivateUI();

		Transform fuseXForm = bomb.Find("Fuse");
		float timer = 0;
		while (timer<1) {
			// timer goes from 0 to 1 over duration seconds, so with a duration of 3 the fuse
			// shortens from y 0.3 to 0.15 over about 3 seconds.
			timer += Time.deltaTime / duration;
			fuseXForm.localPosition = Vector3.Lerp(new Vector3(0, 0.3f, 0), new Vector3(0, 0.15f, 0), timer);
			yield return null;
		}

		// The sound is a child of Bomb, which is deactivated in Explode; moving it to the effect
		// root lets it keep playing after that.
		sound.transform.parent = transform;
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, true, true, GameManager.instance.playerVehicle.myDriver.driversHead.transform);

		Explode();
	}
		
	void Explode() {
		FXManager.instance.CreateFX(FXManager.FXType.Explosion, bomb.position, Quaternion.identity);
		FXManager.instance.CreateFX(FXManager.FXType.Spark, bomb.position, Quaternion.identity);

		if (!bGhost) {
			// The launch is forward plus 0.3 up, scaled by force; a force of 20 gives (0, 6, 20).
			GameManager.instance.playerVehicle.myDriver.SetPhysicsState(false, ((Vector3.forward)+(Vector3.up*0.3f))*force, true, true);
		}

		// DESTRUCT
		Collider[] cols = Physics.OverlapSphere(bomb.position, radius, forceMask, QueryTriggerInteraction.Collide);
		foreach (Collider col in cols) {
			if (col.gameObject.layer == destructableLayer || col.gameObject.layer == destructableSmallLayer) {
				// The prop is looked up through the collider's parent, so every collider on a
				// destructible layer needs a parent transform.
				DestructibleProp prop = col.gameObject.transform.parent.GetComponentInChildren<DestructibleProp>();
				if (prop != null) {
					prop.Destruct(bomb.GetComponent<Collider>(), true);
				}
			}
		}

		// Remove from parenting
		debris.transform.parent = null;
		// The debris leaves the bomb's hierarchy so it can still play after the bomb is
		// deactivated. It is aimed forward and tilted upward.
		debris.transform.forward = Vector3.forward + (Vector3.up*0.6f);
		debris.Play();

		bomb.gameObject.SetActive(false);
		
		// The handler is removed here as well as in OnDisable, so later rests while the effect
		// stays enabled do nothing.
		Driver.OnBecameRested -= ActivateBomb;
	}

	void OnDisable() {
		Driver.OnBecameRested -= ActivateBomb;
	}
}
