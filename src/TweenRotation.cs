/*
 * Tweens rotation by interpolating Euler angles from from to to, and moves a rigidbody in
 * FixedUpdate when one is present.
 */
using UnityEngine;

public class TweenRotation : BaseTween
{
    Transform xForm;
    Rigidbody rBody;
    public Vector3 from;
    public Vector3 to;

    protected override void OnInit()
    {
        xForm = transform;
        if (Application.isPlaying) {
            rBody = GetComponent<Rigidbody>();
            if (rBody != null && updateType != UpdateType.FixedUpdate) {
                updateType = UpdateType.FixedUpdate;
            }
        }
    }

    protected override void Apply(float value)
    {
        // Each angle is interpolated separately, so 0 to 360 on y spins a full turn rather than
        // taking the shortest path.
        var rotEuler = Quaternion.Euler(Vector3.LerpUnclamped(from, to, value));
        if (rBody == null) {
            xForm.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(from, to, value));
        } else {
            // The parent's rotation times the local rotation gives the world rotation that
            // MoveRotation expects.
            rBody.MoveRotation((xForm.parent == null) ? rotEuler : xForm.parent.rotation * rotEuler);
        }
    }
}
