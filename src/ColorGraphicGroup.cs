/*
 * Keeps a list of UI graphics tinted with one shared color, in edit mode as well as play mode. The
 * color is reapplied on enable, every frame when onUpdate is set, and whenever a graphic is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ColorGraphicGroup : MonoBehaviour
{
    public Color color;
    public List<Graphic> elements;

    private int lastCount;
    public bool onUpdate;

    void Update ()
    {
        if (!onUpdate) return;

        ChangeColor(color, true);
    }

    void OnEnable ()
    {
        ChangeColor(color, true);
    }

    public void ChangeColor (Color newColor, bool force = false)
    {
        // Without force, the pass is skipped only when both the color and the element count match
        // the last applied values.
        if (!force && newColor == color && elements.Count == lastCount)
            return;

        color = newColor;
        lastCount = elements.Count;

        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i] == null)
                elements.RemoveAt(i--);
            else
                elements[i].color = newColor;
        }
    }

    public void AddGraphic (Graphic graphic)
    {
        elements.Add(graphic);
        ChangeColor(color, true);
    }
}
