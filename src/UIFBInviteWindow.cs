/*
 * Shows a searchable grid of friends who don't have the app, three per row, and sends an invite
 * request to the ones selected. UpdateInvite rebuilds mTotalList from User.GetFriendsNoApp and
 * reuses existing cells so selections survive. UpdateList then filters by the search text into
 * mList and builds at most four pooled rows linked in a ring, and the scroll pool refills rows
 * through OnScrollViewItemNeedData as they are reused. Selection lives in PDAUserCell objects
 * shared by mTotalList and mList, and both select-all and Send work on mList, so they only affect
 * friends matching the current search.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using CyroNor.Utils;
using CyroNor.Social;
using Debug = CyroNor.Debug;

public class UIFBInviteWindow : UIPDABaseListController {
	private const int ROWS_VISIBLE = 4;
	private const int ITEMS_IN_ROW = 3;

	public UIPanel panel;
	public UIFBInviteWindowItem prefItem;
	public Transform rootItems;
	
	public UILabel labelBtnSelectAll;
	public UILabel labelProgress;
	public UIProgressBar progress;
	public UIInput searchInputField;

	/// <summary>
	/// Value the next select-all press writes into every cell; it is flipped after each press and
	/// forced to true when the search text changes.
	/// </summary>
	private bool mSelectAllState = false;
	/// <summary>
	/// Shown as %sent% in the progress label and used as the numerator of the progress bar.
	/// </summary>
	private int mSentCount = 0;
	
	/// <summary>
	/// Cells for every invitable friend, matched to users by reference in FindUserCell; they keep
	/// selection state across list rebuilds.
	/// </summary>
	protected List<PDAUserCell> mTotalList = new List<PDAUserCell>(8);


	void Start () {
		gridItem.gameObject.SetActive(false);
		prefItem.gameObject.SetActive(false);

		// Until the list loads, the label shows the sent count out of 0.
		labelProgress.text = LocaleManager.GetString("GIFT_MONEY_WINDOW_PROGRESS").Replace("%sent%", mSentCount.ToString()).Replace("%total%", "0");
		progress.value = 0;

		// Local offsets of the three columns inside a row: 0, cellWidth and 2 × cellWidth.
		mSubItemPosition = new Vector3[] { Vector3.zero, new Vector3(cellWidth, 0, 0), new Vector3(cellWidth * 2, 0,0) };

		setSelectAllState(false);

		Hide();
	}

	public void Show(){
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
		// The friend list is reloaded every time the window opens.
		UpdateInvite();
	}

	public void Hide(){
		// The panel stays active and the reversed alpha tween is what makes it invisible; Start
		// relies on this so the window begins hidden.
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayReverse();
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
	}

	private void UpdateInvite() {
		List<DC_User> inactiveUsers = User.GetFriendsNoApp();

		List<PDAUserCell> totalList = new List<PDAUserCell>();
		foreach(DC_User user in inactiveUsers) {
			// mTotalList is still the previous list here, so a user seen before gets its old cell
			// back with its selected flag, while new users get unselected cells.
			if(mTotalList!=null) {
				PDAUserCell cell = FindUserCell(user);
				totalList.Add(cell!=null?cell:new PDAUserCell(user, false));
			} else {
				totalList.Add(new PDAUserCell(user, false));
			}
		}
		
		// Replaced before UpdateList so that its FindUserCell lookups find these new cells.
		mTotalList = totalList;
		UpdateList(inactiveUsers);
	}

	private void UpdateList(List<DC_User> list) {
		// Search is case-insensitive and matches a substring of either the first or the last name;
		// empty text keeps everyone.
		bool useSearch = searchInputField != null && ! string.IsNullOrEmpty(searchInputField.value);
		string searchText = useSearch ? searchInputField.value.ToLower() : string.Empty;

		List<PDAUserCell> filteredList = new List<PDAUserCell>();
		foreach(DC_User user in list) {
			if(useSearch && ! user.networkInfo.first_name.ToLower().Contains(searchText) && ! user.networkInfo.last_name.ToLower().Contains(searchText)) {
				continue;
			}
			PDAUserCell cell = FindUserCell(user);
			filteredList.Add(cell!=null?cell:new PDAUserCell(user, false));
		}
		// mList is what the rows, select-all and Send read from.
		mList = filteredList;
		
		Lib.RemoveObjects(rootItems);
		UIScrollViewPoolItem firstItem = null;
		UIScrollViewPoolItem prev_pool_item = null;
		// Creates a pooled row for each row of friends, at most ROWS_VISIBLE. Each row shows friends
		// i*3 to i*3+2.
		for (int i = 0; i * ITEMS_IN_ROW < mList.Count && i < ROWS_VISIBLE; i++)
		{
			// Example: 10 friends gives rows i = 0..3 holding 3, 3, 3 and 1 items; 20 friends
			// still gives four rows, and the rest are reached by recycling them.
			UIScrollViewPoolItem pool_item = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootItems, true);
			if(pool_item!=null) {
				pool_item.itemDataIndex = i;
				pool_item.OnScrollViewItemNeedData = OnScrollViewItemNeedData;
				if(prev_pool_item!=null)
				{
					pool_item.prevPoolItem = prev_pool_item;
					prev_pool_item.nextPoolItem = pool_item;
				}
				if(firstItem == null)
				{
					firstItem = pool_item;
				}
				prev_pool_item = pool_item;


				for(int j=0; j< ITEMS_IN_ROW; j++) {
					int cellIndex = i * ITEMS_IN_ROW +j;
					if(cellIndex < mList.Count) {
						PDAUserCell cell = mList[cellIndex];
						UIFBInviteWindowItem flitem = Lib.AddObject<UIFBInviteWindowItem>(prefItem, pool_item.transform, true);
						flitem.SetData(cell.user);
						flitem.transform.localPosition = mSubItemPosition[j];
						flitem.selected = cell.selected;
						flitem.controller = this;
					} else break;
				}
				
			}
		}
		
		// Closes the rows into a ring and tells the pool how many data rows exist; e.g. 20 friends
		// gives CeilToInt(20 / 3) = 7, so four rows are reused for seven.
		if(prev_pool_item!=null && firstItem!=null)
		{
			prev_pool_item.nextPoolItem = firstItem;
			firstItem.prevPoolItem = prev_pool_item;
			firstItem.poolController.dataItemsCount = Mathf.CeilToInt((float)mList.Count / ITEMS_IN_ROW);
			firstItem.poolController.scrollView.ResetPosition();
		}
	
		UIGrid rootItemsGrid = rootItems.GetComponent<UIGrid>();
		// Lays out the new rows once, then disables the grid so it stops repositioning rows the
		// pool moves.
		rootItemsGrid.Reposition();
		rootItemsGrid.enabled = false;
		
		labelProgress.text = LocaleManager.GetString("GIFT_MONEY_WINDOW_PROGRESS").Replace("%sent%", mSentCount.ToString()).Replace("%total%", list.Count.ToString());
		// The total is the unfiltered friend count; e.g. 2 sent of 12 friends sets the bar to 2 /
		// 12 ≈ 0.17.
		progress.value = (float)mSentCount / list.Count;
	}
	#region UIScrollView  callbacks
	/// <summary>
	/// Called by the pool when a row gets a new itemDataIndex. It destroys every child except the
	/// row's background sprite (the check needs that sprite to be set) and recreates up to three
	/// items for cells itemDataIndex × 3 to itemDataIndex × 3 + 2; e.g. index 5 shows cells 15 to
	/// 17.
	/// </summary>
	public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
	{
		for(int i=pool_item.transform.childCount-1; i>=0; i--)
		{
			GameObject go = pool_item.transform.GetChild(i).gameObject;
			if(pool_item.itemBackoundSprite!=null && go!= pool_item.itemBackoundSprite.gameObject)
				GameObject.Destroy(go);
		}
		for(int j=0; j< ITEMS_IN_ROW; j++) {
			int cellIndex = pool_item.itemDataIndex * ITEMS_IN_ROW +j;
			if(cellIndex >= mList.Count) break;
			PDAUserCell cell = mList[cellIndex];
			if(cell != null)
			{
				UIFBInviteWindowItem flitem = Lib.AddObject<UIFBInviteWindowItem>(prefItem, pool_item.transform, true);
				flitem.SetData(cell.user);
				flitem.transform.localPosition = mSubItemPosition[j];
				flitem.selected = cell.selected;
				flitem.controller = this;
			}
		}
		
	}
	#endregion
	
	
	public void Send() {
		List<string> recipientIDs = new List<string>();
		
		// Only the filtered mList is scanned, so selected friends hidden by the current search are
		// not invited.
		foreach(PDAUserCell cell in mList) {
			if(cell != null && cell.selected==true &&  cell.user != null) {
				recipientIDs.Add(cell.user.networkInfo.id);
			}
		}
		Debug.Log(recipientIDs.Count);
		if (recipientIDs.Count > 0) {
			// One request carries every selected network id.
			SocialNetwork.SendUserRequest(recipientIDs.ToArray(), LocaleManager.GetString("INVITE_INACTIVE_POST_TITLE"), LocaleManager.GetString("INVITE_INACTIVE_POST_TEXT"));
			
		}
	}

	public void OnBtnSelectAllPress() {
		// Writes mSelectAllState into each cell that matches the search, then refreshes the items
		// already on screen.
		foreach(PDAUserCell cell in mList) {
			if(cell != null) {
				cell.selected = mSelectAllState ;
			}
		}
		
		// Items sit one level below each row under rootItems, and each item reads its state back
		// from its cell.
		for(int ir=0; ir< rootItems.childCount; ir++)
		{
			Transform trans = rootItems.GetChild(ir);
			
			for(int i=0; i< trans.childCount; i++)
			{
				Transform child = trans.GetChild(i);
				
				UIFBInviteWindowItem flitem = child.GetComponent<UIFBInviteWindowItem>();
				if(flitem != null)
				{
					PDAUserCell cell = FindUserCell(flitem.user);
					flitem.SetSelected(cell != null && cell.selected);
				}
			}
		}
		
		// Flipping afterwards makes the button alternate between selecting and clearing.
		setSelectAllState(!mSelectAllState);
	}
	
	private void setSelectAllState(bool value) {
		mSelectAllState = value;
		labelBtnSelectAll.text = LocaleManager.GetString(mSelectAllState ? "GIFT_MONEY_WINDOW_BTN_SELECT_ALL" : "GIFT_MONEY_WINDOW_BTN_SELECT_NONE");
	}

	public void OnSearchFieldChange() {
		// Resets the state so the next select-all press selects.
		setSelectAllState(true);
		UpdateInvite();
	}
	
	
	/// <summary>
	/// Linear search over mTotalList by reference equality on the user; returns null when the user
	/// has no cell.
	/// </summary>
	internal override PDAUserCell FindUserCell(DC_User user) {
		foreach(PDAUserCell cell in mTotalList) {
			if(cell.user == user) {
				return cell;
			}
		}
		return null;
	}
}
