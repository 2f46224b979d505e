/*
 * Sizes a UI rectangle to a fixed video aspect ratio and derives, from its canvas, the rectangle's
 * normalised screen position and size factors for a native video overlay. Awake fills any
 * unassigned camera, Image, RectTransform and parent Canvas references, shows the Image only in
 * the editor, and calls SetTransform. ShowNativeExpress, SetScreenBottom and screen rotation
 * recompute the same values; a canvas must be resolvable before SetTransform runs.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class NativeCrossPromo : MonoBehaviour
{

	[SerializeField] string slotID;
	[SerializeField] Camera camera;

	[SerializeField] float x, y;
	[SerializeField] float width, height;
	[SerializeField] float widthFactor, heightFactor;
	[SerializeField] float videoRatio = 1.2702702f;

	[SerializeField] RectTransform rect;
	[SerializeField] Image image;

	[Header("Canvas property")]
	[SerializeField] Canvas canvas;
	[SerializeField] RectTransform canvasTransform;
	[SerializeField] Vector2 canvasSize;

	[DllImport("__Internal")] private static extern void setVideoPosition(string id, float x, float y, float width, float height);

	public void InitNativeExpress(string slotId)
	{

	}


	public void Init()
	{
	}

	void Awake()
	{
		if (!camera)
		{
			camera = Camera.main;
		}

		if (image == null)
		{
			image = GetComponent<Image>();
		}

		image.enabled = Application.isEditor;

		if(rect == null)
		{
			rect = GetComponent<RectTransform>();
		}

		if(canvasTransform == null)
		{
			canvas = GetComponentInParent<Canvas>();
			if(canvas)
			{
				canvasTransform = canvas.GetComponent<RectTransform>();
			}
		}
		SetTransform();
	}

	public void SetTransform()
	{
		//调整比例
		var size = rect.sizeDelta;
		width = size.x;
		// Height follows width: a 300-wide rect becomes about 381 high with the default ratio.
		height = width * videoRatio;
		rect.sizeDelta = new Vector2(width, height);

		//world to screen pos

		canvasSize = canvasTransform.sizeDelta;

		widthFactor = width / canvasSize.x;
		heightFactor = height / canvasSize.y;

		//render model
		if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
		{
			// An overlay canvas already places transform.position in screen pixels, while other
			// modes project through the camera; x and y are fractions measured from the screen's
			// bottom-left.
			x = transform.position.x / Screen.width;
			y = transform.position.y / Screen.height;

		}
		else
		{
			var scaledScreenV3 = camera.WorldToScreenPoint(transform.position);
			x = scaledScreenV3.x / Screen.width;
			y = scaledScreenV3.y / Screen.height;
		}

		//screen factor
		if (canvas.renderMode == RenderMode.WorldSpace)
		{
			// For a world-space canvas the factors are the canvas scale times 100 over the screen
			// size: width 300 at scale 0.01 on a 1920-wide landscape screen gives 0.15625; other
			// orientations keep the canvas-ratio factors.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft)
			{
				widthFactor = width * canvasTransform.localScale.x * 100f / Screen.width;
				heightFactor = height * canvasTransform.localScale.y * 100f / Screen.height;

			}
			else if (Screen.orientation == ScreenOrientation.Portrait)
			{
				widthFactor = width * canvasTransform.localScale.y * 100f / Screen.height;
				heightFactor = height * canvasTransform.localScale.x * 100f / Screen.width;
			}
		}
		else
		{
			widthFactor = width / canvasSize.x;
			heightFactor = height / canvasSize.y;
		}
	}


	// Use this for initialization
	void Start()
	{
	}

	void OnDestroy()
	{
		RecycleNativeExpress();
	}

	public void ShowNativeExpress()
	{
		SetTransform();
	}

	public void SetScreenBottom()
	{
		var rect = canvasTransform.rect;
		Vector2 size = new Vector2(rect.width, rect.width * videoRatio);
		float screenRatio = (Screen.width * 1f / Screen.height);
		// Screens wider than 9:16 (0.5625) shrink the rect to 70%: a 1536 x 2048 screen (0.75)
		// shrinks it, while 1080 x 1920 does not.
		this.rect.sizeDelta = screenRatio > 0.5625 ? size * 0.7f : size;
		this.rect.anchoredPosition = new Vector2(0, -canvasTransform.sizeDelta.y / 2f + this.rect.sizeDelta.y / 2);
		var scaledScreenV3 = camera.WorldToScreenPoint(transform.position);
		x = scaledScreenV3.x / Screen.width;
		y = scaledScreenV3.y / Screen.height;
		SetTransform();
	}

	void ResetPosition()
	{
		SetTransform();
	}

	public void RecycleNativeExpress()
	{
		// Invoke finds Init by name four seconds later, so renaming Init stops this call.
		Invoke("Init", 4f);
	}

	void OnScreenRotate(ScreenOrientation orientation)
	{
		ResetPosition();
	}
}
