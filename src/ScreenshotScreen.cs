/*
 * Runs a photo mode: while enabled, the main camera draws only inside an on-screen preview
 * rectangle and follows the driver's head, and the camera buttons capture one 1024x1024 frame. A
 * capture renders the world camera and then the UI camera into the same render texture, reads it
 * back into a texture shown in the preview, and writes it as a JPEG to the app's external cache
 * folder, where the share buttons hand it to an Android share chooser. The static shareState and
 * takingShot flags let LateUpdate and UpdateCameraRect hold the follow camera and viewport still
 * while a shot is taken or shown. OnDisable undoes what OnEnable sets up, including deleting the
 * saved file.
 */
using System;
using System.Collections;
using System.IO;
using android.widget;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScreenshotScreen : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened screen.
	/// </summary>
	public static ScreenshotScreen instance;

	/// <summary>
	/// True while a captured shot is on display with Share and Discard showing; LateUpdate stops
	/// following the head while it is set.
	/// </summary>
	public static bool shareState;

	/// <summary>
	/// True for the whole of TakeShotRoutine; it blocks a second capture and stops UpdateCameraRect
	/// from moving the viewport mid-render.
	/// </summary>
	public static bool takingShot;

	/// <summary>
	/// Lerp factor per unscaled second in LateUpdate; at 1 and 60 fps the rig closes about 1/60 of
	/// the remaining gap to the head each frame.
	/// </summary>
	public float followRate = 1f;

	public GameObject renderCameraRoot;

	public GameObject renderCameraCanvas;

	public GameObject flash;

	public RawImage capturedImagePreview;

	public Camera mainCamera;

	public Camera UICamera;

	public AudioSource sound;

	private Button resumeButton;

	private Button cameraButton_LS;

	private Button advanceButton_LS;

	private Button shareButton_LS;

	private Button discardButton_LS;

	private Button cameraButton_PT;

	private Button advanceButton_PT;

	private Button shareButton_PT;

	private Button discardButton_PT;

	private GameObject landscapeRoot;

	private GameObject portraitRoot;

	private Transform driverHead;

	private Transform cameraRootXForm;

	private RectTransform previewRect;

	private Canvas myCanvas;

	/// <summary>
	/// Screen-pixel rect last applied to mainCamera from the preview rectangle.
	/// </summary>
	private Rect pixelRect;

	private RenderTexture renderTarget;

	private Texture2D capturedSnapshot;

	private string externalCacheDir;

	public Rect GetPreviewRect()
	{
		return previewRect.GetScreenRect(myCanvas);
	}

	/// <summary>
	/// Tests a screen-space point against the preview rectangle as it is currently laid out on the
	/// canvas.
	/// </summary>
	public bool InputInsidePreviewRect(Vector2 point)
	{
		if (previewRect.GetScreenRect(myCanvas).Contains(point))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Landscape and portrait button sets get the same handlers, so either layout behaves alike.
	/// </summary>
	private void Awake()
	{
		instance = this;
		Transform transform = base.transform;
		previewRect = transform.Find("Rect").GetComponent<RectTransform>();
		myCanvas = GetComponentInParent<Canvas>();
		resumeButton = transform.Find("Resume").GetComponent<Button>();
		resumeButton.onClick.AddListener(Resume);
		landscapeRoot = transform.Find("LandscapeButtons").gameObject;
		cameraButton_LS = landscapeRoot.transform.Find("Camera").GetComponent<Button>();
		cameraButton_LS.onClick.AddListener(TakeShot);
		shareButton_LS = landscapeRoot.transform.Find("Share").GetComponent<Button>();
		shareButton_LS.onClick.AddListener(OnShareClicked);
		advanceButton_LS = landscapeRoot.transform.Find("Advance").GetComponent<Button>();
		discardButton_LS = landscapeRoot.transform.Find("Discard").GetComponent<Button>();
		discardButton_LS.onClick.AddListener(Discard);
		portraitRoot = transform.Find("PortraitButtons").gameObject;
		cameraButton_PT = portraitRoot.transform.Find("Camera").GetComponent<Button>();
		cameraButton_PT.onClick.AddListener(TakeShot);
		shareButton_PT = portraitRoot.transform.Find("Share").GetComponent<Button>();
		shareButton_PT.onClick.AddListener(OnShareClicked);
		advanceButton_PT = portraitRoot.transform.Find("Advance").GetComponent<Button>();
		discardButton_PT = portraitRoot.transform.Find("Discard").GetComponent<Button>();
		discardButton_PT.onClick.AddListener(Discard);
	}

	private void OnEnable()
	{
		// A fresh 1024x1024 target with a 24-bit depth buffer is created on each enable; OnDisable
		// releases it.
		renderTarget = new RenderTexture(1024, 1024, 24);
		renderTarget.antiAliasing = 4;
		// Re-fits the viewport to the preview rect whenever orientation changes; OnDisable removes
		// this handler.
		GameManager.onOrientationChanged += UpdateCameraRect;
		AudioManager.instance.StopMusic();
		shareButton_LS.gameObject.SetActive(false);
		shareButton_PT.gameObject.SetActive(false);
		// The rig starts at the head so LateUpdate's easing begins there instead of sweeping in
		// from wherever it was left.
		driverHead = GameManager.instance.playerVehicle.myDriver.driversHead.transform;
		cameraRootXForm = renderCameraRoot.transform;
		cameraRootXForm.position = driverHead.position;
		renderCameraRoot.SetActive(true);
		renderCameraCanvas.SetActive(false);
		UpdateCameraRect();
		Gamepad.SetFirstButtonForNavigation(resumeButton);
	}

	private void OnDisable()
	{
		GameManager.onOrientationChanged -= UpdateCameraRect;
		// Music resumes only if the player's vehicle hasn't crashed and the audio manager still
		// exists.
		if (!GameManager.instance.playerVehicle.crashed && AudioManager.instance != null)
		{
			AudioManager.instance.StartMusic(0f);
		}
		if (renderCameraRoot != null)
		{
			// Discard resets the share state and re-enables the main camera before the rig is
			// hidden.
			Discard();
			renderCameraRoot.SetActive(false);
		}
		if (capturedImagePreview.texture != null)
		{
			capturedImagePreview.texture = null;
		}
		if (capturedSnapshot != null)
		{
			Destroy(capturedSnapshot);
			capturedSnapshot = null;
		}
		// The JPEG exists only while this screen is open; deleting it here keeps no capture past
		// the screen's life.
		string filePath = GetFilePath();
		if (File.Exists(filePath))
		{
			File.Delete(filePath);
		}
		if (renderTarget != null)
		{
			renderTarget.Release();
			Destroy(renderTarget);
		}
		renderTarget = null;
		GC.Collect();
	}

	/// <summary>
	/// Sets every button in both layouts at once.
	/// </summary>
	private void EnableInteraction(bool enable)
	{
		resumeButton.interactable = enable;
		cameraButton_LS.interactable = enable;
		shareButton_LS.interactable = enable;
		advanceButton_LS.interactable = enable;
		discardButton_LS.interactable = enable;
		cameraButton_PT.interactable = enable;
		shareButton_PT.interactable = enable;
		advanceButton_PT.interactable = enable;
		discardButton_PT.interactable = enable;
	}

	private void Resume()
	{
		GameManager.instance.ScreenshotMode();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
	}

	/// <summary>
	/// Confines the main camera to the preview rectangle in screen pixels, so the live view appears
	/// only inside the preview frame. Skipped during a capture, when the camera is drawing into the
	/// render texture at full size.
	/// </summary>
	private void UpdateCameraRect()
	{
		if (!takingShot)
		{
			pixelRect = previewRect.GetScreenRect(myCanvas);
			mainCamera.pixelRect = pixelRect;
		}
	}

	/// <summary>
	/// Returns from the captured-shot state to live view: Camera and Advance show again, the flash
	/// hides, and the main camera is re-enabled with its preview viewport, which TakeShotRoutine
	/// replaced with a full rect.
	/// </summary>
	private void Discard()
	{
		SetButtonsReadyToShare(false);
		flash.SetActive(false);
		shareState = false;
		mainCamera.enabled = true;
		UpdateCameraRect();
	}

	/// <summary>
	/// Both layouts switch together: true shows Share and Discard and hides Camera and Advance,
	/// false does the opposite; shareState follows the same value.
	/// </summary>
	private void SetButtonsReadyToShare(bool state)
	{
		shareState = state;
		shareButton_LS.gameObject.SetActive(state);
		discardButton_LS.gameObject.SetActive(state);
		cameraButton_LS.gameObject.SetActive(!state);
		advanceButton_LS.gameObject.SetActive(!state);
		shareButton_PT.gameObject.SetActive(state);
		discardButton_PT.gameObject.SetActive(state);
		cameraButton_PT.gameObject.SetActive(!state);
		advanceButton_PT.gameObject.SetActive(!state);
	}

	/// <summary>
	/// Presses during a running capture are ignored.
	/// </summary>
	private void TakeShot()
	{
		if (!takingShot)
		{
			StartCoroutine(TakeShotRoutine());
		}
	}

	/// <summary>
	/// Renders the world camera into the target, waits one frame, then renders the UI camera onto
	/// the same target so the overlay canvas sits on top of the scene in the capture.
	/// </summary>
	private IEnumerator TakeShotRoutine()
	{
		takingShot = true;
		RenderTexture oldRT = RenderTexture.active;
		RenderTexture.active = renderTarget;
		mainCamera.enabled = true;
		mainCamera.targetTexture = renderTarget;
		// A full normalized rect makes the camera cover the whole 1024x1024 target rather than the
		// preview-sized pixel rect.
		mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
		renderCameraCanvas.SetActive(true);
		UICamera.gameObject.SetActive(true);
		UICamera.targetTexture = renderTarget;
		// Forces canvas layout so the just-activated overlay canvas is drawn in this render.
		Canvas.ForceUpdateCanvases();
		mainCamera.Render();
		yield return 0;
		UICamera.Render();
		mainCamera.targetTexture = null;
		UICamera.gameObject.SetActive(false);
		renderCameraCanvas.SetActive(false);
		UICamera.targetTexture = null;
		// Set again because ReadPixels copies from whichever render texture is active.
		RenderTexture.active = renderTarget;
		// RGB24 without mipmaps, so the capture has no alpha channel.
		Texture2D snapshot = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
		snapshot.ReadPixels(new Rect(0f, 0f, 1024f, 1024f), 0, 0, false);
		snapshot.Apply();
		// The previous capture is destroyed before being replaced, so only one snapshot texture is
		// held.
		if (capturedSnapshot != null)
		{
			Destroy(capturedSnapshot);
		}
		capturedSnapshot = snapshot;
		capturedImagePreview.texture = snapshot;
		byte[] bytes = snapshot.EncodeToJPG(90);
		string filePath = GetFilePath();
		// A failed write is logged and shown as a toast, but the shot is still displayed and the
		// share buttons still appear.
		try
		{
			File.WriteAllBytes(filePath, bytes);
		}
		catch (Exception e)
		{
			Analytics.LogException(e, false);
			Toast.showText("Error: " + e.Message, 1);
		}
		RenderTexture.active = oldRT;
		takingShot = false;
		// With the main camera off, the preview shows the frozen snapshot instead of the live
		// view.
		mainCamera.enabled = false;
		sound.Play();
		flash.SetActive(true);
		SetButtonsReadyToShare(true);
	}

	/// <summary>
	/// Queries the current activity's external cache directory through the Android Java bridge on
	/// the first call and reuses the cached path afterwards.
	/// </summary>
	private string GetFileDir()
	{
		if (externalCacheDir != null)
		{
			return externalCacheDir;
		}
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		using (unityPlayer)
		{
			using (AndroidJavaObject cacheDir = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getExternalCacheDir", new object[0]))
			{
				externalCacheDir = cacheDir.Call<string>("getPath", new object[0]);
			}
		}
		return externalCacheDir;
	}

	private string GetFilePath()
	{
		// A fixed file name, so each capture overwrites the previous one.
		return GetFileDir() + "/FailyBrakes.jpg";
	}

	/// <summary>
	/// Builds a SEND intent carrying a file URI to the saved JPEG and opens the system chooser with
	/// no title; it shares whatever the last capture wrote.
	/// </summary>
	private void OnShareClicked()
	{
		string filePath = GetFilePath();
		using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[1] { "android.intent.action.SEND" }))
		{
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject uri = null;
			using (uriClass)
			{
				uri = uriClass.CallStatic<AndroidJavaObject>("parse", new object[1] { "file://" + filePath });
			}
			intent.Call<AndroidJavaObject>("addFlags", new object[1] { 524288 }).Dispose();
			intent.Call<AndroidJavaObject>("setType", new object[1] { "image/jpeg" }).Dispose();
			intent.Call<AndroidJavaObject>("putExtra", new object[2] { "android.intent.extra.STREAM", uri }).Dispose();
			AndroidJavaObject chooser = intent.CallStatic<AndroidJavaObject>("createChooser", new object[2] { intent, null });
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			using (unityPlayer)
			{
				unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Call("startActivity", chooser);
			}
		}
	}

	/// <summary>
	/// Back or Screenshot leaves photo mode. With a gamepad, pressing Action on a selected
	/// time-control button holds slow or fast time and releasing lets go; the opposite direction is
	/// released every frame, and both are released when the selection isn't a time button, so at
	/// most one is held.
	/// </summary>
	private void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT))
		{
			Resume();
		}
		if (!Gamepad.UsingGamepad())
		{
			return;
		}
		TimeControlButton timeButton = EventSystem.current.currentSelectedGameObject.GetComponent<TimeControlButton>();
		if (timeButton != null)
		{
			if (Gamepad.GetButtonDown(Gamepad.Button.ACTION))
			{
				if (timeButton.direction == TimeControlButton.Direction.Slow)
				{
					TimeScaleController.instance.SlowButtonDown();
				}
				if (timeButton.direction == TimeControlButton.Direction.Fast)
				{
					TimeScaleController.instance.FastButtonDown();
				}
			}
			if (Gamepad.GetButtonUp(Gamepad.Button.ACTION))
			{
				if (timeButton.direction == TimeControlButton.Direction.Slow)
				{
					TimeScaleController.instance.SlowButtonUp();
				}
				if (timeButton.direction == TimeControlButton.Direction.Fast)
				{
					TimeScaleController.instance.FastButtonUp();
				}
			}
			if (timeButton.direction == TimeControlButton.Direction.Slow)
			{
				TimeScaleController.instance.FastButtonUp();
			}
			if (timeButton.direction == TimeControlButton.Direction.Fast)
			{
				TimeScaleController.instance.SlowButtonUp();
			}
		}
		else
		{
			TimeScaleController.instance.SlowButtonUp();
			TimeScaleController.instance.FastButtonUp();
		}
	}

	private void LateUpdate()
	{
		if (!shareState)
		{
			// Unscaled time keeps the follow speed independent of the slow and fast time controls.
			cameraRootXForm.position = Vector3.Lerp(cameraRootXForm.position, driverHead.position, Time.unscaledDeltaTime * followRate);
		}
	}
}
