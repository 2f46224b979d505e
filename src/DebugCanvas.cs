/*
 * Shows two static debug strings, each with its own colour, on child Text labels; any script can
 * write line1 and line2, and each is cleared in Update unless its clear flag is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugCanvas : MonoBehaviour
{
    public bool clear1OnUpdate = true;
    public bool clear2OnUpdate = true;

    public static Color color1 = Color.white;
    public static Color color2 = Color.white;
    public static string line1;
    public static string line2;

    Text[] labels;

    void Awake()
    {
        labels = GetComponentsInChildren<Text>();
    }

    void Update()
    {
        if (clear1OnUpdate)
        {
            line1 = "";
        }
        if (clear2OnUpdate)
        {
            line2 = "";
        }
    }

    void LateUpdate()
    {
        // Needs at least two Text children: the first shows line1 and the second shows line2.
        labels[0].color = color1;
        labels[0].text = line1;
        labels[1].color = color2;
        labels[1].text = line2;
    }
}
