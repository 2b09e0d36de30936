/*
 * Shared list state that pooled scroll items read and update while scrolling.
 */
using UnityEngine;


public class UIScrollViewPoolController : MonoBehaviour
{
	public UIScrollView scrollView;

	public int numVisible = 8;
	public int minVisibleIndex;

	public int dataItemsCount;

	public bool checking;
}
