/*
 * Turns pointer presses on a UI object into static slow or fast events, chosen by its direction
 * field, so listeners need no reference to the button. Each down event is paired with one up
 * event: OnPointerUp sends it normally, and OnDisable sends it if the object is disabled while
 * still held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TimeControlButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
    public delegate void SlowButtonDown();
    public delegate void SlowButtonUp();
    public delegate void FastButtonDown();
    public delegate void FastButtonUp();

    public enum Direction
    {
        Slow,
        Fast
    }

    public Direction direction;
    /// <summary>
    /// True between a down event and its matching up event; OnDisable reads it so it never sends a
    /// second up.
    /// </summary>
    private bool buttonDown;

    public static event SlowButtonDown onSlowButtonDown;
    public static event SlowButtonUp onSlowButtonUp;
    public static event FastButtonDown onFastButtonDown;
    public static event FastButtonUp onFastButtonUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (direction == Direction.Slow)
        {
            if (onSlowButtonDown != null)
                onSlowButtonDown();
        }
        else if (direction == Direction.Fast)
        {
            if (onFastButtonDown != null)
                onFastButtonDown();
        }
        buttonDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (direction == Direction.Slow)
        {
            if (onSlowButtonUp != null)
                onSlowButtonUp();
        }
        else if (direction == Direction.Fast)
        {
            if (onFastButtonUp != null)
                onFastButtonUp();
        }
        buttonDown = false;
    }

    void OnDisable()
    {
        // Without this, listeners would get a down with no up when the object is disabled
        // mid-press.
        if (buttonDown)
        {
            if (direction == Direction.Slow)
            {
                if (onSlowButtonUp != null)
                    onSlowButtonUp();
            }
            else if (direction == Direction.Fast)
            {
                if (onFastButtonUp != null)
                    onFastButtonUp();
            }
            buttonDown = false;
        }
    }
}
