using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches the listed graphics between their starting colours and 40 percent RGB whenever the
/// button's interactable state changes.
/// </summary>
public class DimButtonHierarchy : MonoBehaviour
{
    //All UI Elements with a Graphic Component that need to get dimmed when the button isn't interactable
    public Graphic[] images;
    Color[] startColors;
    Color[] dimmedColors;

    Button parentButton;
    /// <summary>
    /// Starts as true, so a button that is already non-interactable is dimmed on the first Update.
    /// </summary>
    bool lastInteractibleState = true;

    void Awake()
    {
        startColors = new Color[images.Length];
        dimmedColors = new Color[images.Length];

        //First read in Start Colors
        for (int i = 0; i < images.Length; i++)
        {
            startColors[i] = images[i].color;
            //Determine it's dimmed Value
            Vector3 startColVector = new Vector3(startColors[i].r, startColors[i].g, startColors[i].b);

            //Dim it
            Vector3 dimmedVector = startColVector * 0.4f;

            // The new Color has alpha 1, so transparency is lost. For example, (1, 0.5, 0) dims to
            // (0.4, 0.2, 0).
            dimmedColors[i] = new Color(dimmedVector.x, dimmedVector.y, dimmedVector.z);
        }

        parentButton = GetComponent<Button>();
    }

    void Update()
    {
        //Check if we've changed our interactable state
        if (parentButton.interactable != lastInteractibleState)
        {
            //Invert all the colors to the opposite state
            for (int i = 0; i < images.Length; i++)
            {
                images[i].color = parentButton.interactable ? startColors[i] : dimmedColors[i];
            }

            lastInteractibleState = parentButton.interactable;
        }
    }
}
