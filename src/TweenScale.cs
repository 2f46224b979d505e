/*
 * Tweens localScale between from and to; unclamped interpolation lets curves overshoot the target
 * scale.
 */
using UnityEngine;

public class TweenScale : BaseTween
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    Transform xForm;

    protected override void OnInit()
    {
        xForm = transform;
    }

    protected override void Apply(float value)
    {
        xForm.localScale = Vector3.LerpUnclamped(from, to, value);
    }
}
