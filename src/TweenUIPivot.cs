/*
 * Tweens a RectTransform's pivot using clamped Lerp, so curve values outside 0..1 stop at
 * fromPivot or toPivot.
 */
using UnityEngine;

public class TweenUIPivot : BaseTween
{
    private RectTransform rectTransform;
    public Vector2 fromPivot;
    public Vector2 toPivot;

    protected override void OnInit()
    {
        rectTransform = transform as RectTransform;
    }

    protected override void Apply(float value)
    {
        rectTransform.pivot = Vector2.Lerp(fromPivot, toPivot, value);
    }
}
