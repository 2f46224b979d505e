/*
 * Checks whether the screen is narrower than a 9:16 aspect ratio.
 */
using UnityEngine;

public class AutoAdjustment : MonoBehaviour
{
    private RectTransform rectTransform;

    private void Start()
    {

    }

    bool IsLongScreen()
    {
        return Screen.width * 1.0f / Screen.height < 0.5625f;
    }
}
