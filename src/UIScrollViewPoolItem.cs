/*
 * A recycled row of a vertically scrolling list. Items linked through prevPoolItem and
 * nextPoolItem check their own visibility while the list has vertical momentum. An item that
 * scrolls out of view jumps next to its neighbor, takes the adjacent data index and asks
 * OnScrollViewItemNeedData to refill it. The shared controller tracks minVisibleIndex.
 */
using UnityEngine;

using System;

public class UIScrollViewPoolItem : MonoBehaviour
{
	public UIPanel panel;
	public UIScrollViewPoolController poolController;

	public UISprite itemBackoundSprite;
	
	public int itemHeight;

	public int itemDataIndex;
	
	public Action <UIScrollViewPoolItem> OnScrollViewItemNeedData;

	public UIScrollViewPoolItem prevPoolItem;
	public UIScrollViewPoolItem nextPoolItem;

	bool mForceCheckVisibility = false;
	bool mVisiblityChecked = false;
	bool mRepositioned = false;
	bool mVisible = true;
	
	void Start()
	{
		// When no height is set, it is taken from the background sprite, which also serves as the
		// visibility probe.
		if(itemHeight == 0 && itemBackoundSprite != null)
		{
			itemHeight = itemBackoundSprite.height;
		}
	}

	void Update()
	{
		if(!poolController.checking)
		{
			if(poolController.scrollView.currentMomentum.y != 0)
			{
				poolController.checking = true;

				CheckVisibilty();

				poolController.checking = false;
			}
		}
		
		// The UIGrid on this object is repositioned in the next Update after a move.
		if(mRepositioned)
		{
			mRepositioned = false;
			UIGrid grid = GetComponent<UIGrid>();
			if(grid != null)
			{
				grid.Reposition();
			}
		}
	}

	void CheckVisibilty()
	{
		// mVisiblityChecked stops the recursion over neighbors from visiting this item twice in
		// one pass. Forcing overrides it.
		if(mVisiblityChecked && !mForceCheckVisibility)
		{
			return;
		}
		if(itemBackoundSprite == null)
		{
			return;
		}

		mVisiblityChecked = true;
	
		bool vis = panel.IsVisible(itemBackoundSprite);
	
		bool state_changed = vis != mVisible;
		
		if(state_changed || mForceCheckVisibility)
		{
			mForceCheckVisibility = false;
			mVisible = vis;

			if(!mVisible)
			{
				// With positive y momentum, the hidden item moves below prevPoolItem. With
				// dataItemsCount 20 and numVisible 8, only indexes below 11 are moved.
				if(poolController.scrollView.currentMomentum.y > 0f)
				{
					if(poolController.minVisibleIndex <= itemDataIndex)
					{
						poolController.minVisibleIndex = itemDataIndex + 1;
					}
					
					if(itemDataIndex < (poolController.dataItemsCount - poolController.numVisible - 1))
					{
						// Example: prev at y -300 with index 12 and an itemHeight of 100 puts this
						// item at y -400 with index 13.
						Vector3 pos = prevPoolItem.transform.localPosition;
						pos.y -= itemHeight;
						
						float oldY = transform.localPosition.y;
						
						transform.localPosition = pos;

						itemDataIndex = prevPoolItem.itemDataIndex + 1;
						
						if(OnScrollViewItemNeedData != null)
						{
							OnScrollViewItemNeedData(this);
						}
						
						// A real jump or a hidden neighbor forces the neighbor, and this item too
						// if its visibility flipped, to be checked again so chains of moved items
						// settle.
						if(Mathf.Abs(oldY - pos.y) > 1f || !prevPoolItem.mVisible)
						{
							if(state_changed)
							{
								mForceCheckVisibility = true;
							}
							prevPoolItem.mForceCheckVisibility = true;
							
							mRepositioned = true;
						}
					}
				}
				else
				{
					if(poolController.minVisibleIndex >= (itemDataIndex - poolController.numVisible))
					{
						poolController.minVisibleIndex = itemDataIndex - poolController.numVisible - 1;
					}

					// In the other direction, the item moves one height above nextPoolItem with
					// the preceding index, but only while its index exceeds numVisible.
					if(itemDataIndex > poolController.numVisible)
					{
						Vector3 pos = nextPoolItem.transform.localPosition;
						pos.y += itemHeight;
						
						float oldY = transform.localPosition.y;
						
						transform.localPosition = pos;
						
						itemDataIndex = nextPoolItem.itemDataIndex - 1;
						
						if(OnScrollViewItemNeedData != null)
						{
							OnScrollViewItemNeedData(this);
						}
						
						if(Mathf.Abs(oldY - pos.y) > 1f || !nextPoolItem.mVisible)
						{
							if(state_changed)
							{
								mForceCheckVisibility = true;
							}
							nextPoolItem.mForceCheckVisibility = true;
							
							mRepositioned = true;
						}
					}
				}
			}
			
			if(prevPoolItem != null)
			{
				prevPoolItem.CheckVisibilty();
			}
			
			if(nextPoolItem != null)
			{
				nextPoolItem.CheckVisibilty();
			}
		}
		
		// Cleared after the recursion returns, so the next pass can check this item again.
		mVisiblityChecked = false;
	}
}
