/*
 * Tweens the color of a UI Graphic and of a SpriteRenderer on the same object, whichever of the
 * two exist, between from and to.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenColor : BaseTween
{
    public Color from = Color.white;
    public Color to = Color.white;

    Graphic graphic;
    SpriteRenderer sprite;

    protected override void OnInit()
    {
        graphic = GetComponent<Graphic>();
        sprite = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// LerpUnclamped lets curve values beyond 0..1 overshoot past from or to.
    /// </summary>
    protected override void Apply(float value)
    {
        if (graphic != null) {
            graphic.color = Color.LerpUnclamped(from, to, value);
        }
        if (sprite != null) {
            sprite.color = Color.LerpUnclamped(from, to, value);
        }
    }
}
