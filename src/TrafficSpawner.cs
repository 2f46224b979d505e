/*
 * Spawns traffic vehicles from a pool built from the current theme's prefabs. A coroutine releases
 * them one at a time after random delays. Without node paths, vehicles start alternately at a left
 * and a right start point and drive to that point's end point. With paths, each vehicle follows
 * paths handed out in rotation, and the first wave is placed at once on free nodes. The random
 * generator is seeded through onGetSeed and onSetSeed, so a recorded seed reproduces the same
 * traffic.
 */
using UnityEngine;
using System.Collections;


public class TrafficSpawner : MonoBehaviour
{
    /// <summary>
    /// Number of pool vehicles currently out. Spawn raises it and EndTriggerReached lowers it.
    /// </summary>
    int activeVehicles = 0;
    public int maxActiveVehicles = 1;
    public float minSpawnDelay = 1;
    public float maxSpawnDelay = 2;
    [System.NonSerialized]
    public TrafficNodePath[] paths;
	
    public ThemeSelectObject.ThemeSelectGameObjectArray themeVehiclePrefabPools;
	/// <summary>
	/// Prefab list for the theme the pool was built for.
	/// </summary>
	private	GameObject[] prefabs;
	private	GameObject[] vehicles;
    private int lastTheme = -1;
    private Transform leftSidePos;
    private Transform rightSidePos;
    private Transform vehiclesParent;
    private bool leftSide = true;
    private Vector3 leftSideEndPoint;
    private Vector3 rightSideEndPoint;
    private bool justEnabled;
    bool spawning;
    /// <summary>
    /// While true, Spawn skips its delays so the first wave fills at once.
    /// </summary>
    bool prePopulate;
    bool firstFrameDelayed;
    public bool bNoReplayRecording;

    /// <summary>
    /// Returns the stored seed, or -1 when none has been recorded yet.
    /// </summary>
    public static System.Func<int> onGetSeed;
    public static System.Action<int> onSetSeed;
    System.Random rng;
    int pathIndex=0;

    void Awake()
    {
        Transform xForm = transform;
        leftSidePos = xForm.Find("LeftSideStartPosition");
        rightSidePos = xForm.Find("RightSideStartPosition");
        vehiclesParent = xForm.Find("Vehicles");
        // Awake needs children named LeftSideStartPosition, RightSideStartPosition and Vehicles,
        // plus an EndPoint under each start position.
        leftSideEndPoint = leftSidePos.Find("EndPoint").position;
        rightSideEndPoint = rightSidePos.Find("EndPoint").position;
        // Without a "Paths" child, paths stays null and the spawner uses left-right mode.
        if (transform.Find("Paths") != null)
        {
            paths = GetComponentsInChildren<TrafficNodePath>();
        }
        if(paths!=null)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i].RefreshPath();
            }
        }
    }

    private void CreatePool()
    {
        prefabs = themeVehiclePrefabPools.result;
        lastTheme = ThemeInfo.currentIndex;
        
        // Capping at the pool size means that, below the cap, at least one pooled vehicle is
        // inactive, as long as the active count is accurate.
        if (maxActiveVehicles>prefabs.Length)
        {
            maxActiveVehicles = prefabs.Length;
        }
        if (vehicles != null)
        {
            foreach (GameObject v in vehicles)
            {
                // Replaces the previous theme's vehicles.
                Destroy(v);
            }
        }
        vehicles = new GameObject[prefabs.Length];
        for(int i=0;i<prefabs.Length;i++)
        {
            vehicles[i] = Instantiate(prefabs[i], Vector3.zero, Quaternion.identity);
            vehicles[i].transform.parent = vehiclesParent;
            vehicles[i].SetActive(false);
            vehicles[i].GetComponent<VehicleTraffic>().mySpawner = this;
        }
    }

    void OnEnable()
    {
        if (onGetSeed != null && !bNoReplayRecording)
        {
            int seed = onGetSeed();
            // A value of -1 means there is no seed yet. A fresh seed is drawn, used, and reported
            // through onSetSeed so it can be recorded.
            if (seed == -1)
            {
                rng = new System.Random();
                seed = rng.Next();
                rng = new System.Random(seed);
                onSetSeed(seed);
            }
            else
            {
                rng = new System.Random(seed);
            }
        }
        else
        {
            // Unrecorded traffic uses an unseeded generator.
            rng = new System.Random();
        }

        // Only the starting side is random. Spawn flips it before each side spawn, so the first
        // vehicle uses the opposite side.
        leftSide = rng.NextDouble() >= 0.5;

        // The pool is rebuilt only when the theme changes. lastTheme starts at -1, so the first
        // enable always builds it.
        if (ThemeInfo.currentIndex != lastTheme)
        {
            CreatePool();
        }
        for (int i = 0; i < vehicles.Length; i++)
        {
            vehicles[i].SetActive(false);
        }
        activeVehicles = 0;
        spawning = true;
        justEnabled = true;
        firstFrameDelayed = false;




        if (paths != null)
        {
            justEnabled = false;
            // Paths are handed out from a random starting index, which spreads vehicles over
            // different paths.
            pathIndex = rng.Next(0, paths.Length);
            for (int i = 0; i < vehicles.Length; i++)
            {
                VehicleTraffic traffic = vehicles[i].GetComponent<VehicleTraffic>();
                traffic.usingPath = true;
                traffic.pathController = vehicles[i].GetComponent<VehicleTrafficPathController>();
                traffic.pathController.pathNodes = GetNextPath();
                
                // GetEmptyNode picks a free node using the shared generator, so its draws stay in
                // the seeded sequence.
                traffic.pathController.currentNodeIndex = traffic.pathController.GetEmptyNode(ref rng);
                traffic.pathController.startNodePreset = true;
                prePopulate = true;
                

            }
        }
        
        
        StartCoroutine(Spawn());
        GameOverScreen.onDisplayed += ResetNodeStates;
    }

    PathNode[] GetNextPath()
    {
        // Round robin: with 3 paths and pathIndex 2, path 2 is returned and the index wraps to 0.
        PathNode[] newPath = paths[pathIndex].path;
        pathIndex++;
        if (pathIndex == paths.Length)
        {
            pathIndex = 0;
        }
        return newPath;
    }
    void OnDisable()
    {
        // Disabling this component also deactivates its whole object.
        gameObject.SetActive(false);
        GameOverScreen.onDisplayed -= ResetNodeStates;
    }
    public void EndTriggerReached(GameObject vehicle)
    {
        
        // The trigger hits a child collider, so the vehicle's parent object is the one
        // deactivated.
        vehicle.transform.parent.gameObject.SetActive(false);
        activeVehicles--;
    }
    public void StopSpawning()
    {
        // The loop sees the cleared flag at its next check and ends. Node occupancy is cleared
        // immediately.
        spawning = false;
        ResetNodeStates();
    }
    void ResetNodeStates()
    {
        if(paths==null)
        {
            return;
        }
        for (int i = 0; i < paths.Length; i++)
        {
            paths[i].ClearNodeStates();
        }
    }
    IEnumerator Spawn()
    {
        // Waits one frame after each enable before the first spawn.
        if(!firstFrameDelayed)
        {
            firstFrameDelayed = true;
            yield return null;
        }
        while (spawning)
        {
            // The first pass after enabling, and every pass of the first path wave, runs without
            // waiting.
            if(!justEnabled && !prePopulate)
            {
                // Uniform delay in the range [minSpawnDelay, maxSpawnDelay). With bounds of 1 and
                // 2 and a draw of 0.25, the wait is 1.25 s.
                yield return new WaitForSeconds((float)rng.NextDouble() * (maxSpawnDelay - minSpawnDelay) + minSpawnDelay);
            }


            justEnabled = false;
            if (activeVehicles < maxActiveVehicles)
            {
                int randVehicle = rng.Next(0, vehicles.Length);
                // Steps forward from a random slot, wrapping around, to the next inactive vehicle.
                // This relies on activeVehicles matching the number of active pool entries.
                while (vehicles[randVehicle].activeInHierarchy)
                {
                    randVehicle++;
                    if (randVehicle == vehicles.Length)
                    {
                        randVehicle = 0;
                    }
                }
                VehicleTraffic vehicle = vehicles[randVehicle].GetComponent<VehicleTraffic>();
                //path traffic
                if (vehicle.usingPath)
                {
                    // After the first wave, each path vehicle takes the next path and starts at
                    // its first node.
                    if(!prePopulate)
                    {
                        vehicle.pathController.pathNodes = GetNextPath();
                        vehicle.pathController.startNodePreset = false;
                    }

                    PathNode spawnNode = vehicle.pathController.pathNodes[0];
                    if (vehicle.pathController.startNodePreset)
                    {
                        // A preset start uses the node before currentNodeIndex, so that index must
                        // be at least 1.
                        spawnNode = vehicle.pathController.pathNodes[vehicle.pathController.currentNodeIndex -1];
                    }
                    vehicles[randVehicle].transform.position = spawnNode.xForm.position;
                    vehicles[randVehicle].transform.rotation = spawnNode.xForm.rotation;
                    vehicle.startVelocity = spawnNode.targetVelocity;
                }
                else
                {
                    leftSide = !leftSide;
                    if (leftSide)
                    {
                        vehicles[randVehicle].transform.position = leftSidePos.position;
                        vehicles[randVehicle].transform.rotation = leftSidePos.rotation;
                        vehicle.endPoint = leftSideEndPoint;
                        vehicle.endPointXForm = leftSidePos.Find("EndPoint");
                    }
                    else
                    {
                        vehicles[randVehicle].transform.position = rightSidePos.position;
                        vehicles[randVehicle].transform.rotation = rightSidePos.rotation;
                        vehicle.endPoint = rightSideEndPoint;
                        vehicle.endPointXForm = rightSidePos.Find("EndPoint");
                    }
                }
                
                vehicles[randVehicle].SetActive(true);

                activeVehicles++;
                // The first wave ends once the cap is reached; after that, normal delays apply.
                if(activeVehicles==maxActiveVehicles && prePopulate)
                {
                    prePopulate = false;
                }
            }
        }
    }
}
