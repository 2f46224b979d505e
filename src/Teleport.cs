using UnityEngine;

public class Teleport : MonoBehaviour
{
    public Transform refPoint;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player") {    //Can technically just teleport any object, but usually only Player
            // Moves the parent of the tagged collider, so the tagged collider must sit on a child
            // of the object to move.
            Transform playerTransform = other.transform.parent;

            playerTransform.position = refPoint.position;
            playerTransform.rotation = refPoint.rotation;
        }
    }
}
