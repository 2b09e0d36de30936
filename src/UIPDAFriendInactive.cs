/*
 * Lists inactive social friends in a two-column scrolling view so the player can select them and
 * invite them back. A ResponseUserCheckInactive event feeds UpdateInactive. UpdateInactive filters
 * and deduplicates users into mList, pads it with null cells, builds a ring of five pooled rows
 * and fills the reward labels. When a row is reassigned, OnScrollViewItemNeedData rebuilds its two
 * cells from mList by row index and relies on that padding. Send invites the selected cells; the
 * two SocialNetwork handlers detach themselves, and on success each recipient is reported through
 * Request.ReturnFriend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyroNor;
using CyroNor.Analytics;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;
using Debug = CyroNor.Debug;
using Object = UnityEngine.Object;

public class UIPDAFriendInactive : UIPDABaseListController
{
    public UIPDAFriendInactiveItem prefInactiveItem;
    public UIPDAEmptyItem prefEmptyItem;
    public Transform rootInactive;
	
	public UILabel labelInactiveValue1;
	public UILabel labelInactiveValue2;
	public UILabel labelInactiveValue3;

    /// <summary>
    /// Cell offsets within a row: column 0 sits at the row origin and column 1 sits cellWidth along
    /// x. Registering with GameEventDispatcher routes events to OnGameEvent.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        mSubItemPosition = new Vector3[] { Vector3.zero, new Vector3(cellWidth, 0, 0) };
        GameEventDispatcher.Add(this);
    }

    /// <summary>
    /// The row and cell templates stay hidden; UpdateInactive clones them with Lib.AddObject.
    /// </summary>
    private void Start()
    {
        gridItem.gameObject.SetActive(false);
        prefInactiveItem.gameObject.SetActive(false);
        prefEmptyItem.gameObject.SetActive(false);
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.ResponseUserCheckInactive:
                {
                    // args[0] carries the raw response, which is parsed into DC_UserCheckInactive
                    // here.
                    DC_UserCheckInactive data = DataClass.Parse<DC_UserCheckInactive>((ExpandoObject)args[0]);
                    UpdateInactive(data);
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Makes the panel visible and asks for the inactive list through FriendListGetListInactive;
    /// the rows are rebuilt only later, when ResponseUserCheckInactive arrives.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<UIPanel>().alpha = 1;
        rootInactive.gameObject.SetActive(true);
        GameEventDispatcher.GameEvent(ClientEvent.FriendListGetListInactive);

    }

    public void Hide()
    {
        // Hiding sets alpha to zero and deactivates rootInactive, but this GameObject itself stays
        // active.
        GetComponent<UIPanel>().alpha = 0;
        rootInactive.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds from scratch. It clears the rows and mList, then keeps each entry that is not
    /// active and resolves to a known user.
    /// </summary>
    private void UpdateInactive(DC_UserCheckInactive userCheckInactive)
    {
        prefInactiveItem.gameObject.SetActive(false);
        prefEmptyItem.gameObject.SetActive(false);
        Lib.RemoveObjects(rootInactive);
        mList.Clear();

        foreach (var inactiveItem in userCheckInactive.list)
        {
            if (inactiveItem.active)
                continue;

            // Entries whose network id has no matching user are dropped. The duplicate check
            // compares user references, not ids.
            var user = User.GetUser(inactiveItem.networkid, SocialNetwork.NetworkType.StringID);
            if (user != null)
            {
                bool added = false;
                foreach (var userCell in mList)
                {
                    if (userCell.user == user)
                    {
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    mList.Add(new PDAUserCell(user, false));
                }
            }
        }

		// Fill with empty elements
		int i;
		// This is counted before padding, so the labels below count real inactive friends only.
		int sumOfInactive = mList.Count;
		// Padding to 8 cells gives at least four full rows even when the list is short or empty;
		// longer lists are rounded up to an even count, so the last row is whole.
		for (i = mList.Count; i < 8 || i % 2 != 0; i++)
			mList.Add(null);		

		UIScrollViewPoolItem itemFirst = null;
		UIScrollViewPoolItem itemPrev = null;
	
		// Uses only 5 items
		for (i = 0; i < 5; i++)
		{
			// Five rows are built even when mList holds just eight cells; the fifth row's indices
			// 8 and 9 fall past mList and become empty items.
			UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootInactive, true);						
			if (item != null)
			{
				item.itemDataIndex = i;
                item.OnScrollViewItemNeedData = this.OnScrollViewItemNeedData;
				
				// Rows are linked in creation order as a doubly linked chain; after the loop the
				// two ends are joined.
				if (itemPrev != null)
				{
					item.prevPoolItem = itemPrev;
					itemPrev.nextPoolItem = item;
				}

				if (itemFirst == null)
				{
					itemFirst = item;
				}
				
				itemPrev = item;	
				
				for (int j = 0; j < 2; j++)
				{
					PDAUserCell userCell = null;
					int dataIndex = i * 2 + j;
					if (dataIndex < mList.Count)
						userCell = mList[dataIndex];

					if (userCell != null)
					{
						// SetData resets selected to false, so the cell's stored selection is
						// copied onto the item afterwards.
						UIPDAFriendInactiveItem UIItem = Lib.AddObject<UIPDAFriendInactiveItem>(prefInactiveItem, item.transform, true);
						UIItem.SetData(userCell.user.networkInfo.id);

						UIItem.transform.localPosition = mSubItemPosition[j];
						UIItem.controller = this;
						UIItem.selected = userCell.selected;
						item.itemBackoundSprite = UIItem.backgroundSprite;
					}
					else
					{
						UIPDAEmptyItem UIItem = Lib.AddObject<UIPDAEmptyItem>(prefEmptyItem, item.transform, true);

						UIItem.transform.localPosition = mSubItemPosition[j];
						item.itemBackoundSprite = UIItem.backgroundSprite;
					}
				}
				
			}
		}
		
		if (itemPrev != null && itemFirst != null)
		{
			// Joins the last row back to the first, so the five rows form a closed ring.
			itemPrev.nextPoolItem = itemFirst;
			itemFirst.prevPoolItem = itemPrev;
			// dataItemsCount is a count of rows, not of cells: 8 cells give 4 rows.
			itemFirst.poolController.dataItemsCount = mList.Count / 2;
			itemFirst.poolController.scrollView.ResetPosition();
		}

        // The layout is done once here. With the grid disabled afterwards, its Update no longer
        // runs.
        var userGrid = rootInactive.GetComponent<UIGrid>();
        userGrid.Reposition();
        userGrid.enabled = false;
		
		// The labels show the count, the per-friend reward from the locale and their product; for
		// example, 3 inactive friends at 100 each show GetEUR(300).
		labelInactiveValue2.text = sumOfInactive.ToString();
		labelInactiveValue3.text = TextUtil.GetEUR(LocaleManager.GetInt("PDA_FRINEDS_REWARD_VALUE"));
		labelInactiveValue1.text = TextUtil.GetEUR(sumOfInactive * LocaleManager.GetInt("PDA_FRINEDS_REWARD_VALUE"));
		
    }
	
	/// <summary>
	/// Callback given to each pooled row. It discards the row's current children and creates two
	/// cells for data row itemDataIndex; a null cell becomes an empty item.
	/// </summary>
	public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
	{		
		for (int j = pool_item.transform.childCount - 1; j >= 0; j--)
		{
			UnityEngine.Object.Destroy(pool_item.transform.GetChild(j).gameObject);
		}
		
        for (int j = 0; j < 2; j++)
		{	
			int dataIndex = pool_item.itemDataIndex * 2 + j;
			// This index is not bounds-checked: mList holds whole rows of two, and dataItemsCount
			// is mList.Count / 2.
			PDAUserCell userCell = mList[dataIndex];
					
			if (userCell != null)
			{
				UIPDAFriendInactiveItem UIItem = Lib.AddObject<UIPDAFriendInactiveItem>(prefInactiveItem, pool_item.transform, true);
				UIItem.SetData(userCell.user.networkInfo.id);

				UIItem.transform.localPosition = mSubItemPosition[j];
				UIItem.controller = this;
				UIItem.selected = userCell.selected;
				pool_item.itemBackoundSprite = UIItem.backgroundSprite;
			}
			else
			{
				UIPDAEmptyItem UIItem = Lib.AddObject<UIPDAEmptyItem>(prefEmptyItem, pool_item.transform, true);
				pool_item.itemBackoundSprite = UIItem.backgroundSprite;
			}
		}
	}

    /// <summary>
    /// Collects the ids of selected, non-empty cells and skips the padding nulls. With nothing
    /// selected, no request is sent and no handlers are attached.
    /// </summary>
    public void Send()
    {
        List<string> idList = new List<string>();
        foreach (var item in mList)
        {
            if (item != null && item.selected && item.user != null)
                idList.Add(item.user.networkInfo.id);
        }

        Debug.Log("Invited inactive count: " + idList.Count);

        if (idList.Count > 0)
        {
            // Whichever of the two handlers fires first detaches both of them.
            SocialNetwork.UsersRequestSentEvent += onUsersRequestSent;
            SocialNetwork.UsersRequestFailedEvent += onUsersRequestFailed;
            SocialNetwork.SendUserRequest(idList.ToArray(), LocaleManager.GetString("INVITE_INACTIVE_POST_TITLE"), LocaleManager.GetString("INVITE_INACTIVE_POST_TEXT"), null);
            GATracker.TrackEvent("Social", "Invite inactive");
        }
    }

    private void onUsersRequestSent(DataEventArgs e)
    {
        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
        Debug.Log(("Inactive onUsersRequestSent " + e.Data.ToJSONString()).SetFormating("color:green"));
        // Only a list under the "to" key is read. Each entry is taken as a string id and passed to
        // Request.ReturnFriend.
        if (e.Data != null && e.Data["to"] != null && e.Data["to"] is IEnumerable)
        {
            foreach (string userId in (IList)e.Data["to"])
            {
                Request.ReturnFriend(userId);
            }
        }
        GATracker.TrackEvent("Social", "Invite inactive");
    }

    private void onUsersRequestFailed(DataEventArgs e)
    {
        Debug.Log(("Inactive onUsersRequestFailed " + e.Data.ToJSONString()).SetFormating("color:red"));
        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
    }
}
