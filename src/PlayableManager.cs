/*
 * Sets up a level with the player vehicle. Start creates the global helpers, reads the spawn,
 * start and camera positions from scene objects found by name, and then calls InitVehicle.
 * InitVehicle spawns vehicle 0 from VehicleInfoSet one unit ahead on z of the spawn point, assigns
 * driver 0 and makes its rigidbody non-kinematic. InitCamera builds the camera manager, aims it at
 * the vehicle's camera target and cockpit points, and then starts the vehicle.
 */
using UnityEngine;


public class PlayableManager : MonoBehaviour {

    [SerializeField]
    Vehicle playerVehicle;
    [SerializeField]
    GameObject cameraManagerPrefab;
    [SerializeField]
    VehicleInfo[] vehicleInfos;

    Vector3 cameraSpawnPos;
    Quaternion cameraSpawnRot;
    
    // Use this for initialization
    void Start () {
        BrakesGlobal.Create();
BrakesReplayManager.Create();
        Gamepad.Create();
		// GameObject.Find returns null if no object has this exact name, and the .transform access
		// then throws. CarSpawnPoint, StartPosition and CameraSpawnPosition must all exist.
		spawnPos = GameObject.Find("CarSpawnPoint").transform.position;
        Transform startPosCenter = GameObject.Find("StartPosition").transform;
        Transform camSpawnPos = GameObject.Find("CameraSpawnPosition").transform;

        startPos = startPosCenter.position;
        startRot = startPosCenter.rotation;

        cameraSpawnPos = camSpawnPos.position;
        cameraSpawnRot = camSpawnPos.rotation;
        
        InitVehicle();
    }
    public Vector3 spawnPos;
    public Vector3 startPos;
    public Quaternion startRot;
    void InitVehicle()
    {
        int vehicleIndex = 0;
        // The vehicle is placed at spawnPos plus (0,0,1) with identity rotation; startRot is not
        // used here.
        GameObject playerObject = Instantiate(Resources.Load<GameObject>(VehicleInfoSet.instance.data[vehicleIndex].GetPrefabPath()), spawnPos + new Vector3(0, 0, 1), Quaternion.identity);
        playerVehicle = playerObject.GetComponent<Vehicle>();
        playerVehicle.vehicleInfo = VehicleInfoSet.instance.data[vehicleIndex];

        int driverIndex = 0;
        playerVehicle.SetDriverIndex(driverIndex);
        playerVehicle.rBody.isKinematic = false;
    }

    void InitCamera()
    {
        Transform camTarget = playerVehicle.transform.Find("Body/CamTarget");
        playerVehicle.camTarget = camTarget;
        Transform cockpitCamPos = playerVehicle.transform.Find("Body/CockpitCameraPosition");

        GameObject cameraObject = Instantiate(cameraManagerPrefab, cameraSpawnPos, cameraSpawnRot);
        CameraManager mainCameraManager = cameraObject.GetComponent<CameraManager>();
        mainCameraManager.myVehicle = playerVehicle;
        mainCameraManager.target = camTarget;
        mainCameraManager.cockpitPosition = cockpitCamPos;
        mainCameraManager.transform.position = cameraSpawnPos;
        mainCameraManager.transform.rotation = cameraSpawnRot;
        // GameStarted is called only after the camera manager has been given its vehicle and
        // targets.
        playerVehicle.GameStarted();
    }
	void Update () {
	}
}
