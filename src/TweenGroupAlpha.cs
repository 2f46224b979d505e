/*
 * Tweens a CanvasGroup's alpha so all of its child UI fades together; RequireComponent guarantees
 * the group that OnInit fetches.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class TweenGroupAlpha : BaseTween
{
    CanvasGroup group;

    [Range(0f, 1f)]
    public float from = 1;

    [Range(0f, 1f)]
    public float to = 1;

    protected override void OnInit()
    {
        group = GetComponent<CanvasGroup>();
    }

    protected override void Apply(float value)
    {
        group.alpha = Mathf.LerpUnclamped(from, to, value);
    }
}
