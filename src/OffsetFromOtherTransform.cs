/*
 * Holds this object at a fixed world offset from another object found by name. Update retries the
 * lookup every frame until it succeeds. The frame the lookup succeeds does not move the object
 * yet.
 */
using UnityEngine;

public class OffsetFromOtherTransform : MonoBehaviour
{
    public string otherName = "";

    public Vector3 offset;
    Transform target;
    bool targetFound;
    Transform xform;

    void Awake()
    {
        xform = transform;
    }

    void Start()
    {
        GameObject targetObject = GameObject.Find(otherName);
        if (targetObject != null)
        {
            target = targetObject.transform;
            targetFound = true;
        }
    }

    void Update()
    {
        if (!targetFound) {
            GameObject targetObject = GameObject.Find(otherName);
            if (targetObject != null) {
                target = targetObject.transform;
                targetFound = true;
            }                
        }
    
        else
        {
            xform.position = target.position + offset;
        }
    }
}
