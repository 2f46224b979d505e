/*
 * Resizes the cells of a GridLayoutGroup so the grid fills its own RectTransform, recomputing
 * whenever that rect changes, in edit mode as well as play. With flipOrientation set, it first
 * picks the constraint and count for portrait or landscape from the screen size. It then derives
 * the free dimension from the child count.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class DynamicGridLayout : MonoBehaviour
{
	public bool flipOrientation = false;
	
	private bool lastPreference = false;
	
	private RectTransform parent;
	private Rect lastParentRect;
	
	private int lastElementCount;
	
	private GridLayoutGroup grid;
	
	[Header("Used if Flip Orientation is true")]
	public GridLayoutGroup.Constraint portraitConstraint;
	public int portraitCellCount;
	public GridLayoutGroup.Constraint landscapeConstraint;
	public int landscapeCellCount;
	
	private GridLayoutGroup.Constraint lastConstraint;
	
	void Awake()
	{
		parent = transform as RectTransform;
		lastElementCount = parent.childCount;
		grid = GetComponent<GridLayoutGroup>();
	}
	
	void Update()
	{
		// lastParentRect starts as an all-zero rect, so the first Update recomputes unless the
		// rect itself is zero.
		if (parent.rect != lastParentRect) {
			UpdateOrientation();
			lastParentRect = parent.rect;
		}
	}

	void UpdateOrientation()
	{

		if (flipOrientation)
		{
			bool portraitMode = Screen.width < Screen.height;
			grid.constraint = portraitMode ? portraitConstraint : landscapeConstraint;
			grid.constraintCount = portraitMode ? portraitCellCount : landscapeCellCount;
		}

		int columns = grid.constraintCount;
		// With a Flexible constraint, neither branch below runs, and both dimensions stay equal to
		// constraintCount.
		int rows = grid.constraintCount;
		
		if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount) {
			// The element count is taken once in Awake, so children added later are not counted.
			// Division rounds up so partial rows fit: 7 children in 3 columns gives 3 rows.
			rows = Mathf.Max(1, (lastElementCount + columns - 1) / columns);
		}
		else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
			columns = Mathf.Max(1, (lastElementCount + rows - 1) / rows);
		}
		
		// Example: a 300 by 200 rect with 3 columns and 2 rows gives 100 by 100 cells; spacing and
		// padding are not subtracted.
		grid.cellSize = new Vector2(parent.rect.width / columns, parent.rect.height / rows);
	}
}
