/*
 * Turns this object toward a target, or toward a world-space offset from it, after other updates
 * each frame. OnEnable also aims once right away.
 */
using UnityEngine;

public class Lookat : MonoBehaviour 
{

    public Transform target;
    public bool useOffset;
    public Vector3 offset;

    Transform xForm;

    void Awake()
    {
        xForm = transform;
    }

    void OnEnable()
    {
        if (target != null)
        {
            if (useOffset) xForm.LookAt(target.position + offset);
            else xForm.LookAt(target);
        }
    }

    void LateUpdate()
    {
        if (useOffset) xForm.LookAt(target.position + offset);
        else xForm.LookAt(target);
    }
}
