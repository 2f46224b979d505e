/*
 * Pushes a vehicle's rigidbody away from this trigger mesh's surface while the vehicle is inside
 * it. Only the volume entered most recently, identified by its sibling index, applies force, and
 * at most once per physics step.
 */
using UnityEngine;

public class LoopStickingVolume : MonoBehaviour
{
    /// <summary>
    /// Shared by all volumes, so entering a new volume stops the previous one from pushing.
    /// </summary>
    public static int currentForceMeshIndex = -1;

    int siblingIndex;
    bool processedStay;

    Vector3 normalAverage;
    Rigidbody carRB;

    void Awake()
    {
        siblingIndex = transform.GetSiblingIndex();    
        Vector3[] normals = GetComponent<MeshFilter>().mesh.normals;
        // The normals are negated while being summed, so the averaged direction points against the
        // mesh's normals.
        foreach (Vector3 s in normals) normalAverage -= transform.TransformDirection(s);
        normalAverage /= normals.Length;
        normalAverage.Normalize();
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle")) return;
        carRB = col.GetComponentInParent<Rigidbody>();
        currentForceMeshIndex = siblingIndex;
    }

    void OnTriggerStay(Collider col)
    {
        if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle")) return;
        if (currentForceMeshIndex != siblingIndex) return;
        // The flag is reset in FixedUpdate, which limits the push to one AddForce per physics step
        // even when several vehicle colliders report a stay.
        if (processedStay) return;
        carRB.AddForce(normalAverage * 10000f);
        processedStay = true;
    }

    void FixedUpdate()
    {
        processedStay = false;
    }
}
