/*
 * Lists friends without the app in a two-column scrolling view, with add-friend buttons in empty
 * cells, so the player can pick friends to invite. Show and the ResponseGetInvitableFriends event
 * both rebuild the view through UpdateNewFriends. UpdateNewFriends fills mList, builds up to five
 * linked rows and pads mList to whole rows. OnScrollViewItemNeedData later refills pooled rows
 * from mList, and a null cell there becomes an add button. Send invites the selected friends using
 * self-detaching handlers.
 */
using CyroNor;
using CyroNor.Analytics;
using CyroNor.Social;
using CyroNor.TunerLife;
using System.Collections.Generic;
using CyroNor.Utils;
using UnityEngine;
using Debug = CyroNor.Debug;

public class UIPDANewFriends : UIPDABaseListController
{
    public UIPDANewFriendsItem prefItem;
    public UIButtonFriendAdd prefAdd;
    public Transform rootItems;
	
	public UILabel labelNewFriendsPrize;
	public UILabel labelNewFriendsCount;
	public UILabel labelNewFriendsAward;

    protected override void Awake()
    {
        base.Awake();
        // Each row has two cell offsets: left at the origin and right cellWidth along x.
        mSubItemPosition = new Vector3[] { Vector3.zero, new Vector3(cellWidth, 0, 0) };
        GameEventDispatcher.Add(this);
    }

    private void Start()
    {
        gridItem.gameObject.SetActive(false);
        prefItem.gameObject.SetActive(false);
        prefAdd.gameObject.SetActive(false);
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.ResponseGetInvitableFriends:
                {
                    var list = User.GetFriendsNoApp();
                    UpdateNewFriends(list);
                    break;
                }
            default:
                break;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<UIPanel>().alpha = 1;
        rootItems.gameObject.SetActive(true);
        // This view builds at once from the locally held list and is built again when the
        // invitable-friends response arrives.
        var list = User.GetFriendsNoApp();
        UpdateNewFriends(list);
    }

    public void Hide()
    {
        GetComponent<UIPanel>().alpha = 0;
        rootItems.gameObject.SetActive(false);
    }

    private void UpdateNewFriends(List<DC_User> list)
    {
        mList.Clear();

        foreach (var friend in list)
        {
            // The player's own record is kept out of mList, though the first rows below are built
            // from list.
            if (friend.id == Player.Data.id)
                continue;
            mList.Add(new PDAUserCell(friend, false));
        }

        Lib.RemoveObjects(rootItems);
        bool addButtonInside = false;

        UIScrollViewPoolItem itemFirst = null;
        UIScrollViewPoolItem itemPrev = null;
		
		// The row count is the friend count capped at five. For example, 3 friends build 3 rows:
		// cells 0 to 2 hold friends and cells 3 to 5 hold add buttons. No friends build no rows.
		int iMax = list.Count < 5 ? list.Count : 5;

        for (int i = 0; i < iMax; i++)
        {
			UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootItems, true);						
			if (item != null)
			{
				item.itemDataIndex = i;
                item.OnScrollViewItemNeedData = this.OnScrollViewItemNeedData;
				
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
					int dataIndex = i * 2 + j;
					
					if (dataIndex < list.Count)
					{
						UIPDANewFriendsItem UIItem = Lib.AddObject<UIPDANewFriendsItem>(prefItem, item.transform, true);
						UIItem.SetData(list[dataIndex]);

						UIItem.transform.localPosition = mSubItemPosition[j];
						// SetData already clears selected; new rows start unselected.
						UIItem.selected = false;
						UIItem.controller = this;
						item.itemBackoundSprite = UIItem.backgroundSprite;
					}
					else
					{
						UIButtonFriendAdd UIItem = Lib.AddObject<UIButtonFriendAdd>(prefAdd, item.transform, true);
						UIItem.Init();

						UIItem.transform.localPosition = mSubItemPosition[j];
						item.itemBackoundSprite = UIItem.backgroundSprite;
						addButtonInside = true;
					}
				}
				
			}
		}
		
		// Without an add button in the first rows, a null is appended so the list ends with one.
		// For example, 13 friends fill all ten cells, so mList grows to 14 and dataItemsCount
		// becomes 7.
		if (!addButtonInside)
		{
			mList.Add(null);
		}

		// Fill with empty elements
		while (mList.Count < 10 || (mList.Count % 2) != 0)
			mList.Add(null);		

		
		// Closes the rows into a ring and sets the number of data rows; this is skipped when no
		// rows were built.
		if (itemPrev != null && itemFirst != null)
		{
			itemPrev.nextPoolItem = itemFirst;
			itemFirst.prevPoolItem = itemPrev;
			itemFirst.poolController.dataItemsCount = mList.Count / 2;
			itemFirst.poolController.scrollView.ResetPosition();
		}

        var userGrid = rootItems.GetComponent<UIGrid>();
        userGrid.Reposition();
        userGrid.enabled = false;
    }
	
	/// <summary>
	/// Pool callback: it clears the row and rebuilds its two cells from mList. The index is not
	/// bounds-checked, because mList holds whole rows and dataItemsCount is mList.Count / 2.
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
			PDAUserCell userCell = mList[dataIndex];
					
			if (userCell != null)
			{
				UIPDANewFriendsItem UIItem = Lib.AddObject<UIPDANewFriendsItem>(prefItem, pool_item.transform, true);
				UIItem.SetData(userCell.user);

				UIItem.transform.localPosition = mSubItemPosition[j];
				// SetData clears selected, so the stored selection is applied after it.
				UIItem.selected = userCell.selected;
				UIItem.controller = this;
				pool_item.itemBackoundSprite = UIItem.backgroundSprite;
			}
			else
			{
				UIButtonFriendAdd UIItem = Lib.AddObject<UIButtonFriendAdd>(prefAdd, pool_item.transform, true);
				UIItem.Init();

				UIItem.transform.localPosition = mSubItemPosition[j];
				pool_item.itemBackoundSprite = UIItem.backgroundSprite;
			}
		}
	}

    public void Send()
    {
        List<string> idList = new List<string>();
        // Only selected, non-null cells with a user are invited. An empty selection sends nothing
        // and attaches no handlers.
        foreach (var item in mList)
        {
            if (item != null && item.selected && item.user != null)
                idList.Add(item.user.networkInfo.id);
        }

        Debug.Log("Invite count: " + idList.Count);

        if (idList.Count > 0)
        {
            SocialNetwork.UsersRequestSentEvent += onUsersRequestSent;
            SocialNetwork.UsersRequestFailedEvent += onUsersRequestFailed;
            SocialNetwork.SendUserRequest(idList.ToArray(), LocaleManager.GetString("INVITE_POST_TITLE"), LocaleManager.GetString("INVITE_POST_TEXT"), null);
            GATracker.TrackEvent("Social", "Invite");
        }
    }

    /// <summary>
    /// Detaches both handlers, then logs and tracks. Recipients are not reported back, as the
    /// inactive list does.
    /// </summary>
    private void onUsersRequestSent(DataEventArgs e)
    {
        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
        Debug.Log(("New onUsersRequestSent " + e.Data.ToJSONString()).SetFormating("color:green"));
        GATracker.TrackEvent("Social", "Invite");
    }

    private void onUsersRequestFailed(DataEventArgs e)
    {
        Debug.Log(("New onUsersRequestFailed " + e.Data.ToJSONString()).SetFormating("color:red"));
        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
    }
}
