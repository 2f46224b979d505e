/*
 * Moves the object toward each path transform in turn, turning to face it, and deactivates the
 * object after the last one; disabling resets it to its starting position and first waypoint.
 */
using UnityEngine;

public class PathWalker : MonoBehaviour
{
    //*** EVENTS ***//

    public System.Action onPathComplete;
    //*** ATTRIBUTES ***//

    public Vector3 offset = new Vector3(0, 0.01f, 0);

    public float moveSpeed;
    public float facingSpeed;
    public Transform[] path;

    Vector3 startPosition;
    int index = 0;

    private void Awake()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        Vector3 targetPos = path[index].position + offset;
        transform.position = Vector3.MoveTowards(transform.position, targetPos, moveSpeed * Time.deltaTime);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(targetPos - transform.position, Vector3.up), facingSpeed * Time.deltaTime);
        // A waypoint counts as reached within 1 unit, so the walker moves on before touching it.
        if (Vector3.Distance(transform.position, targetPos) < 1f)
        {
            index++;
            if (index == path.Length)
            {
                // Deactivating runs OnDisable, which resets index to 0, so path[index] stays in
                // range if the object is enabled again.
                gameObject.SetActive(false);
            }
        }
    }

    private void OnDisable()
    {
        transform.position = startPosition;
        index = 0;
    }
}
