/*
 * Turns a thrower toward the player and launches pooled projectiles at where the player is
 * predicted to be. OnEnable binds to GameManager's player vehicle. Each frame, Update checks
 * range, facing angle, line of sight and the throw cooldown before firing. Once the vehicle
 * crashes, the target switches to the driver's main body for the rest of that enable. The "FX"
 * child is shown only while the thrower is working in a running game.
 */
using UnityEngine;

public class ThrowingHazardProp : MonoBehaviour
{
    public float throwRange;
    public float throwForce;
    /// <summary>
    /// Largest angle, in degrees, between the thrower's facing and the direction to the target at
    /// which a throw is still allowed.
    /// </summary>
    float throwAngleMax = 50;
    public float throwRate;
    float lastThrow;
    public LayerMask throwObstructionMask;
    public float playerPredictionScale;
    Vector3 playerPredictionPoint;
    /// <summary>
    /// Given in degrees per second; LookAt converts it to radians per frame.
    /// </summary>
    public float facingSpeed; //angular velocity
    Transform xForm;
    Transform fxRoot;
    Transform throwPoint;
    ObjectPool pool;
    Quaternion startRotation;
    Vehicle vehicle;
    Transform targetXForm;
    int patrolIndex;
    bool vehicleCrashed;

    void Awake()
    {
        xForm = transform;
        fxRoot = xForm.Find("FX");
        startRotation = xForm.rotation;
        throwPoint = xForm.Find("ThrowPoint");
        pool = GetComponent<ObjectPool>();
    }
    void OnEnable()
    {
        // Without a GameManager the vehicle stays unset. Update then hides the FX and does
        // nothing.
        if(!GameManager.instance)
        {
            return;
        }
        vehicle = GameManager.instance.playerVehicle;
        targetXForm = vehicle.comXForm;
        vehicleCrashed = false;
        xForm.rotation = startRotation;
        fxRoot.gameObject.SetActive(true);
    }

    void Update()
    {
        // Having no vehicle, a game that has not started, or a thrower beyond -1800 on z each
        // switch the thrower off for this frame.
        bool stateIsInvalid = (!vehicle || !GameManager.gameStarted || xForm.position.z < -1800);
        fxRoot.gameObject.SetActive(!stateIsInvalid);
        if (stateIsInvalid)
        {
            return;
        }
        // The target switch happens once per enable, because OnEnable resets both the flag and the
        // target.
        if(vehicle.crashed && !vehicleCrashed)
        {
            targetXForm = vehicle.myDriver.mainBody.transform;
            vehicleCrashed = true;
        }
        float distFromTarget = Vector3.Distance(xForm.position, targetXForm.position);
        if (distFromTarget < throwRange)
        {
            LookAt(targetXForm.position);

            // LookAt keeps the facing level, so a large height difference to the target can also
            // push the angle past the limit.
            float angle = Vector3.Angle(xForm.forward, (targetXForm.position - xForm.position).normalized);
            if (angle > throwAngleMax)
            {
                return;
            }

            if (vehicleCrashed)
            {
                Vector3 targetVelocity = vehicle.myDriver.mainBody.velocity;
                //predict where the player will be
                playerPredictionPoint = targetXForm.position + targetVelocity.normalized * (targetVelocity.magnitude * playerPredictionScale * (distFromTarget/throwRange));
                playerPredictionPoint.y += Mathf.Lerp(0, 3, distFromTarget/throwRange);
            }
            else
            {
                Vector3 targetVelocity = vehicle.rBody.velocity;
                //predict where the player will be
                playerPredictionPoint = targetXForm.position + targetVelocity.normalized * (targetVelocity.magnitude * playerPredictionScale * (distFromTarget/throwRange));
                playerPredictionPoint.y += Mathf.Lerp(0, 3, distFromTarget/throwRange);

            }


            //if not blocked, toss snowball
            RaycastHit hit;
            // Line of sight is tested against the target itself, not the predicted point. Any hit
            // on the obstruction mask cancels the throw.
            if (Physics.Linecast(throwPoint.position, targetXForm.position, out hit, throwObstructionMask, QueryTriggerInteraction.Ignore))
            {
                return;
            }
            else
            {
                if (Time.time - lastThrow > throwRate)
                {
                    GameObject newThrow = pool.GetObject(0);
                    newThrow.SetActive(true);
                    newThrow.GetComponent<ThrowingHazardPropProjectile>().pool = pool;
                    newThrow.transform.position = throwPoint.position;
                    newThrow.transform.rotation = throwPoint.rotation;
                    newThrow.GetComponent<Rigidbody>().velocity = (playerPredictionPoint-throwPoint.position).normalized * throwForce;
                    lastThrow = Time.time;
                }
            }
        }
    }
    /// <summary>
    /// This only rotates the spinner on the y axis
    /// </summary>
    void LookAt(Vector3 point)
    {
        Vector3 forward = xForm.forward;
        Vector3 targetForward = (point - xForm.position).normalized;
        
        //ignore y angle
        forward.y = targetForward.y = 0;

        // At a facingSpeed of 90 and 60 frames per second, the thrower turns at most 1.5 degrees
        // per frame.
        Vector3 newForward = Vector3.RotateTowards(forward, targetForward,Mathf.Deg2Rad * facingSpeed * Time.deltaTime, 1);
        xForm.rotation = Quaternion.LookRotation(newForward);
    }
}
