/*
 * Uses a hidden UI rectangle as the placeholder for an APSDK native ad in slotId, converting its
 * canvas geometry into device-pixel size and position. Start requests an ad, load callbacks
 * filtered by slotId track whether one is ready, and Show either displays it over the rectangle
 * or, when none is ready, requests another load. Hide removes the ad. SDK events are subscribed
 * only while the component is enabled.
 */
using System;
using UnityEngine;

public class NativeContainer : MonoBehaviour
{
	public string slotId;
	public RectTransform canvas;
	public RectTransform rectTransform;
	public bool isSetBottom;

	Action<string> m_NativeShowSuccessAction;
	Action<string> m_NativeADRemovedAction;
	bool m_IsLoadSuccess;

	void Awake()
	{
		GetComponent<UnityEngine.UI.Image>().enabled = false;
	}

	[ContextMenu("Show position")]
	public void ShowPos()
	{
		Vector2 a = rectTransform.anchoredPosition;
		float x = canvas.rect.width / 2.0f + (rectTransform.anchoredPosition.x + rectTransform.rect.xMin);
		float y = canvas.rect.height / 2.0f - (a.y - rectTransform.rect.yMin);
		float w = x / canvas.rect.width;
		float h = y / canvas.rect.height;
	}

	void Start()
	{
		LoadNative();
	}

	void OnEnable()
	{
		AppicPlay.APSDK.nativeADLoadSuccess += nativeADLoadSuccess;
		AppicPlay.APSDK.nativeADLoadFail += nativeADLoadFail;
		AppicPlay.APSDK.nativeADShowSuccess += NativeShowSuccessAction;
		AppicPlay.APSDK.nativeADRemoved += NativeADRemoved;
	}

	void OnDisable()
	{
		AppicPlay.APSDK.nativeADLoadSuccess -= nativeADLoadSuccess;
		AppicPlay.APSDK.nativeADLoadFail -= nativeADLoadFail;
		AppicPlay.APSDK.nativeADShowSuccess -= NativeShowSuccessAction;
		AppicPlay.APSDK.nativeADRemoved -= NativeADRemoved;
	}

	public void LoadNative()
	{
		// The size is the rect's fraction of the canvas scaled to the device: 540 of a 1080-wide
		// canvas on a 1440-pixel screen requests 720.
		float w = (rectTransform.rect.width * 1.0f / canvas.rect.width);
		float h = (rectTransform.rect.height * 1.0f / canvas.rect.height);
		w *= AppicPlay.APSDK.getDeviceScreenSize()[0];
		h *= AppicPlay.APSDK.getDeviceScreenSize()[1];
		AppicPlay.APSDK.loadNativeAD(slotId, (int)w, (int)h);
	}

	public void Show(Action<string> action = null)
	{
		if (!AppicPlay.APSDK.isNativeAvaliable(slotId)|| !m_IsLoadSuccess)
		{
			LoadNative();
			return;
		}
		
		if(isSetBottom)
			SetScreenBottom();
		m_NativeShowSuccessAction = null;
		m_NativeShowSuccessAction = action;
		int screenWidth = AppicPlay.APSDK.getDeviceScreenSize()[0];
		int screenHeight = AppicPlay.APSDK.getDeviceScreenSize()[1];

		Vector2 a = rectTransform.anchoredPosition;
		// Finds the rect's top-left corner measured from the canvas's top-left, taking the anchors
		// at the canvas centre: a 600 x 400 rect at (0,0) in a 1080 x 1920 canvas gives x = 540 -
		// 300 = 240 and y = 960 - 200 = 760, later scaled to device pixels.
		float x = canvas.rect.width / 2.0f + (rectTransform.anchoredPosition.x + rectTransform.rect.xMin);
		float y = canvas.rect.height / 2.0f - (a.y - rectTransform.rect.yMin);
		float w = x / canvas.rect.width;
		float h = y / canvas.rect.height;

		int width = (int)(w * screenWidth);
		int height = Mathf.Abs((int)(h * screenHeight));
		float realWidth = (rectTransform.rect.width * 1.0f / canvas.rect.width);
		float realHeight = (rectTransform.rect.height * 1.0f / canvas.rect.height);
		// realW and realH are the same fraction-of-canvas size that LoadNative requested.
		int realW = (int)(realWidth * screenWidth);
		int realH = (int)(realHeight * screenHeight);
		AppicPlay.APSDK.showNativeAD(slotId, width, height, realW, realH, false, false);
	}

	public void SetScreenBottom()
	{
		RectTransform canvasTransform = canvas.GetComponent<RectTransform>();
		var rect = canvasTransform.rect;
		Vector2 size = new Vector2(rect.width, rect.width * 1.667f);
		float screenRatio = (Screen.width * 1f / Screen.height);
		// Puts the rect's bottom edge on the canvas's bottom: a 400-high rect in a 1920-high
		// canvas gets y = -960 + 200 = -760.
		rectTransform.anchoredPosition = new Vector2(0, -canvasTransform.sizeDelta.y / 2f + rectTransform.sizeDelta.y / 2);
	}


	public void Hide(Action<string> action = null)
	{
		m_NativeADRemovedAction = null;
		m_NativeADRemovedAction = action;
		AppicPlay.APSDK.removeNativeAD(slotId);
	}

	void nativeADLoadSuccess(string id)
	{
		if (id == slotId)
		{
			m_IsLoadSuccess = true;
		}
	}

	void nativeADLoadFail(string id, string errorMsg)
	{
		if (id == slotId)
		{
			m_IsLoadSuccess = false;
		}
	}

	void NativeShowSuccessAction(string id)
	{
		// Runs only when a show action is set and, unlike the load handlers, does not compare the
		// id with slotId; clearing the flag forces a fresh load before the next Show.
		if (m_NativeShowSuccessAction != null)
		{
			m_IsLoadSuccess = false;
			m_NativeShowSuccessAction(id);
		}
	}

	void NativeADRemoved(string id)
	{
		if (m_NativeADRemovedAction != null)
		{
			m_NativeADRemovedAction(id);
		}
	}
}
