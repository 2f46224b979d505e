using UnityEngine;

public class ExplosionTrigger : MonoBehaviour
{
    //*** ATTRIBUTES ***//

    public GameObject meshToHide;
    public Rigidbody rbody;
    public GameObject FX;

    public bool disableSelf;

    //Physics layers
    private int vehicleLayer;
    private int hamsterLayer;

    //*** OPERATIONS ***// 

    private void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        // Overwrites any Inspector value with the nearest Rigidbody on this object or its parents;
        // it can be null.
        rbody = GetComponentInParent<Rigidbody>();
    }

    //Don't start enabled - gets enabled elsewhere when an explosion should occur
    private void OnEnable()
    {
        // Re-enabling the trigger re-arms it, since an active FX is what blocks a second
        // explosion.
        FX.SetActive(false);
    }

    //Explode if any vehicles get close
    private void OnTriggerEnter(Collider other)
    {
        // An active FX means this object already exploded, so later contacts are ignored.
        if (FX.activeSelf)
            return;

        var c = other.gameObject;

        // A vehicle only sets this off if it can survive the hit; otherwise contact does nothing
        // here.
        if(c.layer == vehicleLayer && GameManager.instance.playerVehicle.CouldSurviveHit())
        {
            Explode();
            GameManager.instance.playerVehicle.TakeHit();
        }
        else if(c.layer == hamsterLayer)
        {
            // The hamster ball explodes the object without taking a hit.
            Explode();
        }
    }

    /// <summary>
    /// Triggers the FX, hides the mesh and stops the object's physics.
    /// </summary>
    public void Explode()
    {        
        //Light flash
        HeartBeatLightController.instance.Flash();

        FX.SetActive(true);
        meshToHide.SetActive(false);

        //Kill movement
        if(rbody)
        {
            rbody.isKinematic = true;
            // Kinematic alone still lets the body collide; turning off detection too stops further
            // contacts.
            rbody.detectCollisions = false;
        }

        //Disable collision
        var trafficVeh = GetComponentInParent<VehicleTraffic>();

        if(trafficVeh)
        {
            // Traffic vehicles keep their colliders under a separate root, which must be switched
            // off as well.
            trafficVeh.colliderRoot.SetActive(false);
        }

        if (disableSelf)
        {
            // Disabling this object also disables any child FX, so FX should not live beneath it
            // when this is set.
            gameObject.SetActive(false);
        }
    }
}
