/*
 * Holds the PathNode components under this object in hierarchy order, and can mark all of them
 * unoccupied.
 */
using UnityEngine;

public class TrafficNodePath : MonoBehaviour
{
    [System.NonSerialized]
    public PathNode[] path;
    void Awake()
    {
        // Inactive children are not included.
        path = GetComponentsInChildren<PathNode>();
    }

    public void RefreshPath()
    {
        path = GetComponentsInChildren<PathNode>();
    }

    public void ClearNodeStates()
    {
        for (int i = 0; i < path.Length; i++)
        {
            path[i].occupied = false;
        }
    }
}
