/*
 * A missile that waits parked at its mount and launches repeatedly while the Missiles ability is
 * active. Enabling it during a game parks it and starts a delayed Launch. Launch either parks it
 * again or releases it with a starting velocity. In flight it takes extra downward force and turns
 * toward its velocity. It explodes on contact, when its lifetime runs out, or when there is no
 * ground beneath it. Each explosion schedules another launch, so the cycle continues until Launch
 * finds the ability off or the vehicle cliffed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Missile : MonoBehaviour
{
    /// <summary>
    /// These are static, so every missile shares the same explosion strength and radius.
    /// </summary>
    public static float explosionForce = 100.0f;
    public static float explosionRadius = 10.0f;

    public LayerMask explosionMask;
    [System.NonSerialized]
    public Transform parentXForm;

    float launchDelay = 0.5f;
    float endLife;
    public float extraGravityForce = 10.0f;
    public float startVelocity = 30.0f;
    public float effectOffset = 1.0f;

    float lifeTime = 3.0f;
    Rigidbody rBody;
	Transform xForm;
	int destructibleTriggerLayer;
	int destructibleSmallLayer;
	int trafficLayer;
	int defaultLayer;
	GameObject exhaust;
	bool exploded;
	bool launched;
	Renderer myMesh;
    TrailRenderer myTrail;
	Collider myCollider;
	float trailStartTime;

    void Awake()
    {
        rBody = GetComponent<Rigidbody>();
        xForm = transform;
        myMesh = GetComponent<MeshRenderer>();
        myTrail = GetComponentInChildren<TrailRenderer>();
        myCollider = GetComponent<Collider>();
        trailStartTime = myTrail.time;
		exhaust = xForm.Find("Exhaust").gameObject;

		trafficLayer = LayerMask.NameToLayer("Vehicle_Traffic");
		destructibleTriggerLayer = LayerMask.NameToLayer("DestructibleTrigger");
		destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
		defaultLayer = LayerMask.NameToLayer("Default");
    }

	void OnEnable()
	{
		if (GameManager.gameStarted)
		{
			DelayLaunch();
		}
	}

	void OnDisable()
	{
	}

	void DelayLaunch()
	{
		xForm.parent = parentXForm;
		xForm.position = parentXForm.position;
		xForm.rotation = parentXForm.rotation;
		myMesh.enabled = true;
		// A zero trail time keeps the trail from drawing a streak while the missile is moved to
		// its mount; Launch restores the original time.
		myTrail.time = 0.0f;
		StartCoroutine(CollectedLaunch());
	}

	IEnumerator CollectedLaunch()
	{
		yield return new WaitForSeconds(launchDelay);
		Launch();
	}

	void Launch()
	{
		// This check runs before every launch, including relaunches, so losing the ability or
		// cliffing ends the cycle here.
		if (
			!GameManager.instance.playerVehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Missiles) || 
			GameManager.instance.playerVehicle.cliffed
		)
		{
			DisableMissile();
			return;
		}
		launched = true;
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.MissileLaunch);
		rBody.interpolation = RigidbodyInterpolation.Interpolate;
		rBody.isKinematic = false;
        myMesh.enabled = true;
        myTrail.time = trailStartTime;
		endLife = Time.time + lifeTime;
		exhaust.SetActive(true);
		Animator animator = parentXForm.GetComponentInParent<Animator>();
		if (animator != null) animator.SetTrigger("Fire");
        xForm.parent = null;
        xForm.localScale	= Vector3.one;
		xForm.position		= parentXForm.position;
		xForm.rotation		= parentXForm.rotation;
		rBody.velocity 		= xForm.forward * startVelocity;
		exploded			= false;
	}

	void FixedUpdate()
	{
		if (!GameManager.gameStarted) return;
		if (launched && !exploded)
		{
			rBody.AddForce(Vector3.down * extraGravityForce, ForceMode.Force);
			AboveGroundCheck();
		}
	}

	void Update()
	{
		if (!GameManager.gameStarted) return;
		if (launched && !exploded)
		{
			// A Slerp factor of 30 × deltaTime is about 0.5 at 60 fps, so the nose turns roughly
			// halfway toward the velocity each frame.
			rBody.MoveRotation(Quaternion.Slerp(xForm.rotation, Quaternion.LookRotation(rBody.velocity), 30.0f * Time.deltaTime));
		}
		if (launched && !exploded && Time.time > endLife)
		{
			Explode();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (!GameManager.gameStarted) return;
		if (exploded || !launched) return;
		// Default-layer triggers are passed through instead of detonating the missile.
		if (other.gameObject.layer == defaultLayer && other.isTrigger) return;
		Explode();
	}

	void Explode()
	{
		launched = false;
		exploded = true;
		myMesh.enabled = false;
		exhaust.SetActive(false);
		rBody.isKinematic = true;
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.DistantExplosion);

		Vector3 effectPosition = xForm.position - xForm.forward;
		RaycastHit hit;
		// The ray starts 5 units behind the missile and reaches 1 unit past it, to find the struck
		// surface. The effect is then placed effectOffset back from that point; without a hit it
		// sits 1 unit behind the missile.
		if (Physics.Raycast(xForm.position - xForm.forward * 5.0f, xForm.forward, out hit, 6.0f))
		{
			effectPosition = hit.point - xForm.forward * effectOffset;
		}
		FXManager.instance.CreateFX(FXManager.FXType.Explosion, effectPosition, Quaternion.identity);
		FXManager.instance.CreateFX(FXManager.FXType.Spark, effectPosition, Quaternion.identity);

		Collider[] cols = Physics.OverlapSphere(effectPosition, explosionRadius, explosionMask, QueryTriggerInteraction.Ignore);

		foreach (Collider col in cols)
		{
			Rigidbody rb = col.gameObject.GetComponent<Rigidbody>();
			
			if (rb != null)
			{
				// Loose rigidbodies get 100 × 15 = 1500 force over a 30-unit falloff radius with
				// upward modifier 10. A vehicle gets the same force over 10 units with modifier 3.
				// A vehicle collider that also carries a rigidbody gets both pushes.
				rb.AddExplosionForce(explosionForce * 15.0f, effectPosition, explosionRadius * 3.0f, 10.0f);
			}

			Vehicle v = col.GetComponentInParent<Vehicle>();
			if (v != null)
			{
				v.rBody.AddExplosionForce(explosionForce * 15.0f, effectPosition, explosionRadius, 3.0f);
			}

			if (col.gameObject.layer == destructibleTriggerLayer || col.gameObject.layer == destructibleSmallLayer)
			{
				// The prop is searched among the parent's children, so the overlapped collider can
				// be a sibling of the DestructibleProp.
				DestructibleProp dp = col.gameObject.transform.parent.GetComponentInChildren<DestructibleProp>();
				if (dp != null) dp.Destruct(myCollider, true);
			}

			if (col.gameObject.layer == trafficLayer)
			{
				ExplosionTrigger et = col.GetComponent<ExplosionTrigger>();
				if (et) et.Explode();
			}
		}

		StartCoroutine(Relaunch());
	}

	IEnumerator Relaunch()
	{
		yield return new WaitForSeconds(launchDelay);
		// The trail is cleared and one frame passes before Launch moves the missile back to the
		// mount, so no streak is drawn from the blast point.
		myTrail.time = 0.0f;
		yield return 0;
		Launch();
	}

	void AboveGroundCheck()
	{
		// With no ground within 250 units below, the missile is detonated instead of falling on.
		if (!Physics.Raycast(xForm.position, Vector3.down, 250.0f))
		{
			Explode();
		}
	}

	void DisableMissile()
	{
		xForm.parent = parentXForm;
		xForm.position = parentXForm.position;
		xForm.rotation = parentXForm.rotation;
		myMesh.enabled = false;
		exhaust.SetActive(false);
		rBody.isKinematic = true;
	}
}
