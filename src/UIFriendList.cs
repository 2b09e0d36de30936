/*
 * Keeps a sliding friends panel whose rows are a ring of recycled pool items over the static
 * mUsers list. Start fills the ring with invite placeholders. The first
 * CheckOnlineAllPortionsReceived calls UpdateList, which rebuilds mUsers and the ring, and later
 * rows are filled on request through OnScrollViewItemNeedData. Show, Hide and Update slide the
 * panel in and out by toggle, by horizontal mouse drags over the background, or after five seconds
 * without the pointer over it. Checks for inactive friends are sent from mUsers in batches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

public class UIFriendList : GameEvent
{
	/// <summary>
	/// The number of friend rows built at once; after UpdateList the ring holds this many plus the
	/// invite slot.
	/// </summary>
	const int NUM_VISIBLE = 7;
	public UIPanel panel;
	public UIButtonFriend buttonFriend;
	public UIButtonFriendAdd buttonFriendAdd;
	public Transform rootFriends;
	public Transform background;
	public UISprite sizeBG;
	public UIPanel sizeClip;
	public GameObject authPanel;
	public List<UIButtonFriend> buttons;

	/// <summary>
	/// Seconds left before Update hides the panel; Show sets it to 5, and so does Update for as
	/// long as the pointer is over the background.
	/// </summary>
	public float timer = 0;
	public bool over = false;
	private int mask;
	/// <summary>
	/// point1 holds the screen position of the last left press over the background.
	/// </summary>
	private Vector3 point1, point2;
	private bool shown = false;
	/// <summary>
	/// True from Start until the first CheckOnlineAllPortionsReceived; while it is true, Show hides
	/// the panel instead of showing it.
	/// </summary>
	private bool mFirstUpdate = false;

	public UIScrollViewPoolItem scrollPoolItem;

	private void Start()
	{
		buttonFriend.gameObject.SetActive(false);
		// The templates move under this object, out of rootFriends, the root the rows are built
		// under.
		buttonFriend.transform.parent = transform;

		buttonFriendAdd.gameObject.SetActive(false);
		buttonFriendAdd.transform.parent = transform;
		
		bool showAuthPanel = (CyroNor.Social.SocialNetwork.NetworkType == CyroNor.Social.SocialNetworkType.UNITY_SOCIAL_API);
		if(authPanel != null)
		{
			authPanel.SetActive(showAuthPanel);			
		}
		rootFriends.gameObject.SetActive(!showAuthPanel);		

		

		buttons = new List<UIButtonFriend>();
		
		//set up the area mask
		mask = 1 << background.gameObject.layer;
        UIScrollViewPoolItem lastItem = null;
        UIScrollViewPoolItem firstItem = null;        

        for(int i = 0; i < NUM_VISIBLE; i++)
		{
            UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(scrollPoolItem, rootFriends);
            
			UIButtonFriendAdd newButton = Lib.AddObject<UIButtonFriendAdd>(buttonFriendAdd, item.transform); 
			newButton.Init();
			newButton.name = (i == 0) ? "0" : "x";

            item.itemBackoundSprite = newButton.backgroundSprite;
            item.itemDataIndex = i;

            if(lastItem != null)
            {
                item.prevPoolItem = lastItem;
                lastItem.nextPoolItem = item;
            }
            
            lastItem = item;
            if(firstItem == null)
            {
                firstItem = item;
            }
		}
        
        // The last and first items are linked both ways, which closes the ring.
        if(lastItem != null && firstItem != null)
        {
            lastItem.nextPoolItem = firstItem;            
            firstItem.prevPoolItem = lastItem;

            firstItem.poolController.scrollView.ResetPosition();
        }

        mFirstUpdate = true;

        // Disable Reposition for UIGrid
        rootFriends.GetComponent<UIGrid>().sorting = UIGrid.Sorting.None;
    }

	/// <summary>
	/// Shared by all instances. Index 0 is a null for the invite slot, then come the sorted
	/// friends, then null padding when there are fewer than NUM_VISIBLE friends.
	/// </summary>
	private static List<DC_User> mUsers;
	private static int mUsersNetworkType;
	
	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.SceneSetted :
					GarageSceneType garage_scene = (GarageSceneType)(int)args[0];
					OnGarageSceneChange(garage_scene);
				break;
			case ClientEvent.CheckOnlineAllPortionsReceived:
				if(mFirstUpdate == true)
				{
					mFirstUpdate = false;
					UpdateList();
				}
				break;

			case ClientEvent.FriendListHide :

				Hide();

				break;

			
			case ClientEvent.FriendListGetListInactive:

				List<string> ids = new List<string>();
				// Дропнутых игроков вычисляем батчами по 50
				int cur_batch = 0;
				// Inactive checks go out in batches of 50 ids, for every friend in the list and not
				// only those with a button; 120 friends make calls of 50, 50 and 20.
				for(int i = 0; mUsers != null && i < mUsers.Count; i++)
				{
					// The invite slot and the padding are null and count toward no batch.
					if(mUsers[i] == null) continue;
					ids.Add(mUsers[i].id);
					cur_batch ++;

					if(cur_batch >= 50)
					{
						Request.UserCheckInactive(ids.ToArray());
						ids.Clear();
						cur_batch = 0;
					}
				}
				if(cur_batch > 0) Request.UserCheckInactive(ids.ToArray());
			break;
		}
	}
	private void OnGarageSceneChange(GarageSceneType garage_scene)
	{
		panel.gameObject.SetActive(garage_scene == GarageSceneType.Main || garage_scene == GarageSceneType.CarAngle || garage_scene == GarageSceneType.CarSide);
	}

    private void UpdateList()
    {
		List<DC_User> appFriends = User.GetAppFriends();
		appFriends.Sort((DC_User a, DC_User b) =>
		{
		    // Online friends score their level times 1000 and offline friends their level times 1,
		    // sorted from high to low: an online friend at level 3 (3000) comes before an offline
		    // one at level 50 (50).
		    return (b.level * (b.networkInfo.online ? 1000 : 1)) - (a.level * (a.networkInfo.online ? 1000 : 1));
		});
		
		if(mUsers == null)
		{
			mUsers = new List<DC_User>(appFriends.Capacity);
		}
		else
		{
			mUsers.Clear();
		}
		
		mUsers.Add(null);
		foreach(DC_User user in appFriends)
		{
			if(user.id == Player.Data.id) // remove me from friends list
			{
				continue;
			}
			mUsers.Add(user);
		}

		// All rows are rebuilt from scratch, and the invite item always comes first with data
		// index 0.
		Lib.RemoveObjects(rootFriends);

		UIScrollViewPoolItem lastItem = null;
        UIScrollViewPoolItem firstItem = null;
        
        // addInvite button
        
        UIScrollViewPoolItem invitePoolItem = Lib.AddObject<UIScrollViewPoolItem>(scrollPoolItem, rootFriends);
        
        UIButtonFriendAdd newButton = Lib.AddObject<UIButtonFriendAdd>(buttonFriendAdd, invitePoolItem.transform); 
        newButton.Init();
        invitePoolItem.name = "0";		

        invitePoolItem.itemBackoundSprite = newButton.backgroundSprite;
        invitePoolItem.itemDataIndex = 0;

        invitePoolItem.OnScrollViewItemNeedData += OnScrollViewItemNeedData;
        
        // lastItem is still null here, so this step only makes the invite item the first item of
        // the ring.
        if(lastItem != null)
        {
            invitePoolItem.prevPoolItem = lastItem;
            lastItem.nextPoolItem = invitePoolItem;
        }
        
        lastItem = invitePoolItem;
        if(firstItem == null)
        {
            firstItem = invitePoolItem;
        }        
        
        // At most NUM_VISIBLE friends get rows now, and mUsers.Count - 1 leaves out the invite
        // slot. With 3 friends this is min(7, 3) = 3.
        int numVisibleFriends = Math.Min(NUM_VISIBLE, mUsers.Count - 1);
		// сначала показываем доступных friend
		for(int i = 0; i < numVisibleFriends; i++)
        {
			UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(scrollPoolItem, rootFriends);
            
			UIButtonFriend btn = Lib.AddObject<UIButtonFriend>(buttonFriend, item.transform, true);
			btn.Init(mUsers[i + 1]);
			buttons.Add(btn);

            item.itemBackoundSprite = btn.background;
            item.itemDataIndex = i + 1;
            item.name = item.itemDataIndex.ToString();
            item.OnScrollViewItemNeedData += OnScrollViewItemNeedData;
            
            if(lastItem != null)
            {
                item.prevPoolItem = lastItem;
                lastItem.nextPoolItem = item;
            }
            
            lastItem = item;
            if(firstItem == null)
            {
                firstItem = item;
            }
		}

		// 0 friends
		for(int i = numVisibleFriends; i < NUM_VISIBLE; i++)
		{
			// Each padding row adds a null to mUsers: with 3 friends, i runs from 3 to 6, mUsers
			// grows from 4 to 8 entries, and the rows take indices 4 to 7.
			mUsers.Add(null);

			UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(scrollPoolItem, rootFriends);
			
			UIButtonFriendAdd addButton = Lib.AddObject<UIButtonFriendAdd>(buttonFriendAdd, item.transform);
			addButton.Init();
            item.name = "x";

			item.itemBackoundSprite = addButton.backgroundSprite;
            // After the invite slot and the friends, as the padding's place in mUsers.
            item.itemDataIndex = i + 1;
            
            item.itemHeight = 70;
            
            item.OnScrollViewItemNeedData += OnScrollViewItemNeedData;

            if(lastItem != null)
            {
                item.prevPoolItem = lastItem;
                lastItem.nextPoolItem = item;
            }
            
            lastItem = item;            
        }
		
		
		// With 20 friends no padding is added: mUsers has 21 entries and the ring has 8 rows, and
		// the other entries are filled through OnScrollViewItemNeedData.
		if(lastItem != null && firstItem != null)
        {
            lastItem.nextPoolItem = firstItem;            
            firstItem.prevPoolItem = lastItem;

            // The data count is that of mUsers: the invite slot, the friends and the null padding
            // entries.
            firstItem.poolController.dataItemsCount = mUsers.Count;
            firstItem.poolController.scrollView.ResetPosition();
        }

        // Disable Reposition after populating items
        UIGrid uiGrid = rootFriends.GetComponent<UIGrid>();
        if(uiGrid != null)
        {
            uiGrid.Reposition();
            // The grid lays the rows out once and is then turned off, so it does not rearrange
            // them again.
            uiGrid.enabled = false;
        }
    }

    // data item method
    public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
    {
        // destroy all child items and add current data item
        for(int i = pool_item.transform.childCount - 1; i >= 0; i--)
        {
            // Destroy removes the old children only at the end of the frame, so they still exist
            // while the new button is added.
            Destroy(pool_item.transform.GetChild(i).gameObject);
        }

        // itemDataIndex must be below mUsers.Count, or this throws. A null entry becomes an invite
        // button, and any other entry becomes a friend button.
        DC_User userData = mUsers[pool_item.itemDataIndex];

        if(userData == null)
        {
            UIButtonFriendAdd addButton = Lib.AddObject<UIButtonFriendAdd>(buttonFriendAdd, pool_item.transform);
            addButton.Init();            

            pool_item.itemBackoundSprite = addButton.backgroundSprite;
        }
        else
        {
            UIButtonFriend btn = Lib.AddObject<UIButtonFriend>(buttonFriend, pool_item.transform);
            btn.Init(userData);

            pool_item.itemBackoundSprite = btn.background;
        }

        pool_item.name = pool_item.itemDataIndex.ToString();
    }

	public void Show()
	{
		bool showAuthPanel = (CyroNor.Social.SocialNetwork.NetworkType == CyroNor.Social.SocialNetworkType.UNITY_SOCIAL_API);
		// The auth panel shows only on the UNITY_SOCIAL_API network type, and the friend rows'
		// parent is hidden while it shows.
		authPanel.SetActive(showAuthPanel);			
		rootFriends.parent.gameObject.SetActive(!showAuthPanel);		
		
		if(!showAuthPanel)
		{
			if(Player.GetUserInfo().cars == null || Player.GetUserInfo().cars.Count == 0 || mFirstUpdate)
			{
				// надо создать авто или не обновился список машин
				Hide();
				return;
			}
		}

		shown = true;
		panel.GetComponent<TweenPosition>().PlayForward();
		// Five seconds pass before Update hides the panel again, unless the pointer comes over the
		// background.
		timer = 5f;
	}
	private void Hide()
	{
		shown = false;
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
	public void Toggle()
	{
		if(shown)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public void InviteFriends()
	{
		if(CyroNor.Social.SocialNetwork.NetworkType == CyroNor.Social.SocialNetworkType.FACEBOOK)
		{
			CyroNor.Social.SocialNetwork.ShowInviteWindow(CyroNor.Utils.LocaleManager.GetString("FRIENDS_INVITE_MESSAGE"));
		}
		else
		{
			GameEventDispatcher.GameEvent(ClientEvent.FriendInviteShow);
		}
	}
	
	private void Update()
	{
		if(UICamera.currentCamera == null)
		{
			// GameCenter open, remove UICamera
			return;
		}

		// Tune mouse collision
		over = false;
		
		RaycastHit hit;
		
		Ray ray = UICamera.currentCamera.ScreenPointToRay((Input.mousePosition));
		// The hit counts only when the collider is the background itself.
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, mask) && hit.collider.transform == background)
		{
			over = true;
		}

		if(over)
		{
			timer = 5f;

			if(Input.GetMouseButtonDown(0))
			{
				// point1 keeps the last press, so drags are measured from it until the next press.
				point1 = Input.mousePosition;
			}
			// Moving more than 10 pixels right of the press shows the panel, and moving more than
			// 100 pixels left hides it: after a press at x=300, x=311 shows it and x=199 hides it.
			if(point1.x + 10 < Input.mousePosition.x)
			{
				Show();
			}
			if(point1.x - 100 > Input.mousePosition.x)
			{
				Hide();
			}
		}
		else if(timer != 0f)
		{
			// hide
			timer -= Time.deltaTime;
	
			// The timer stops at 0, so Hide is called once, and Update stops counting until the
			// timer is set again.
			if(timer <= 0f)
			{
				timer = 0f;
				Hide();
			}
		}
	}

	public void Relogin()
	{
        CyroNor.TunerLife.MergeAccounts.ShowLoginScreen();
	}
}
