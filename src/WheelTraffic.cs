/*
 * Runs a traffic vehicle's wheel. Update smooths the mesh toward the WheelCollider pose.
 * FixedUpdate applies the vehicle's brake torque when it has crashed, and otherwise drives
 * grounded wheels. A vehicle on a path only gets motor torque. Any other vehicle also gets a
 * forward push at the contact point until the rigidbody reaches startVelocity, after which motor
 * torque drops to 0. parentRigidbody and myVehicle are not serialized, so code must set them
 * before the first Update.
 */
using UnityEngine;

public class WheelTraffic : MonoBehaviour
{
    /// <summary>
    /// At 60 fps, 30 / 60 = 0.5 of the gap closes each frame; below 30 fps Lerp and Slerp clamp and
    /// the mesh snaps.
    /// </summary>
    private float wheelPoseLerpRate = 30.0f;

    [System.NonSerialized]
    public Rigidbody parentRigidbody;
    [System.NonSerialized]
    public VehicleTraffic myVehicle;

    public bool steeringWheel = false;

    private Transform wheelMeshxForm;
    [System.NonSerialized]
    public WheelCollider wheel;
    WheelHit wHit;

    Vector3 wheelColliderPosition;
    Quaternion wheelColliderRotation;

    private void Awake()
    {
        wheelMeshxForm = this.transform.Find("Mesh");
        wheel = this.GetComponent<WheelCollider>();
    }

    private void Update()
    {
        if (steeringWheel)
        {
            wheel.steerAngle = myVehicle.steeringAngle;
        }

        // get wheel collider state
        wheel.GetWorldPose(out wheelColliderPosition, out wheelColliderRotation);

        // translate/Rotate Wheel Meshes
        wheelMeshxForm.position = Vector3.Lerp(wheelMeshxForm.position, wheelColliderPosition, wheelPoseLerpRate * Time.deltaTime);
        wheelMeshxForm.rotation = Quaternion.Slerp(wheelMeshxForm.rotation, wheelColliderRotation, wheelPoseLerpRate * Time.deltaTime);
    }

    private void FixedUpdate()
    {
        if (myVehicle.crashed)
        {
            wheel.brakeTorque = myVehicle.brakeTorque;
            return;
        }

        if (wheel.isGrounded)
        {
            wheel.GetGroundHit(out wHit);

            if (myVehicle.usingPath)
            {
                wheel.motorTorque = myVehicle.motorTorque;
                return;
            }

            // Apply Force to Drive Wheels
            if (parentRigidbody.velocity.magnitude < myVehicle.startVelocity)
            {
                parentRigidbody.AddForceAtPosition(transform.forward * myVehicle.motorTorque, wHit.point, ForceMode.Force);
                wheel.motorTorque = myVehicle.motorTorque;
            }
            else
            {
                wheel.motorTorque = 0.0f;
            }
        }
    }
}
