/*
 * Each frame, the swing arm is moved to the wheel anchor and rotated so it points at the linkage
 * target, using the parent's up direction.
 */
using UnityEngine;

public class BikeSwingArm : MonoBehaviour
{
    public Transform wheelAnchor;
    public Transform linkageTarget;
    private Transform xForm;

    void Awake()
    {
        xForm = transform;
    }

    void LateUpdate()
    {
        if (wheelAnchor != null)
        {
            xForm.position = wheelAnchor.position;
        }

        // The rotation is skipped when both points coincide, because LookRotation needs a nonzero
        // direction.
        if (linkageTarget.position != xForm.position)
        {
            xForm.rotation = Quaternion.LookRotation(linkageTarget.position - xForm.position, xForm.parent.up);
        }
    }
}
