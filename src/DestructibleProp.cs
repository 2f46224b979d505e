/*
 * Breaks a scenery prop when a vehicle, projectile, driver, destructible or hamster ball enters
 * its trigger. Awake finds or adds a DestructibleRoot and subscribes OnDestruct and OnShot to that
 * root's post events. Destruct and Shot forward to the root, which raises its events and
 * deactivates its object. The handlers then spawn each EffectsSet's particles, with tint, optional
 * material and optional sound. A prop with canStopCar costs the vehicle a hit, and it shows
 * armor-break sparks when armor is active without a shield.
 */
using UnityEngine;

public class DestructibleProp : MonoBehaviour
{
	/// <summary>
	/// Trees destroyed without a blast add to GameData.treesHit.
	/// </summary>
	public bool isTree;
	/// <summary>
	/// When set, touching vehicles take a hit, and drivers and other destructibles no longer break
	/// the prop.
	/// </summary>
	public bool canStopCar;
	public bool disableSelf;
	public EffectsSet[] effects;

	DestructibleRoot destructibleRoot;
	int driverLayer;
	int vehicleLayer;
	int projectileLayer;
	int hamsterLayer;
	int destructableLayer;
		
	void Awake()
	{
        // Layer indices are looked up once here and compared in OnTriggerEnter.
        driverLayer = LayerMask.NameToLayer("Driver");
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        projectileLayer = LayerMask.NameToLayer("Projectile");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        destructableLayer = LayerMask.NameToLayer("Destructible");

        if (!disableSelf) {
            destructibleRoot = transform.GetComponentInParent<DestructibleRoot>();
            if (destructibleRoot == null) {
                // The root is added to the topmost transform, so later sibling props find this
                // same root through GetComponentInParent and all break together.
                destructibleRoot = transform.root.gameObject.AddComponent<DestructibleRoot>();
            }
        }
        else {
            // With disableSelf the root lives on this object, so only this prop's object is
            // deactivated.
            destructibleRoot = GetComponent<DestructibleRoot>();
            if (destructibleRoot == null) {
                destructibleRoot = gameObject.AddComponent<DestructibleRoot>();
            }
        }
        
        // These run on the root's post events, after nested roots have handled its pre events.
        destructibleRoot.postDestruct += OnDestruct;
        destructibleRoot.postShot += OnShot;
	}

	void OnTriggerEnter(Collider other)
	{
        int otherLayer = other.gameObject.layer;
        if (otherLayer == vehicleLayer) {
            if (canStopCar) {
                var vehicle = other.GetComponentInParent<Vehicle>();

                //Check if we already have an armor hit from this collider
                if (!vehicle.CouldSurviveHit()) {
                    // The prop stays intact when the vehicle cannot take another hit.
                    return;
                }

                //The only component that can block damage to the car is the shield and the armor. The tire and engine protection never clash with the destructible
                //props. If we don't have the shield and we have the armor on, then the armor got hit.
                if (vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Shield) == false 
                    && vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Armor))
                {
                    FindShieldBreakPoint(other);
                }

                vehicle.TakeHit();
                Destruct(other);
            } else {
                Destruct(other);
            }
        } else if (otherLayer == projectileLayer) {
            // Projectiles pass blasted, which makes OnDestruct use the explosion falloff instead
            // of the hitter's velocity.
            Destruct(other, true);
        } else if (otherLayer == driverLayer || otherLayer == destructableLayer) {
            if (!canStopCar) {
                Destruct(other);
            }
        } else if (otherLayer == hamsterLayer) {
            Destruct(other);
        }
	}

	/// <summary>
	/// Linear falloff clamped below at 0.1. Example with range 10: distance 2 gives 0.8, distance
	/// 9.5 gives 0.05, which becomes 0.1, and distance 12 gives 0.1.
	/// </summary>
	float CalculateExplosionValue(Vector3 aSource, Vector3 aTarget, float aRange)
	{
		float distance = (aTarget - aSource).magnitude;
		if (distance > aRange)
		{
			return 0.1f;
		}
		float distanceValue = 1 - distance / aRange;
		if (distanceValue <= 0.1)
		{
			return 0.1f;
		}
		return distanceValue;
	}

    //Finds the best place to play the armor break particle effects
    void FindShieldBreakPoint(Collider col)
    {
        //First Find the point to play the armor hit
        Collider[] shieldPieces = col.transform.parent.GetComponentsInChildren<Collider>();

        // The test point is one unit above the prop's pivot.
        Vector3 testLoc = transform.position + Vector3.up;
        Vector3 closestPoint = Vector3.zero;
        float lowestDist = Mathf.Infinity;

        //First see where we're hitting the shield
        for (int o = 0; o < shieldPieces.Length; o++)
        {
            // Compares the nearest bounds point of every collider under the hitting collider's
            // parent, and keeps the closest one.
            Vector3 closestLoc = shieldPieces[o].ClosestPointOnBounds(testLoc);
            float testDist = Vector3.Distance(closestLoc, testLoc);
            if (testDist < lowestDist)
            {
                closestPoint = closestLoc;
                lowestDist = testDist;
            }
        }

        FXManager.instance.CreateFX(FXManager.FXType.Spark, closestPoint, Quaternion.identity);

        // Takes the velocity of the first Rigidbody found under the hitter's root.
        Vector3 vel = col.transform.root.GetComponentInChildren<Rigidbody>().velocity;

        //Shoot our particles upward if the car is going really slow
        vel = new Vector3(vel.x, Mathf.Max(vel.y, 5), vel.z);

        // With the vertical speed raised to at least 5, a slow car still throws the armor pieces
        // upward.
        FXManager.instance.CreateFX(FXManager.FXType.ArmorBreak, closestPoint, Quaternion.LookRotation(vel.normalized), vel);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.ArmorHit, true, false, col.transform);
    }

	public void Destruct(Collider other, bool blasted = false)
	{
		if(destructibleRoot != null) {
			destructibleRoot.OnDestruct(other, blasted);
		}
	}

	public void Shot(Vector3 fromDirection, float force)
	{
		if (destructibleRoot != null)
		{
			destructibleRoot.OnShot(fromDirection, force);
		}
	}

	void OnDestruct(Collider other, bool blasted)
	{
		// This Rigidbody's velocity drives the particles only in the non-blast case.
		var rigidbody = other.transform.root.GetComponentInChildren<Rigidbody>();

		foreach(var effect in effects) 
        {
			Vector3 forceVector = Vector3.zero;
			if (blasted)
			{
				// Example: with a falloff of 0.8 and explosion force F, particles are pushed away
				// from the blast at 0.8F horizontally, and the vertical part is replaced by 0.4F.
				float distValue = CalculateExplosionValue(other.transform.position, effect.location.position, Missile.explosionRadius);
				float forceValue = distValue * Missile.explosionForce;
				forceVector = (effect.location.position - other.transform.position).normalized * forceValue;
				forceVector.y = 0.5f * forceValue;
			}
			else
			{
				// A direct hit inherits the hitter's velocity plus 3 upward.
				forceVector = rigidbody.velocity;
				forceVector.y += 3;
			}
			var particle = FXManager.instance.CreateFX(effect.effect, effect.location.position, effect.useTransformRotation ? effect.location.rotation : Quaternion.identity, forceVector);
			var main = particle.main;
			// Sets one colour: the start colour times the tint.
			main.startColor = main.startColor.color * effect.particleTint;
			if (effect.material != null)
			{
				// The material override is optional; when it is null, the prefab's material is
				// kept.
				particle.GetComponent<ParticleSystemRenderer>().material = effect.material;
			}
			if (effect.sound != AudioManager.SoundType.None)
			{
				AudioManager.instance.PlaySoundEffect(effect.sound, true, false, effect.location);
			}
		}

		if(isTree && !blasted) {
			// Blast kills are excluded from the tree count.
			GameData.treesHit++;
		}
	}

	/// <summary>
	/// Aims each effect's particles through velocity over lifetime, setting only the curves'
	/// constantMax. Example: fromDirection (1,0,0) with force 4 gives x 4, y 2 and z 0.
	/// </summary>
	void OnShot(Vector3 fromDirection, float force)
	{
		foreach(var effect in effects) 
        {
			var particle = FXManager.instance.CreateFX(effect.effect, effect.location.position, effect.useTransformRotation ? effect.location.rotation : Quaternion.identity);
			var main = particle.main;
			main.startColor = main.startColor.color * effect.particleTint;
			if (effect.material != null)
			{
				particle.GetComponent<ParticleSystemRenderer>().material = effect.material;
			}

			var velTemp = particle.velocityOverLifetime;
			var velX = new ParticleSystem.MinMaxCurve();
			velX.constantMax = fromDirection.x * force;
			velTemp.x = velX;
			var velY = new ParticleSystem.MinMaxCurve();
			velY.constantMax = 0.5f * force;
			velTemp.y = velY;
			var velZ = new ParticleSystem.MinMaxCurve();
			velZ.constantMax = fromDirection.z * force;
			velTemp.z = velZ;

			if (effect.sound != AudioManager.SoundType.None)
			{
				AudioManager.instance.PlaySoundEffect(effect.sound, true, false, effect.location);
			}
		}
	}
}
