/*
 * Can put the rigidbody to sleep on Awake; on contact with a Player-tagged object, it ignores
 * collisions with that object's first child collider.
 */
using UnityEngine;

public class DisableCollisionWithOther : MonoBehaviour
{
    public bool startAsleep = true;
    private void Awake()
    {
        if (startAsleep)
        {
            GetComponent<Rigidbody>().Sleep();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            // GetComponentInChildren checks the object itself first, and the pair stops colliding
            // from then on.
            Physics.IgnoreCollision(collision.gameObject.GetComponentInChildren<Collider>(), GetComponent<Collider>());
        }
    }
}
