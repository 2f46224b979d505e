/*
 * Drives an animal that patrols looping anchor points and reacts when the player vehicle comes
 * near. Each Update runs one branch of a state machine kept in boolean flags: patrol first, then
 * either flee to FleePoint if the player has Armor, LMG, Missiles or Shield active, or rear up,
 * pivot toward a predicted player position and charge. During a charge the Hit animation starts
 * once within windUpDistance, and the public HitTarget crashes the vehicle only if the impact
 * point is still within impactRange. The prefab needs FX, Voice and MovementSound children, and
 * its parent needs FleePoint and PatrolPoints children.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalHazard : MonoBehaviour
{
    /// <summary>
    /// Update checks isPatrolling, isFleeing, isPivoting and isCharging in that order and runs only
    /// the first one that is true; with all of them false the animal stands still.
    /// </summary>
    bool isPatrolling = true;
    bool isPivoting;
    bool isCharging;
    /// <summary>
    /// Makes the Hit trigger fire only once per charge; CrashTarget clears it.
    /// </summary>
    bool hitStarted;
    bool isFleeing;
    public float noticePlayerDistance;
    public float beginChargeDistance;
    public float windUpDistance;
    /// <summary>
    /// Distance ahead along the vehicle's velocity direction used as the aim point; for example, 10
    /// aims 10 units ahead of the center of mass.
    /// </summary>
    public float playerPredictionScale;
    public float impactRange;
    Vector3 playerPredictionPoint;
    public float chargeCountdownTime;
    public float chargeDuration;
    public float ramForce;
    /// <summary>
    /// Set to chargeCountdownTime on rearing and reduced each pivot frame; a charge can begin only
    /// at zero or below.
    /// </summary>
    float chargeCountdownTimer;
    public float patrolSpeed;
    public float fleeSpeed;
    public float chargeSpeed;
    public float facingRate;
    public float chaseCurveRate;
    /// <summary>
    /// Sampled at chargeProgression / chargeDuration, from 0 to 1 over a full charge, and scales
    /// both forward speed and steering rate.
    /// </summary>
    public AnimationCurve chargeSpeedCurve;
    public LayerMask chargePointGroundingMask;
    Transform fleePoint;
    List<Transform> patrolAnchors = new List<Transform>();
    /// <summary>
    /// Index into patrolAnchors of the anchor currently being walked toward.
    /// </summary>
    int patrolState;
    Transform xForm;
    public Transform impactPoint;
    GameObject rearingFX;
    GameObject noticeFX;
    GameObject chargeFX;
    Animator animator;
    Vehicle vehicle;
    Transform vehicleCOM;
    AudioSource voice;
    AudioSource movementSound;
    bool playerCrashed;
    float chargeProgression;

    void Awake()
    {
        xForm = transform;
        animator = GetComponent<Animator>();
        // Transform.Find returns null for a missing path, so these lookups throw unless the prefab
        // has these exact children.
        rearingFX = xForm.Find("FX/Rearing").gameObject;
        noticeFX = xForm.Find("FX/Notice").gameObject;
        chargeFX = xForm.Find("FX/Charge").gameObject;
        voice = xForm.Find("Voice").GetComponent<AudioSource>();
        movementSound = xForm.Find("MovementSound").GetComponent<AudioSource>();
    }

    void Start()
    {
        fleePoint = xForm.parent.Find("FleePoint");
        Transform patrolRoot = xForm.parent.Find("PatrolPoints");
        for (int i = 0; i < patrolRoot.childCount; i++)
        {
            // Anchors are found by child name "0", "1" and so on, so the children must be named by
            // index; a missing name adds null.
            patrolAnchors.Add(patrolRoot.Find(i.ToString()));
        }
        // Starts on the first anchor, which throws if PatrolPoints has no children.
        xForm.position = patrolAnchors[0].position;
    }

    void OnEnable()
    {
        // Without a GameManager, vehicle stays unset and Update returns early every frame.
        if (!GameManager.instance) { return; }
        vehicle = GameManager.instance.playerVehicle;
        vehicleCOM = vehicle.comXForm;
    }

    void OnDisable()
    {
        // Disabling the animal destroys it, so it is never re-enabled.
        Destroy(gameObject);
    }

    void Update()
    {
        // Once the player has crashed, the animal stops acting for good.
        if (playerCrashed || !vehicle) { return; }

        // On the frame the crash is seen, the animal turns flat toward the vehicle, goes idle and
        // silences its effects; the state branch below still runs for this one frame.
        if (vehicle.crashed)
        {
            playerCrashed = true;
            Vector3 point = (vehicleCOM.position - xForm.position).normalized;
            point.y = 0;
            transform.rotation = Quaternion.LookRotation(point);
            animator.SetTrigger("Idle");
            rearingFX.SetActive(false);
            noticeFX.SetActive(false);
            chargeFX.SetActive(false);
            movementSound.Stop();
        }

        if (isPatrolling)
        {
            Patrol();
            if (Vector3.Distance(vehicleCOM.position, xForm.position) < noticePlayerDistance)
            {
                // An unarmed player is charged; one with any of the four abilities active makes
                // the animal flee instead, reusing the Charge animation.
                if (!IsPlayerDangerous())
                {
                    chargeCountdownTimer = chargeCountdownTime;
                    isPivoting = true;
                    animator.SetTrigger("RearUp");
                    voice.Play();
                    rearingFX.SetActive(true);
                }

                else
                {
                    isFleeing = true;
                    animator.SetTrigger("Charge");
                }

                isPatrolling = false;
            }
        }

        else if (isFleeing)
        {
            Flee();

            // Within 0.25 units of FleePoint fleeing ends, and with every flag false the animal
            // stays idle.
            if (Vector3.Distance(xForm.position, fleePoint.position) < 0.25f)
            {
                animator.SetTrigger("Idle");
                isFleeing = false;
            }
        }

        else if (isPivoting)
        {
            TurnToFace();

            // The facing angle is measured in the horizontal plane against the aim point that
            // TurnToFace set this frame.
            Vector3 enemyDirection = xForm.forward;
            Vector3 attackDirection = (playerPredictionPoint - xForm.position).normalized;
            enemyDirection.y = 0;
            attackDirection.y = 0;
            float facingAngle = Vector3.Angle(enemyDirection, attackDirection);

            if (!noticeFX.activeSelf && facingAngle <= 20f)
            {
                noticeFX.SetActive(true);
            }

            // A charge needs all three conditions: facing within 5 degrees, the countdown expired,
            // and the vehicle closer than beginChargeDistance; while the vehicle stays farther
            // away, pivoting goes on.
            if (facingAngle < 5 && chargeCountdownTimer <= 0 && Vector3.Distance(vehicleCOM.position, xForm.position) < beginChargeDistance)
            {
                animator.SetTrigger("Charge");
                movementSound.Play();
                noticeFX.SetActive(false);
                chargeFX.SetActive(true);
                isCharging = true;
                isPivoting = false;
            }
        }

        else if (isCharging)
        {
            ChargeAtPoint();
            // The Hit animation can start before contact; HitTarget later decides whether it
            // landed.
            if (hitStarted == false && Vector3.Distance(impactPoint.position, vehicleCOM.position) < windUpDistance)
            {
                animator.SetTrigger("Hit");
                hitStarted = true;
            }
        }
    }

    void Patrol()
    {
        // Turns gradually toward the anchor while always moving forward, so the path curves
        // instead of snapping.
        LookAt(patrolAnchors[patrolState].position, facingRate);
        xForm.position += xForm.forward * Time.deltaTime * patrolSpeed;

        // Within 2 units the target advances and wraps around; with 3 anchors the order is 0, 1,
        // 2, 0.
        if (Vector3.Distance(xForm.position, patrolAnchors[patrolState].position) < 2f)
        {
            patrolState = (patrolState + 1) % patrolAnchors.Count;
        }
    }

    void TurnToFace()
    {
        // Uses only the velocity's direction, not its speed; a zero velocity normalizes to zero,
        // so the aim point is the vehicle itself.
        playerPredictionPoint = vehicleCOM.position + vehicle.rBody.velocity.normalized * playerPredictionScale;
        playerPredictionPoint.y = xForm.position.y;
        LookAt(playerPredictionPoint, facingRate);
        chargeCountdownTimer -= Time.deltaTime;
    }

    void ChargeAtPoint()
    {
        chargeProgression += Time.deltaTime;
        // Steers toward a point one unit ahead of the vehicle, at a turn rate scaled by the same
        // curve as the speed.
        LookAt(vehicleCOM.position + vehicle.rBody.velocity.normalized, chaseCurveRate * chargeSpeedCurve.Evaluate(chargeProgression / chargeDuration));
        xForm.position += xForm.forward * Time.deltaTime * chargeSpeedCurve.Evaluate(chargeProgression / chargeDuration) * chargeSpeed;

        RaycastHit grounding;
        // Casts down from 5 units above over 10 units to put the animal on ground in the mask,
        // ignoring triggers; with no hit the height stays as it is.
        Physics.Raycast(xForm.position + Vector3.up * 5f, Vector3.down, out grounding, 10f, chargePointGroundingMask, QueryTriggerInteraction.Ignore);
        if (grounding.collider != null)
        {
            xForm.position = grounding.point;
        }
        // On contact the Hit state jumps to a quarter of the way through and the charge ends.
        if (Vector3.Distance(impactPoint.position, vehicleCOM.position) <= impactRange)
        {
            animator.Play("Hit", 0, 0.25f);
            isCharging = false;
            movementSound.Stop();
        }

        // The charge also ends when its time runs out or when the vehicle's z position passes the
        // animal's.
        if (chargeProgression >= chargeDuration || vehicleCOM.position.z > xForm.position.z)
        {
            isCharging = false;
            movementSound.Stop();
        }
    }

    void Flee()
    {
        // fleeSpeed multiplies both the turn rate and patrolSpeed; patrolSpeed 4 with fleeSpeed 2
        // moves 8 units per second.
        LookAt(fleePoint.position, facingRate * fleeSpeed);
        xForm.position += xForm.forward * Time.deltaTime * patrolSpeed * fleeSpeed;
    }

    public void HitTarget()
    {
        // Clears the effects, then crashes the vehicle only if it is still within impactRange, so
        // a dodged hit does nothing more.
        rearingFX.SetActive(false);
        chargeFX.SetActive(false);
        if (Vector3.Distance(impactPoint.position, vehicleCOM.position) <= impactRange)
        {
            CrashTarget();
        }
    }

    void CrashTarget()
    {
        hitStarted = false;
        isCharging = false;

        // A ghost vehicle is not crashed, but the charge state is already cleared.
        if (vehicle.bGhost)
        {
            return;
        }

        vehicle.Crash(vehicleCOM.position, vehicle.rBody.rotation, false, true);
        Vector3 ramDirection = xForm.forward;
        // Replaces the upward part of the forward direction with 1; forward (0,0,1) becomes
        // (0,1,1). Half of ramForce along it goes to the body and the full amount to the driver.
        ramDirection.y = 1f;
        vehicle.rBody.velocity = ramDirection * ramForce / 2f;
        vehicle.myDriver.SetPhysicsState(false, ramDirection * ramForce, true, true);
        vehicle.myDriver.wasRammed = true;
    }

    void LookAt(Vector3 point, float rotSpeed)
    {
        Vector3 enemyDirection = xForm.forward;
        Vector3 patrolAnchorDirection = (point - xForm.position).normalized;
        enemyDirection.y = 0;
        patrolAnchorDirection.y = 0;
        // Turns the flat facing by at most rotSpeed degrees per second toward the flat target
        // direction.
        Vector3 lookDirection = Vector3.RotateTowards(enemyDirection, patrolAnchorDirection, Mathf.Deg2Rad * rotSpeed * Time.deltaTime, 1);
        xForm.rotation = Quaternion.LookRotation(lookDirection);
    }

    bool IsPlayerDangerous()
    {
        return (vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Armor) || vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.LMG) ||
                vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Missiles) || vehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Shield));
    }
}
