// Stand-in for the Unity engine: RectTransform (anchors, pivot, anchored position and size as plain geometry in the
// parent's rectangle; a root object with a Canvas spans the screen).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchoredPosition = new Vector2(0f, 0f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; hasChanged = true; }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; hasChanged = true; }
		}

		public Vector2 anchoredPosition
		{
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; hasChanged = true; }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; hasChanged = true; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { m_Pivot = value; hasChanged = true; }
		}

		// The rectangle of the parent in the parent's local space (a root with a Canvas: the screen).
		Rect ParentRect()
		{
			RectTransform p = m_Parent as RectTransform;
			if (p != null)
				return p.rect;
			return new Rect(0f, 0f, 0f, 0f);
		}

		bool IsRootCanvas()
		{
			if (m_Parent is RectTransform || m_GameObject == null)
				return false;
			foreach (Component c in m_GameObject.m_Components)
			{
				// Any component whose type is named Canvas makes a root span Screen.width by
				// Screen.height, whatever the canvas settings. In Unity, a world-space Canvas
				// keeps the size set by its own sizeDelta, and a screen-space one is the screen
				// size divided by the canvas scale factor.
				if (c.GetType().Name == "Canvas")
					return true;
			}
			return false;
		}

		public Rect rect
		{
			get
			{
				Vector2 size;
				if (IsRootCanvas())
					size = new Vector2(Screen.width, Screen.height);
				else
				{
					Rect pr = ParentRect();
					size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
						pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		// Where anchoredPosition 0 puts the pivot, in the parent's local space.
		Vector2 AnchorReference()
		{
			if (IsRootCanvas())
				return new Vector2(0f, 0f);
			Rect pr = ParentRect();
			return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
				pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = AnchorReference();
			return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 r = AnchorReference();
			m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
			m_LocalPosition = value;
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("GetLocalCorners needs an array with room for four corners.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("GetWorldCorners needs an array with room for four corners.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		internal override void CopyLocalFrom(Transform other)
		{
			base.CopyLocalFrom(other);
			RectTransform rt = other as RectTransform;
			if (rt == null)
			{
				m_AnchoredPosition = new Vector2(other.m_LocalPosition.x, other.m_LocalPosition.y);
				return;
			}
			m_AnchorMin = rt.m_AnchorMin;
			m_AnchorMax = rt.m_AnchorMax;
			m_AnchoredPosition = rt.m_AnchoredPosition;
			m_SizeDelta = rt.m_SizeDelta;
			m_Pivot = rt.m_Pivot;
		}
	}
}
