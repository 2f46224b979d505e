// Stand-in for the Unity engine: UI graphics (Graphic, Image, RawImage, Text), Canvas, CanvasGroup, VertexHelper and RectTransformUtility, kept as state; nothing is drawn or laid out.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public float scaleFactor = 1f;
		public bool overrideSorting;

		/// <summary>True when no canvas is above this one.</summary>
		public bool isRootCanvas
		{
			get
			{
				Transform parent = transform.parent;
				return parent == null || parent.GetComponentInParent<Canvas>() == null;
			}
		}

		/// <summary>Layout and mesh rebuilds would run here; nothing is laid out or drawn.</summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool ignoreParentGroups;
	}

	public sealed class RectTransformUtility
	{
		/// <summary>Without a camera (overlay canvas) world and screen coordinates are the same.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		readonly List<UIVertexData> vertices = new List<UIVertexData>();
		readonly List<int> indices = new List<int>();

		struct UIVertexData
		{
			public Vector3 position;
			public Color32 color;
			public Vector2 uv0;
			public Vector2 uv1;
			public Vector3 normal;
			public Vector4 tangent;
		}

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
		{
			UIVertexData v = new UIVertexData();
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			v.uv1 = uv1;
			v.normal = normal;
			v.tangent = tangent;
			vertices.Add(v);
		}

		internal void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public bool raycastTarget = true;

		public RectTransform rectTransform
		{
			get
			{
				RectTransform rt = transform as RectTransform;
				if (rt != null)
					return rt;
				return GetComponent<RectTransform>();
			}
		}

		/// <summary>The nearest canvas at or above this object.</summary>
		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		public Rect GetPixelAdjustedRect()
		{
			RectTransform rt = rectTransform;
			return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
		}

		/// <summary>Fills the helper with a quad over the rectangle in the graphic's colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;

		public Sprite sprite;
		public bool preserveAspect;

		/// <summary>The sprite shown: the override when one is set, else sprite.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		/// <summary>The quad over the rectangle with the sprite's texture coordinates.</summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Sprite s = overrideSprite;
			if (s == null)
			{
				base.OnPopulateMesh(vh);
				return;
			}
			Vector4 uv = UnityEngine.Sprites.DataUtility.GetOuterUV(s);
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.x, uv.y));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.x, uv.w));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.z, uv.w));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.z, uv.y));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
