/*
 * Runs in edit mode too. Whenever the screen size changes, it shows portraitObjects when width is
 * less than height, and landscapeObjects otherwise, so a square screen counts as landscape.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnableObjectOnOrientation : MonoBehaviour
{
	public GameObject[] portraitObjects;
	public GameObject[] landscapeObjects;

	/// <summary>
	/// Starting at zero makes the first LateUpdate always apply the current orientation.
	/// </summary>
	Vector2 lastScreenRect = Vector2.zero;

	void LateUpdate()
	{
		Vector2 screenRect = new Vector2(Screen.width, Screen.height);

		if(screenRect != lastScreenRect)
        {
			lastScreenRect = screenRect;

			bool portrait = screenRect.x < screenRect.y;

			if(portraitObjects != null)
            {
				for (int i = 0; i < portraitObjects.Length; i++)
					portraitObjects[i].SetActive(portrait);
            }
			
			if(landscapeObjects != null)
            {
				for (int i = 0; i < landscapeObjects.Length; i++)
					landscapeObjects[i].SetActive(!portrait);
			}
        }
    }
}
