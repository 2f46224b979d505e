/*
 * Passes every collider that enters this trigger to the spawner held in mySpawner.
 */
using UnityEngine;

public class TrafficEndTrigger : MonoBehaviour
{

    [System.NonSerialized]
    public TrafficSpawner mySpawner;
    void OnTriggerEnter(Collider other)
    {
        mySpawner.EndTriggerReached(other.gameObject);
    }
    
}
