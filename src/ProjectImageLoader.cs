using UnityEngine;
using UnityEngine.UI;

public class ProjectImageLoader : MonoBehaviour 
{
    public GameObject parentScreen;

    public string path;
    public float seasonalScale = 1.0f;
    public Vector3 offset;

	/// <summary>
	/// Loads a sprite whose path gets a season suffix, e.g. path "Logo" becomes ResourceRoot +
	/// "/Logo" + "Christmas"; the scale and offset apply only while a season is active.
	/// </summary>
	void Start () 
    {
        Image img = GetComponent<Image>();

        // Paths to assets gets changed depending on a season
        string pathToAsset = Global.ResourceRoot + "/" + path;

        if (Seasons.isSeasonActive)
        {
            if (Seasons.Christmas.active)
            {
                pathToAsset += "Christmas";
            }
            else if (Seasons.China.active)
            {
                pathToAsset += "SpringFestival";

                // Different positions for Main and StartScreen
                if (parentScreen)
                {
                    // Matched by GameObject name, so renaming these screens drops the layout
                    // change.
                    if (parentScreen.name == "Main")
                    {
                        // Move the logo up
                        RectTransform rt = img.rectTransform;
                        Vector2 pos = rt.anchoredPosition;
                        rt.anchoredPosition = new Vector2(pos.x, pos.y + 105f);
                    }
                    else if (parentScreen.name == "StartScreen")
                    {
                        // Increase the width
                        img.rectTransform.sizeDelta = new Vector2(980f, 420f);
                    }
                }
            }

            Transform myTransform = transform;
            myTransform.localScale = myTransform.localScale * seasonalScale;
            // Adds the offset in world space, not anchored UI space.
            myTransform.position += offset;
        }

        // Load path resource and set it as an image sprite
        img.sprite = Resources.Load<Sprite>(pathToAsset);
	}
}
