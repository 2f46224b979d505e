/*
 * Publishes a crash-camera vantage point and FOV limits through static fields, which CrashCam
 * reads without holding a reference to a zone. A non-ghost collider entering sets the shared flag
 * and copies this zone's CamXForm pose and limits, and Update keeps copying them while this zone
 * is active. The last zone entered overwrites the values.
 */
using UnityEngine;

public class CrashCamZone : MonoBehaviour
{
    public static Vector3 crashCamPos;
    public static Quaternion crashCamRot;
    public static bool inCrashCamZone = false;
    public static float sMinFOV = 20f;
    public static float sMaxFOV = 65f;

    public float minFOV = 20f;
    public float maxFOV = 65f;

    Transform camXForm;
    bool iAmActive = false;

    void OnEnable()
    {
        // CamXForm is found by child name, and the shared flag is cleared whenever a zone is
        // enabled.
        camXForm = transform.Find("CamXForm");
        inCrashCamZone = false;
    }
    
	void OnTriggerEnter(Collider other)
    {
        // Vehicle and Driver are looked up on the collider's root object, and ghost copies are
        // ignored on both enter and exit.
        Vehicle vehicle = other.transform.root.GetComponent<Vehicle>();
        Driver driver = other.transform.root.GetComponent<Driver>();

        if ((vehicle != null && vehicle.bGhost) || (driver != null && driver.bGhost))
            return;

        inCrashCamZone = true;
        iAmActive = true;
        UseMyData();
    }

    void OnTriggerExit(Collider other)
    {
        Vehicle vehicle = other.transform.root.GetComponent<Vehicle>();
        Driver driver = other.transform.root.GetComponent<Driver>();

        if ((vehicle != null && vehicle.bGhost) || (driver != null && driver.bGhost))
            return;

        // Any non-ghost collider leaving clears the shared flag, even while another one is still inside.
        inCrashCamZone = false;
        iAmActive = false;
    }

    void UseMyData()
    {
        crashCamPos = camXForm.position;
        crashCamRot = camXForm.rotation;

        sMinFOV = minFOV;
        sMaxFOV = maxFOV;
    }

    void Update()
    {
        if (iAmActive == true)
        {
            UseMyData();
        }
    }
}
