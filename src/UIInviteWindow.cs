/*
 * Lists friends without the app in a searchable three-per-row grid and sends the selected ones a
 * friend invite request. It opens on FriendInviteShow and rebuilds when
 * ResponseGetInvitableFriends arrives. UpdateInvite refreshes mTotalList from
 * User.GetFriendsNoApp, keeping existing cells and their selection; UpdateList filters by search
 * into mList and creates up to four pooled rows chained in a ring. OnScrollViewItemNeedData
 * refills a row when the pool reuses it, and select-all and Send act on mList only, so friends
 * hidden by the search are untouched.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using CyroNor.Utils;
using CyroNor.Social;
using Debug = CyroNor.Debug;

public class UIInviteWindow : UIPDABaseListController {
	private const int ROWS_VISIBLE = 4;
	private const int ITEMS_IN_ROW = 3;

	public UIPanel panel;
	public UIFBInviteWindowItem prefItem;
	public Transform rootItems;

	public UILabel labelBtnSelectAll;
	public UIInput searchInputField;

	/// <summary>
	/// State written into every cell by the next select-all press; it is toggled after each press
	/// and set to true on a search change.
	/// </summary>
	private bool mSelectAllState = false;
	private int mSentCount = 0;

	/// <summary>
	/// Cells for all invitable friends, found by user reference; selection state is kept in them
	/// between rebuilds.
	/// </summary>
	protected List<PDAUserCell> mTotalList = new List<PDAUserCell>(8);


	void Start () {
		gridItem.gameObject.SetActive(false);
		prefItem.gameObject.SetActive(false);
		
		// Column offsets inside a row: 0, cellWidth and 2 × cellWidth.
		mSubItemPosition = new Vector3[] { Vector3.zero, new Vector3(cellWidth, 0, 0), new Vector3(cellWidth * 2, 0,0) };

		
		setSelectAllState(false);
		
		Hide();
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args) {
		switch(eName) {
		case ClientEvent.FriendInviteShow:
			Show();
			break;

		// Invitable friends arrived, so the list is rebuilt.
		case ClientEvent.ResponseGetInvitableFriends:
			UpdateInvite();
			break;
		default:
			return;
		}
	}

	public void Show(){
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
		UpdateInvite();
	}
	
	public void Hide(){
		// The panel is left active, and the reversed fade hides it; Start calls this so the window
		// opens hidden.
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayReverse();
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
	}

	private void UpdateInvite() {
		List<DC_User> inactiveUsers = User.GetFriendsNoApp();
		
		List<PDAUserCell> totalList = new List<PDAUserCell>();
		foreach(DC_User user in inactiveUsers) {
			// The previous mTotalList is still in place, so known users keep their old cell and
			// selection, while new ones start unselected.
			if(mTotalList!=null) {
				PDAUserCell cell = FindUserCell(user);
				totalList.Add(cell!=null?cell:new PDAUserCell(user, false));
			} else {
				totalList.Add(new PDAUserCell(user, false));
			}
		}
		
		// Swapped in before UpdateList so that its lookups return these cells.
		mTotalList = totalList;
		UpdateList(inactiveUsers);
	}
	
	private void UpdateList(List<DC_User> list) {
		// Matching is case-insensitive and accepts a substring of the first or last name; with no
		// text every friend is listed.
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
		mList = filteredList;
		
		Lib.RemoveObjects(rootItems);
		UIScrollViewPoolItem firstItem = null;
		UIScrollViewPoolItem prev_pool_item = null;
		// Creates a pooled row for each row of ITEMS_IN_ROW friends, at most ROWS_VISIBLE.
		for (int i = 0; i * ITEMS_IN_ROW < mList.Count && i < ROWS_VISIBLE; i++)
		{
			// Example: 7 friends gives three rows of 3, 3 and 1; 30 friends gives four rows and
			// relies on recycling.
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
		
		// The last row links back to the first, and the pool learns the row count, e.g. 7 friends
		// gives CeilToInt(7 / 3) = 3.
		if(prev_pool_item!=null && firstItem!=null)
		{
			prev_pool_item.nextPoolItem = firstItem;
			firstItem.prevPoolItem = prev_pool_item;
			firstItem.poolController.dataItemsCount = Mathf.CeilToInt((float)mList.Count / ITEMS_IN_ROW);
			firstItem.poolController.scrollView.ResetPosition();
		}
		
		UIGrid rootItemsGrid = rootItems.GetComponent<UIGrid>();
		// One layout pass for the new rows, after which the grid is disabled so it doesn't fight
		// the pool's positioning.
		rootItemsGrid.Reposition();
		rootItemsGrid.enabled = false;
	}
	#region UIScrollView  callbacks
	/// <summary>
	/// Pool callback for a row moved to a new itemDataIndex: it destroys the children other than
	/// the background sprite (only when that sprite is set) and rebuilds the items for cells
	/// itemDataIndex × 3 to itemDataIndex × 3 + 2.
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

		// Only friends in the current filtered list can be sent an invite.
		foreach(PDAUserCell cell in mList) {
			if(cell != null && cell.selected==true &&  cell.user != null) {
				recipientIDs.Add(cell.user.networkInfo.id);
			}
		}
		Debug.Log(recipientIDs.Count);
		if (recipientIDs.Count > 0) {
			SocialNetwork.SendUserRequest(recipientIDs.ToArray(), LocaleManager.GetString("FRIENDS_INVITE_TITLE"), LocaleManager.GetString("FRIENDS_INVITE_MESSAGE"));
		}
	}

	public void OnBtnSelectAllPress() {
		// Applies mSelectAllState to every matching cell, then syncs the items currently shown.
		foreach(PDAUserCell cell in mList) {
			if(cell != null) {
				cell.selected = mSelectAllState ;
			}
		}

		for(int ir=0; ir< rootItems.childCount; ir++)
		{
			Transform rootTrans = rootItems.GetChild(ir);
			
			for(int i=0; i< rootTrans.childCount; i++)
			{
				Transform child = rootTrans.GetChild(i);
				
				UIFBInviteWindowItem flitem = child.GetComponent<UIFBInviteWindowItem>();
				if(flitem != null)
				{
					PDAUserCell cell = FindUserCell(flitem.user);
					flitem.SetSelected(cell != null && cell.selected);
				}
			}
		}
		
		// Toggling here makes consecutive presses alternate between all and none.
		setSelectAllState(!mSelectAllState);
	}

	private void setSelectAllState(bool value) {
		mSelectAllState = value;
		labelBtnSelectAll.text = LocaleManager.GetString(mSelectAllState ? "GIFT_MONEY_WINDOW_BTN_SELECT_ALL" : "GIFT_MONEY_WINDOW_BTN_SELECT_NONE");
	}
	
	public void OnSearchFieldChange() {
		// Resets the state so the next press selects everyone.
		setSelectAllState(true);
		UpdateInvite();
	}

	
	/// <summary>
	/// Returns the mTotalList cell whose user is the same object, or null if none.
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
