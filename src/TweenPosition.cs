/*
 * Tweens position between from and to, writing anchoredPosition for UI, MovePosition for a
 * rigidbody and localPosition otherwise.
 */
using UnityEngine;

public class TweenPosition : BaseTween
{
    public Vector3 from;
    public Vector3 to;
    public bool toIsOffset;

    Transform xForm;
    RectTransform rectForm;
    Rigidbody rBody;

    protected override void OnInit()
    {
        xForm = transform;
        rectForm = xForm as RectTransform;
        if (Application.isPlaying) {
            rBody = GetComponent<Rigidbody>();
            // OnInit runs before Play registers the node, so forcing FixedUpdate here places
            // rigidbody tweens in the physics list.
            if (rBody != null && updateType != UpdateType.FixedUpdate) {
                updateType = UpdateType.FixedUpdate;
            }
        }
    }

    protected override void Apply(float value)
    {
        // With toIsOffset, to is relative to from: from (1,0,0) and to (2,0,0) end at (3,0,0).
        Vector3 position = Vector3.LerpUnclamped(from, toIsOffset ? from + to : to, value);

        if (rectForm != null) {
            rectForm.anchoredPosition = position;

            //Temporary fix since the anchoredPosition doesn't set Z properly yet
            if (rectForm.localPosition.z != position.z) {
                rectForm.localPosition = new Vector3(
                    rectForm.localPosition.x,
                    rectForm.localPosition.y,
                    position.z
                );
            }
        } else {
            if (rBody != null) {
                // from and to are local positions, so the point is converted through the parent
                // into world space for MovePosition.
                rBody.MovePosition((xForm.parent == null) ? position : xForm.parent.TransformPoint(position));
            } else {
                xForm.localPosition = position;
            }
        }
    }
}
