// Stand-in for the Unity engine: UI layout groups (settings kept as state; nothing is laid out).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			FixedColumnCount = 1,
			FixedRowCount = 2
		}

		int m_ConstraintCount = 2;

		public Vector2 cellSize = new Vector2(100f, 100f);
		public Constraint constraint;

		public int constraintCount
		{
			get { return m_ConstraintCount; }
			set { m_ConstraintCount = Math.Max(1, value); }
		}
	}
}
