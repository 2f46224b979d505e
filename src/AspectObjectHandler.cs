/*
 * Keeps only one of two objects active, a portrait one or a landscape one, to match the screen
 * shape; it also runs in edit mode. By default it follows GameManager's orientation through its
 * change event. With manageOwnOrientationCheck set, it instead measures the screen itself on
 * enable and every frame. Start applies GameManager's orientation whenever a GameManager exists,
 * and falls back to measuring the screen otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AspectObjectHandler : MonoBehaviour
{

	public bool manageOwnOrientationCheck;
	private ScreenOrientation orientation;
    private Vector2 screenResolution;
	
	public GameObject portraitObject;
	public GameObject ladscapeObject;
	void OnEnable()
	{
		
        if (!manageOwnOrientationCheck)
        {
            GameManager.onOrientationChanged += CheckOrientation;
            if (GameManager.instance != null)
            {
                CheckOrientation();
            }
        }
        else
        {
            CheckOwnOrientation(true);
		}
	}
	void OnDisable()
	{
		if(!manageOwnOrientationCheck)
		{
			GameManager.onOrientationChanged -= CheckOrientation;
		}
	}
    
	void Start()
    {
        if (GameManager.instance != null)
        {
            CheckOrientation();
            return;
        }
        else
        {
            CheckOwnOrientation(true);
        }
	}
	void CheckOrientation()
	{
		ScreenOrientation screenOrientation = GameManager.instance.orientation;
		// Only Portrait and Landscape are handled. Any other orientation value leaves both objects
		// as they are.
		switch (screenOrientation)
		{
		case ScreenOrientation.Portrait:
			ladscapeObject.SetActive(false);
			portraitObject.SetActive(true);
			break;
		case ScreenOrientation.Landscape:
			ladscapeObject.SetActive(true);
			portraitObject.SetActive(false);
			break;
		}
	}

    void CheckOwnOrientation(bool forceUpdate)
	{
        //forces correct status
        if(!forceUpdate && screenResolution.x ==Screen.width && screenResolution.y == Screen.height)
        {
            return;
        }
		ScreenOrientation previousOrientation = orientation;
        Vector2 oldResolution = new Vector2(screenResolution.x, screenResolution.y);
        screenResolution = new Vector2(Screen.width, Screen.height);
        if (oldResolution != screenResolution)
        {
            forceUpdate = true;
        }

		// Width greater than height means landscape, as with 1920x1080. A square screen counts as
		// portrait.
		orientation = screenResolution.x > screenResolution.y ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
        
        //don't update to unnecessarily change the object state
        if (!forceUpdate && orientation == previousOrientation)
        {
            return;
        }

		switch (orientation)
		{
		case ScreenOrientation.Portrait:
			ladscapeObject.SetActive(false);
			portraitObject.SetActive(true);
			break;
		case ScreenOrientation.Landscape:
			ladscapeObject.SetActive(true);
			portraitObject.SetActive(false);
			break;
		}
	}

    void Update()
    {
        if(manageOwnOrientationCheck)
        {
            // Passing true reapplies the object states every frame, whether or not the size
            // changed.
            CheckOwnOrientation(true);
        }
    }
}
