/*
 * Drives the under-hood screen. It fades the panel in or out on scene changes and switches between
 * the RPM, gear and ECU sub-views. It rebuilds the list of installed parts for the current car
 * whenever the car, the player or the visited friend's data changes. UpdateList filters the viewed
 * user's parts by car model, and then by the selected group prefix or, on the crash page, by
 * damage. It sums their repair prices into mRepairAllPrice, which RepairAll later shows. Steal
 * results from a friend's garage are also turned into message windows here.
 */
using UnityEngine;
using System;
using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;
using Debug = CyroNor.Debug;

public class UIUnderhood : GameEvent
{
	/// <summary>
	/// Lower bound on the number of list tiles; any shortfall is filled with shop tiles.
	/// </summary>
	private const int		MIN_PARTS_COUNT = 5;

	private enum PartsPageType
	{
		common,
		crash,
		weight
	}

	public UIPanel			panel;
	public Transform		rootList;
	public UIUnderhoodItem	item;
	public GameObject		itemShop;
	public GameObject		itemRepairAll;
	public GameObject		listPanel;
	public GameObject		friendClose;
	public GameObject		objRPM;
	public GameObject		objGear;
	public GameObject		objECU;
	public Texture2D		iconRepairAll;
	
	private Player			player;
	/// <summary>
	/// Prefix matched against part string IDs on the common and weight pages; it defaults to engine
	/// on the first list build.
	/// </summary>
	private string			curGroup;
	private PartsPageType	mCurrentPage;
	private GarageSceneType	type;
	
	private DC_CarData		car;
	/// <summary>
	/// Total repair price of the parts listed by the last UpdateList, on whichever page that was.
	/// </summary>
	private int				mRepairAllPrice;
	
	override public void OnGameEvent(ClientEvent eName, params object[] args) 
	{
		switch (eName)
		{
			case ClientEvent.CarCurrentUpdated:	car = (DC_CarData)args[0]; UpdateList(mCurrentPage); break;
			// The player's own data only matters when no friend's garage is open.
			case ClientEvent.PlayerDataChanged: if (Player.curFriend == null) UpdateList(mCurrentPage); break;
			// Refreshes for a friend only if the changed user is the friend being viewed, matched
			// by infoUID.
			case ClientEvent.UserDataChanged: if (Player.curFriend != null && Player.curFriend.userInfo.infoUID == ((DC_User)args[0]).userInfo.infoUID) UpdateList(mCurrentPage); break;
			
			case ClientEvent.SceneSetted: 
				type = (GarageSceneType)(int)args[0]; 
			
				if (type == GarageSceneType.CarUnder)
				{
					panel.GetComponent<TweenAlpha>().PlayForward();
					ShowRPM();
				}
				else
				{
					panel.GetComponent<TweenAlpha>().PlayReverse();
				}
				// The close button for leaving a friend's garage shows only while a friend is
				// being viewed.
				friendClose.SetActive(Player.curFriend != null);			
				break;
				
			case ClientEvent.UnderhoodRPMShow: ShowRPM(); break;
			case ClientEvent.UnderhoodGearShow: ShowGear(); break;
			case ClientEvent.UnderhoodECUShow: ShowECU(); break;

			case ClientEvent.GarageStealSucceeded:
				OnStealSucceeded(args[0] as ExpandoObject);
				break;

			case ClientEvent.GarageStealFailed:
				OnStealFailed(args[0] as string);
				break;
		}
	}
	
	
	private void UpdateList(PartsPageType page = PartsPageType.common)
	{
		// The row templates stay inactive; the tiles are copies made from them below.
		item.gameObject.SetActive(false);
		itemShop.SetActive(false);
		itemRepairAll.SetActive(false);

		// Nothing is rebuilt while the list panel is hidden, but the templates are still hidden
		// first.
		if (!listPanel.activeSelf) return;
		
		if (curGroup == null) curGroup = "engine";
		mCurrentPage = page;

		DC_User user = null;
		if (Player.curFriend == null)
			user = Player.Data;
		else
			user = Player.curFriend;
			
		// Clears the previous tiles before the rebuild.
		Lib.RemoveObjects(rootList);
		
		int count = 0;
		if (page == PartsPageType.crash)
		{
			// Sorts the viewed user's own list in place, lowest life first. The most damaged parts
			// lead the crash page, and later rebuilds of other pages also see this order.
			user.userInfo.carItems.Sort(delegate(DC_CarItemData x, DC_CarItemData y)
			{
				return x.life.CompareTo(y.life);
			});
		}
		
		mRepairAllPrice = 0;
		bool repairAll = false;
		
		foreach (DC_CarItemData data in user.userInfo.carItems)
		{
			// Needs car to have been set by a CarCurrentUpdated event; parts for other models are
			// skipped.
			if (data.attrs.carID != car.modelID) continue;
			
			// A part that still has time left is being installed.
			bool installed = data.timeLeft <= 0;
			
			// Common and weight pages list parts whose ID starts with the group. The crash page
			// lists installed, damaged parts, excluding weight parts.
			if (page != PartsPageType.crash && data.stringID.StartsWith(curGroup)
				|| page == PartsPageType.crash && installed && !data.stringID.Contains("weight") && data.life < 100)
			{
				mRepairAllPrice += data.repairPrice;
			
				// The repair-all tile is added at most once per rebuild. It appears only in the
				// player's own garage on the crash page, just before the first part that makes the
				// running total positive.
				if (Player.curFriend == null)
					if (!repairAll)
						if (page == PartsPageType.crash)
							if (itemRepairAll != null)
								if (mRepairAllPrice > 0)
								{
									Lib.AddObject(itemRepairAll, rootList, true);
									count ++;
									repairAll = true;
								}

				UIUnderhoodItem uiItem = Lib.AddObject<UIUnderhoodItem>(item, rootList, true);
				uiItem.SetData(data);
				uiItem.name = data.stringID;
				count ++;
			}
		}
		
		// Always adds at least one shop tile, then pads up to MIN_PARTS_COUNT: 2 part tiles get 3
		// shop tiles, and 7 part tiles get 1.
		do 
		{
			Lib.AddObject(itemShop, rootList, true);
			count ++;
		}	while (count < MIN_PARTS_COUNT);
		
		// The grid layout and scroll position are reset only after all tiles exist.
		rootList.GetComponent<UIGrid>().Reposition();
		rootList.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}
	
	
	/// <summary>
	/// Crash sets a group name, though the crash page filters by damage rather than by prefix.
	/// </summary>
	public void Group_Crash()		{ curGroup = "crash";		UpdateList(PartsPageType.crash);	}
	public void Group_Engine()		{ curGroup = "engine";		UpdateList(PartsPageType.common);	}
	public void Group_Injection()	{ curGroup = "injection";	UpdateList(PartsPageType.common);	}
	public void Group_Exhaust()		{ curGroup = "exhaust";		UpdateList(PartsPageType.common);	}
	public void Group_Suspension()	{ curGroup = "suspension";	UpdateList(PartsPageType.common);	}
	public void Group_Transmission(){ curGroup = "transmission";UpdateList(PartsPageType.common);	}
	public void Group_Weight()		{ curGroup = "weight";		UpdateList(PartsPageType.weight);	}
	public void Group_Fuelsystem()	{ curGroup = "fuelsystem";	UpdateList(PartsPageType.common);	}
	public void Group_Exclusive()	{ curGroup = "exclusive";	UpdateList(PartsPageType.common);	}
	

	public void	GoToShop()
	{
		// A friend's garage is left before the scene switches to the shop.
		if (Player.curFriend != null)
			GameEventDispatcher.GameEvent(ClientEvent.FriendGarageExit);
		
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.PartsShop);
	}
	
	// The friend garage's close button under the hood: back to the player's own garage.
	public void FriendGarageExit()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FriendGarageExit);
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}

	public void RepairAll()
	{
		Debug.Log("RepairAll Price = "+mRepairAllPrice);
		DC_DialogData dialog = new DC_DialogData();
		// Falls back to a blank 1x1 texture when no icon is assigned.
		dialog.icon = iconRepairAll != null ? iconRepairAll : new Texture2D(1,1);
		dialog.iconBorder = false;
		dialog.title		= LocaleManager.GetString("UNDERHOOD_REPAIR_ALL_HEADER");
		dialog.text			= " ";
		// Shows the total from the last UpdateList call.
		dialog.price		= mRepairAllPrice.ToString(Global.MoneyFormatter) + " " + LocaleManager.GetString("MONEY_RUR");
		
		dialog.textYes		= LocaleManager.GetString("BTN_MSG_WINDOW_REPAIR");
		dialog.textNo		= LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		// The repair request is sent only if the player confirms.
		dialog.callBackYes	= CallRepairAll;
		
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dialog);
	}
	
	private void CallRepairAll()
	{
		Request.RepairAll();	
	}
	
	

	public void ShowRPM()
	{
		// Exactly one of the three sub-views is active after each Show method.
		objRPM.SetActive(true);
		objGear.SetActive(false);
		objECU.SetActive(false);
		// Labels are refreshed after activation, because FindObjectsOfType only returns objects on
		// active game objects.
		UpdateLabels();
		objRPM.GetComponent<UIRPM>().UpdateRPM();
	}
	
	public void ShowGear()
	{
		objRPM.SetActive(false);
		objGear.SetActive(true);
		objECU.SetActive(false);
		UpdateLabels();
		objGear.GetComponent<UIGear>().UpdateGear();
	}
	
	public void ShowECU()
	{
		Debug.Log("ECU");
		objRPM.SetActive(false);
		objGear.SetActive(false);
		objECU.SetActive(true);
		UpdateLabels();
		objECU.GetComponent<UIECU>().UpdateECU();
	}

	
	private void UpdateLabels()
	{
		LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
		foreach (LocaleLabel label in labels)
			label.SetText(false);
	}


	private void OnStealSucceeded(ExpandoObject data)
	{
		DC_Message clientMessage = new DC_Message();
		clientMessage.title = string.Empty;
		// The stolen amount replaces %money% in the localized text.
		clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_SUCCESS").Replace("%money%", Convert.ToString(data["moneyStolen"]));
		GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, clientMessage);
	}


	private void OnStealFailed(string error_code)
	{
		DC_Message clientMessage = new DC_Message();
		clientMessage.title = string.Empty;

		switch (error_code)
		{
			case "noStealItem":
				clientMessage.text = LocaleManager.GetString("NEED_CROWBAR");
				break;

			case "isKing":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_FAIL_KING");
				break;

			case "hasAlarmItem":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_FAIL_ALARM");
				break;
				
			case "dailyStealLimitReached":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_FAIL_DAILY_USER_LIMIT");
				break;

			case "crowbarBroken":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_CROWBAR_BROKEN");
				break;

			case "tooSoon":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_TOO_SOON");
				break;

			case "notEnoughEnergy":
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_FAIL_NO_ENERGY");
				break;

			case "cannotSteal":
			case "stealFailed":
			// Any unknown or null code falls back to the generic failure text.
			default:
				clientMessage.text = LocaleManager.GetString("GARAGE_STEAL_FAIL");
				break;
		}

		GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, clientMessage);
	}
}
