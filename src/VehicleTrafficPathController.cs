/*
 * Steers a traffic car through an ordered list of path nodes. Each frame it turns toward the
 * current node from a look-ahead point, moves on when close enough, and ends the car's life after
 * the last node. GetEmptyNode picks free spawn nodes and marks them occupied.
 */
using UnityEngine;

[RequireComponent(typeof(VehicleTraffic))]
public class VehicleTrafficPathController : MonoBehaviour
{
    [HideInInspector]
    public PathNode[] pathNodes;
    public float minNodeDistance = 1.0f;

    [System.NonSerialized]
    public PathNode currentNode;

    [System.NonSerialized]
    public int currentNodeIndex = 1;

    [System.NonSerialized]
    public bool startNodePreset = false;

    VehicleTraffic myVehicle;
    Transform xForm;

    private bool endOfPath = false;
    private void Awake()
    {
        xForm = transform.Find("Body/LookAhead");
        myVehicle = GetComponent<VehicleTraffic>();

        // Awake starts at node 0. OnEnable, which runs right after, normally moves this to node 1
        // unless a start node was preset.
        if (pathNodes.Length > 0)
        {
            currentNodeIndex = 0;
            currentNode = pathNodes[currentNodeIndex];
        }
    }

    private void OnEnable()
    {
        if (pathNodes.Length > 0)
        {
            myVehicle.steeringAngle = 0;
            if (!startNodePreset)
            {
                currentNodeIndex = 1;
            }
            else
            {
                // The preset flag is used once and cleared, so the next enable starts at node 1
                // again.
                startNodePreset = false;
            }
            currentNode = pathNodes[currentNodeIndex];
            endOfPath = false;
        }
    }

    public int GetEmptyNode(ref System.Random rng)
    {
        // Starts at a random node and probes forward with wraparound, checking every node once.
        // For example, with 4 nodes and a start at 2, if node 2 is taken it tries 3. It returns -1
        // when every node is disabled or occupied.
        var index = rng.Next(0, pathNodes.Length);
        for (int i = 0; i < pathNodes.Length; ++i)
        {
            if (!pathNodes[index].disableSpawn && !pathNodes[index].occupied)
            {
                pathNodes[index].occupied = true;
                return index;
            }
            else
            {
                index = index < pathNodes.Length - 1 ? index + 1 : 0;
            }
        }
        return -1;
    }

    // Start is called before the first frame update
    private void Start()
    {
        if (pathNodes.Length == 0)
        {
            enabled = false;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (endOfPath)
        {
            return;
        }
        if (!myVehicle.crashed)
        {
            SteerToNode();
        }
    }

    private void SteerToNode()
    {
        // The distance is measured from Body/LookAhead, not from the car's origin, so the car
        // turns toward a node before its body reaches it.
        if (Vector3.Distance(xForm.position, currentNode.xForm.position) <= minNodeDistance)
        {
            currentNodeIndex++;

            if (currentNodeIndex == pathNodes.Length)
            {
                endOfPath = true;
                myVehicle.EndLife();
                return;
            }
            else
            {
                currentNode = pathNodes[currentNodeIndex];
            }
        }
        // Vector3.Angle has no sign, so a node to the left (negative local x) gets a negative
        // angle. For example, a node 30° to the right gives +30.
        float newSteer = Vector3.Angle(currentNode.xForm.position - xForm.position, xForm.forward);

        if (xForm.InverseTransformPoint(currentNode.xForm.position).x < 0)
        {
            newSteer = -newSteer;
        }

        myVehicle.steeringAngle = newSteer;
    }
}
