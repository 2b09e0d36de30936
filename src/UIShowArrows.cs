/*
 * Toggles two scroll-hint arrows for a clipped panel. Reset stores the panel's resting position
 * and, when a grid is set, takes the direction from the grid and works out how many cells fit in
 * view. RecalculateLimits turns these into two position thresholds. Update compares the panel
 * position against them each frame and recomputes them when the grid's child count changes.
 */
using UnityEngine;

[AddComponentMenu("Game/UIShowArrows")]
public class UIShowArrows : MonoBehaviour
{
	public Direction direction;
	public float numVisible = 5f;

	public UIPanel container;
	public UIGrid grid;
	public GameObject arrow1;
	public GameObject arrow2;

	public float limit1;
	public float limit2;

	Vector3	mPanelStartPosition;
	int		mGridChildrenCount;
	
	public enum Direction
	{
		Vertical,
		Horizontal
	}
	
	void Start()
	{
		Reset();
	}

	public void DelayedReset()
	{
		// Invoked through its name string after 0.2 seconds, so Reset must keep that name.
		Invoke("Reset", 0.2f);
	}

	public void Reset()
	{
		// Captured before the limits are computed, because both limits are offset by it.
		mPanelStartPosition = container.transform.localPosition;
		if (grid != null)
		{
			direction = grid.arrangement == UIGrid.Arrangement.Horizontal ? Direction.Horizontal : Direction.Vertical;
			
			if (direction == Direction.Horizontal)
				numVisible = container.GetViewSize().x / grid.cellWidth;			
			else
				numVisible = container.GetViewSize().y / grid.cellHeight;

			RecalculateLimits();
		}
	}
	
	void Update()
	{
		if (grid != null && mGridChildrenCount != grid.transform.childCount)
			RecalculateLimits();

		if (direction == Direction.Horizontal)
		{
			arrow1.SetActive(container.transform.localPosition.x < limit1);
			arrow2.SetActive(container.transform.localPosition.x > limit2);
		}
		else		
		{
			arrow1.SetActive(container.transform.localPosition.y > limit1);
			arrow2.SetActive(container.transform.localPosition.y < limit2);
		}
	}


	public void RecalculateLimits ()
	{
		if (grid == null)
			return;
		mGridChildrenCount = grid.transform.childCount;

		if (direction == Direction.Horizontal)
		{
			float cellSize = grid.cellWidth;			
			float first = container.clipOffset.x - cellSize * 0.5f + mPanelStartPosition.x;
			limit1 = first;
			// Example: a cellWidth of 100 in a 500-wide view gives numVisible 5. With 10 children,
			// limit2 is first minus 400, and the second arrow shows while the panel x stays above
			// that value.
			limit2 = first - cellSize * (grid.transform.childCount - 1 - numVisible);
		}
		else
		{
			float cellSize = grid.cellHeight;			
			float first = container.clipOffset.y + cellSize * 0.5f + mPanelStartPosition.y;
			limit1 = first;
			limit2 = first + cellSize * (grid.transform.childCount - 1 - numVisible);
		}
	}
}
