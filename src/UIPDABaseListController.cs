using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the friends lists shown through a ring of pooled rows (gridItem copies) of cells a
/// cellWidth apart. mList holds a cell per place, null for an empty one, and the rows ask the
/// window for the cells of their data index as they scroll.
/// </summary>
public class UIPDABaseListController : GameEvent
{
	public UIScrollViewPoolItem gridItem;
	public float cellWidth;

	protected List<PDAUserCell> mList = new List<PDAUserCell>();
	/// <summary>
	/// Local position of each cell in a row.
	/// </summary>
	protected Vector3[] mSubItemPosition;

	/// <summary>
	/// The cell that keeps a friend's selection; null when the friend is not listed.
	/// </summary>
	internal virtual PDAUserCell FindUserCell(DC_User user)
	{
		foreach (PDAUserCell cell in mList)
		{
			if (cell != null && cell.user == user)
				return cell;
		}
		return null;
	}
}
