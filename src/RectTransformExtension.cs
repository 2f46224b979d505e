using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtension
{
    /// <summary>
    /// Returns a rectangle with its origin at the top-left of the screen: Y is flipped from Unity's
    /// bottom-left screen space.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rectTransform, Canvas canvas)
    {
        Vector3[] corners = new Vector3[4];
        Vector3[] screenCoords = new Vector3[2];

        rectTransform.GetWorldCorners(corners);

        // Overlay canvases have no camera, so null is passed to map the corners.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // Corner 1 is top-left and corner 3 is bottom-right, so after the flip the size is
            // positive.
            screenCoords[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
            screenCoords[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
        }
        else
        {
            screenCoords[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[1]);
            screenCoords[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[3]);
        }

        screenCoords[0].y = Screen.height - screenCoords[0].y;
        screenCoords[1].y = Screen.height - screenCoords[1].y;

        return new Rect(screenCoords[0], screenCoords[1] - screenCoords[0]);
    }

    /// <summary>
    /// Gives an anchoredPosition relative to the canvas pivot; sizeDelta is the real size only for
    /// a canvas that is not stretched by its anchors.
    /// </summary>
    public static Vector3 WorldToCanvasPosition(RectTransform canvasRect, Camera camera, Vector3 position)
    {
        //Vector position (percentage from 0 to 1) considering camera size.
        //For example (0,0) is lower left, middle is (0.5,0.5)
        Vector3 temp = camera.WorldToViewportPoint(position);

        //Calculate position considering our percentage, using our canvas size
        //So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
        temp.x *= canvasRect.sizeDelta.x;
        temp.y *= canvasRect.sizeDelta.y;

        //The result is ready, but, this result is correct if canvas recttransform pivot is 0,0 - left lower corner.
        //But in reality its middle (0.5,0.5) by default, so we remove the amount considering cavnas rectransform pivot.
        //We could multiply with constant 0.5, but we will actually read the value, so if custom rect transform is passed(with custom pivot) , 
        //returned value will still be correct.

        temp.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
        temp.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;
        // Z is dropped because anchoredPosition is 2D.
        temp.z = 0;

        return temp;
    }
}
