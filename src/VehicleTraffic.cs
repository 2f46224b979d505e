/*
 * Drives one traffic car, either toward an end point or along a path. Awake caches the rigidbody
 * and its parts, and OnEnable restores the car's starting pose and speed so it can be enabled
 * again. When the car passes its end, or the path controller reaches the last node, EndLife hands
 * the body back to its spawner.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class VehicleTraffic : MonoBehaviour
{
    AudioClip engineSound;
    public AudioClip hornSound;
    AudioSource mySound;

    [System.NonSerialized]
    public WheelTraffic[] wheels;

    [System.NonSerialized]
    public GameObject colliderRoot;

    [System.NonSerialized]
    public Rigidbody rBody;

    public bool crashed;

    [System.NonSerialized]
    public TrafficSpawner mySpawner;

    [System.NonSerialized]
    public Vector3 endPoint;

    [System.NonSerialized]
    public Transform endPointXForm;

    [System.NonSerialized]
    public float steeringAngle;

    [System.NonSerialized]
    public bool usingPath;

    public float vehicleSpeedScale = 1.0f;
    public float motorTorque = 100.0f;
    public float brakeTorque = 100.0f;
    public float startVelocity = 25.0f;

    Vector3 rBodyStartLocalPosition;
    Quaternion rBodyStartLocalRotation;

    GameObject mesh;
    ExplosionTrigger explosion;
    Transform xForm;

    [System.NonSerialized]
    public VehicleTrafficPathController pathController;

    float hornDuration = 7.0f;

    public bool spawnedLeftSide = false;

    private void Awake()
    {
        rBody = GetComponentInChildren<Rigidbody>();
        // The prefab must contain Body/COM, Body/Mesh and a Collision child under the rigidbody,
        // or these lookups fail.
        rBody.centerOfMass = transform.Find("Body/COM").localPosition;
        xForm = rBody.transform;
        colliderRoot = xForm.Find("Collision").gameObject;
        explosion = GetComponentInChildren<ExplosionTrigger>();
        mesh = transform.Find("Body/Mesh").gameObject;
        mySound = GetComponentInChildren<AudioSource>();
        engineSound = mySound.clip;
        wheels = GetComponentsInChildren<WheelTraffic>();
        foreach (WheelTraffic w in wheels)
        {
            w.parentRigidbody = rBody;
            w.myVehicle = this;
        }
        // The rigidbody's starting local pose is saved here so Reset can move the body back after
        // a crash or a run.
        rBodyStartLocalPosition = rBody.transform.localPosition;
        rBodyStartLocalRotation = rBody.transform.localRotation;
    }

    private void OnEnable()
    {
        Reset();
        // The end point must be set before the car is enabled, because its side is worked out from
        // the sign of x.
        spawnedLeftSide = endPoint.x < 0;
    }

    void Start()
    {
        // usingPath must be set before Start. Otherwise pathController stays null, and Update
        // reads it in path mode.
        if (usingPath)
        {
            pathController = GetComponent<VehicleTrafficPathController>();
        }
    }

    public void Reset()
    {
        crashed = false;
        mySound.clip = engineSound;
        rBody.detectCollisions = true;
        rBody.isKinematic = false;
        mesh.SetActive(true);
        colliderRoot.SetActive(true);
        rBody.transform.localPosition = rBodyStartLocalPosition;
        rBody.transform.localRotation = rBodyStartLocalRotation;
        // Before the game starts, cars launch at a fixed 44 units/s. After that they use
        // startVelocity.
        if (!GameManager.gameStarted)
        {
            rBody.velocity = rBody.transform.forward * 44.0f;
        }
        else
        {
            rBody.velocity = rBody.transform.forward * startVelocity;
        }
        steeringAngle = 0;
    }

    public void Crash(bool explode)
    {
        // A car that does not explode honks instead. Either way it is marked crashed, which stops
        // path steering.
        if (explode)
            explosion.Explode();
        else
            StartCoroutine(HonkHorn());
        crashed = true;
    }

    IEnumerator HonkHorn()
    {
        // The clip is switched to the horn here, and Reset switches it back to the engine sound.
        mySound.clip = hornSound;
        mySound.Play();
        yield return new WaitForSeconds(hornDuration);
        mySound.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        if (!usingPath)
        {
            CheckEndPoint();
        }
        else
        {
            // Torque is applied only below the node's target speed. For example, a target of 20
            // with a scale of 0.5 gives full node torque times 0.5 until the car reaches 10
            // units/s, then 0.
            if (rBody.velocity.magnitude < pathController.currentNode.targetVelocity * vehicleSpeedScale)
            {
                motorTorque = pathController.currentNode.motorTorque * vehicleSpeedScale;
            }
            else motorTorque = 0;
        }
    }

    public void EndLife()
    {
        mySpawner.EndTriggerReached(rBody.gameObject);
    }

    private void CheckEndPoint()
    {
        if (!GameManager.gameStarted)
        {
            // Before the game starts, progress is measured along z in the end marker's parent
            // space.
            Vector3 tranformedPoint = endPointXForm.parent.InverseTransformPoint(xForm.position);
            if (tranformedPoint.z >= endPointXForm.localPosition.z)
            {
                EndLife();
            }
        }
        else
        {
            // After the game starts, a car whose end point has a negative x ends once it moves
            // further negative than that point. Any other car ends once it goes past the point
            // toward positive x.
            if (spawnedLeftSide && xForm.position.x < endPoint.x)
            {
                EndLife();
                return;
            }
            if (!spawnedLeftSide && xForm.position.x > endPoint.x)
            {
                EndLife();
                return;
            }
        }
    }
}
