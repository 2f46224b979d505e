using System;
using UnityEngine;

/// <summary>
/// On collision, if cars collider is at a certain distance it adds a force to car to complete a triggered flip.
/// </summary>
public class FlipCarTrigger : MonoBehaviour
{
    //*** EVENTS ***//

    public static event Action OnFlip;

    //*** STATICS ***//

    //Whether the object is clicking through its flip state or ends the flip if the car has collided.
    public static bool inRoll;
    //While this object exists within the scene once activated and damps the height camera losing a bit of its after movement if the car is tipped 
    //over it will stop moving the camera up and down to prevent sudden jolts
    public static bool dampCamHeight;
    //Same as aboive, just for rotation
    public static bool dampCamRotation;
    
    //*** ATTRIBUTES ***//
    
    //Physics layer
    private int vehicleLayer;

    //Torque applied to the car each physics step while flipping.
    public Vector3 torqueDirection;
    public float deactivateDistance;

    //Y position of car doesn't adjust, kept at same position it was.
    public bool dampenCameraHeight;
    //Rotation of car doesn't adjust, kept at same position it was.
    public bool dampenCameraRotation;

    //Whether the torque is adjusted by the angle the car enters the trigger at.
    public bool adjustForceByEntryAngle = true;

    // Included to account for animations affecting the trigger location.
    private Transform xForm;
    
    //*** OPERATIONS ***//

    private void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        xForm = transform;
    }

    private void OnEnable()
    {
        // The flip flags are static and outlive a run, so they are cleared when a new game starts.
        GameManager.onGameStarted += Reset;
    }

    private void OnDisable()
    {
        GameManager.onGameStarted -= Reset;
    }

    //Only twists cars when the collider has bounds over this trigger point.
    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == vehicleLayer)
        {
            // Only one flip runs at a time across all triggers, because inRoll is static.
            if (inRoll)
            {
                return;
            }

            //Don't roll the car if its in the shop
            Vehicle v = col.transform.root.GetComponent<Vehicle>();
            // Ghost vehicles are skipped; a missing Vehicle on the root does not stop the flip.
            if (v != null && v.bGhost)
            {
                return;
            }

            CollisionManager.flipping = true;

            Rigidbody carRB = col.GetComponentInParent<Rigidbody>();
            Vector3 force = adjustForceByEntryAngle ? AdjustForceByEntryAngles(carRB) : torqueDirection;
            // Per-axis scaling lets each vehicle set its own flip strength, e.g. torque (0,0,10)
            // with torques (1,1,0.5) gives (0,0,5).
            force.Scale(carRB.GetComponentInParent<Vehicle>().flipTorquesPerAxis);

            StartCoroutine(ApplyTorque(carRB, force));
        }
    }

    /// <summary>
    /// Adjust the flip force vector based on the angles the car is coming into the collider box.
    /// This prevents unevasy flip behavior if the child is off center;
    /// </summary>
    /// <param name="carRB"></param>
    /// <returns></returns>
    private Vector3 AdjustForceByEntryAngles(Rigidbody carRB)
    {
        // Index i pairs with torque axis i: forward is used for both x and z, up for y.
        Vector3[] carAngles = new Vector3[] { carRB.transform.forward, carRB.transform.forward, carRB.transform.up };
        Vector3[] collideAngles = new Vector3[] { xForm.forward, xForm.forward, xForm.up };

        Vector3 adjustedForce = torqueDirection;

        for (int i = 0; i < 3; ++i)
        {
            // Axes with no torque are left at zero so entry skew cannot start a spin the trigger
            // never asked for.
            if (torqueDirection[i] != 0)
            {
                Vector3 carAngle = carAngles[i];
                Vector3 collideAngle = collideAngles[i];
                // Removing axis i from both vectors measures the skew only in the plane that axis
                // turns.
                carAngle[i] = collideAngle[i] = 0;
                // The angle over 360 gives a bias of at most 0.5; e.g. a 36 degree skew adds 0.1,
                // signed by the turn direction about axis i.
                float skewAmt = (Vector3.Angle(carAngle, collideAngle) / 360) * Mathf.Sign(Vector3.Cross(carAngle, collideAngle)[i]);
                adjustedForce[i] += skewAmt;
            }
        }

        return adjustedForce;
    }
    
    private System.Collections.IEnumerator ApplyTorque(Rigidbody carRB, Vector3 force)
    {
        inRoll = true;
        if (dampenCameraHeight)
        {
            dampCamHeight = true;
        }
        if (dampenCameraRotation)
        {
            dampCamRotation = true;
        }
        // Input is held off while the flip runs and given back when the loop ends.
        InputManager.instance.inFlip = true;

        Transform carXForm = carRB.transform;
        Vehicle thisVehicle = carRB.GetComponentInParent<Vehicle>();

        //Keep rolling until the body transform and collider are far enough apart.
        while (!thisVehicle.crashed && Vector3.Distance(transform.position, carXForm.position) < deactivateDistance)
        {
            carRB.AddRelativeTorque(force, ForceMode.Force);
            // Torque is added once per physics step, in step with the rigidbody.
            yield return new WaitForFixedUpdate();
        }

        // The camera damping flags are not cleared here; they stay set until the next game start.
        inRoll = false;
        CollisionManager.flipping = false;
        InputManager.instance.inFlip = false;

        // Fires after every flag is cleared, so listeners see the flip as finished.
        OnFlip?.Invoke();
    }

    private void Reset()
    {
        inRoll = false;
        dampCamHeight = false;
        dampCamRotation = false;
    }
}
