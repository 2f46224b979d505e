/*
 * Spins this object about world Y from the right stick or from a mouse drag that starts inside
 * DragRect. After release, the spin coasts down through a lerp, or stops at once when lerping is
 * off. An active blocking object suspends all input. Two or more touches stop rotation, and
 * lastTouch keeps it off until every touch lifts.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalPivot : MonoBehaviour
{
    public GameObject blockingObject;

    public bool useLerping = true;
    public float rotationSpeed;
    public float initAngle;
    public float lerpSpeed;

    Transform xForm;
    float yAxis;
    float xAxis;
    float speed;
    int lastTouch;
    float holdTimer;
    RectTransform dragRect;
    Canvas canvas;

    void Awake()
    {
        xForm = transform;
        dragRect = GameObject.Find("DragRect").GetComponent<RectTransform>();
        canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
    }

    void OnEnable()
    {
        xForm.localEulerAngles = new Vector3(0, initAngle, 0);
    }
    
	void Update()
    {
        if((blockingObject != null) && blockingObject.activeSelf)
        {
            return;
        }

        //Camera Rotation controls

        if (Mathf.Abs(Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X)) > .2f)
        {
            // The stick applies only past a 0.2 dead zone, and its rotation is added directly,
            // separate from the coasting speed.
            xForm.Rotate(0, Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X) * rotationSpeed, 0, Space.World);
        }
        if ((Input.touchCount < 2) && lastTouch < 2)
        {
            //allow auto rotation to slow down with a lerp even while touch is happening            
            xForm.Rotate(0, speed * rotationSpeed, 0, Space.World);


            if (Input.touchCount == 0)
                lastTouch = 0;


            if(Input.GetMouseButton(0))
            {
                var localPointer =
                    new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                var dragScreenRect = dragRect.GetScreenRect(canvas);

                // A press outside DragRect returns after this frame's coasting rotation but before
                // speed is updated.
                if (!dragScreenRect.Contains(localPointer))
                    return;

                // Counts frames held inside the rect. The drag takes over on the fourth frame,
                // when the count first exceeds 3.
                holdTimer += 1;
            }

            if (Input.GetMouseButton(0) && holdTimer > 3f)
            {
                holdTimer += 1;
                xAxis = Input.GetAxis("Mouse X");
                speed = xAxis;
            }
            else if (useLerping)
            {
                float lerp = Time.deltaTime * lerpSpeed;
                // Example: lerpSpeed 5 at 60 fps removes about 8% of the remaining speed each
                // frame.
                speed = Mathf.Lerp(speed, 0, lerp);
            }
            else
            {
                speed = 0;
            }

            if (Input.GetMouseButtonUp(0))
            {
                // The hold count resets on release, so each new drag waits its own four frames
                // again.
                holdTimer = 0;
                return;
            }
        }
        else
        {
            //true or else it gets stuck
            lastTouch = Input.touchCount;
            speed = 0;
        }
    }


}
