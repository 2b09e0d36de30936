/*
 * Shows the garage's gadget buttons, filled from the player's inventory or, inside a friend's
 * garage, from the friend's. Inventory events pick the source and call UpdateButtons. Scene events
 * and show or hide events slide the panel, and Show refreshes the buttons first. The Select_
 * methods open a gadget's shop window through a WindowGadgetShow event, and Update keeps the
 * premium time label ticking while it is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGadgets : GameEvent
{
	/// <summary>
	/// These IDs are compared with each button's stringID and with the stringID of the inventory
	/// gadgets.
	/// </summary>
	public static string STRINGID_NITRO = "gadget_nitro";
	public static string STRINGID_FUEL = "gadget_fuel";
	public static string STRINGID_CROWBAR = "gadget_crowbar";
	public static string STRINGID_SPRAY = "gadget_spray";
	public static string STRINGID_COFFEE = "gadget_coffee";
	public static string STRINGID_TOOLBOX = "gadget_toolbox";	

	public UIPanel panel;
	public GameObject friendClose;

	public List<UIGadgetButton> buttons;	
	
	public UILabel labelTimer;
	private bool showTimer = false;

    /// <summary>
    /// The gadget list the buttons are filled from; UpdateButtons does nothing while it is null.
    /// </summary>
    List<DC_ShopGadget> inventory;

	private void Start()
	{
		if(Player.curFriend != null)
		{
			inventory = Player.curFriend.userInfo.inventory;
		}
		else
		{
			inventory = Player.GetUserInfo().inventory;
		}
		
		UpdateButtons();
	}

	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.PlayerDataChanged :

				// The player's own data changes are ignored while a friend's garage is shown.
				if(Player.curFriend != null) break;

				inventory = Player.UserInfo.inventory;
				UpdateButtons();
				
			break;

			case ClientEvent.FriendGarageEnter :

				if(Player.curFriend == null) break;

				inventory = Player.curFriend.userInfo.inventory;
				UpdateButtons();
						
			break;

			case ClientEvent.FriendGarageExit :

				// Player has let the friend go: the player's own gadgets, without the close button.
				inventory = Player.UserInfo.inventory;
				UpdateButtons();

			break;

			case ClientEvent.SceneSetted :
		
				GarageSceneType garage_scene = (GarageSceneType)(int)args[0];
				if(garage_scene == GarageSceneType.Main)
				{
					Show();
				}
				else
				{
					Hide();
				}

			break;

			case ClientEvent.GadgetButtonsShow :

				Show();

			break;

			case ClientEvent.GadgetButtonsHide :

				Hide();

			break;
		}
	}

	private void UpdateButtons()
	{
		if(inventory == null) return;

		foreach(UIGadgetButton button in buttons)
		{
			if(button.stringID == STRINGID_SPRAY)
			{
				// временно скрываем краску
				button.gameObject.SetActive(false);
				continue;
			}

			// A button is active only if some inventory gadget has the same stringID, and the
			// first match sets its count.
			bool found = false;

			foreach(DC_ShopGadget gadget in inventory)
			{
				if(gadget.stringID == button.stringID)
				{
					found = true;
					button.SetData(gadget);
					break;
				}
			}
			button.gameObject.SetActive(found);
			
			// For "vip" the inventory result is overridden, and the button is active only for
			// premium players.
			if(button.stringID == "vip")
			{				
				button.gameObject.SetActive(Player.UserInfo.isPremium);
				CheckSaleVip(button);
			}			

			// The sale icon follows the shop's onSale flag. For "vip" this runs after
			// CheckSaleVip, so it overrides that call when the shop has the gadget.
			DC_ShopGadget data = ShopModule.GetGadget(button.stringID);
			if(data != null)
			{
				TextUtil.SetSaleIcon(data.attrs.onSale, button.rootSaleIcon);
			}
		}

		friendClose.SetActive(Player.curFriend != null);
		// гаражная часть только своя
		showTimer = Player.curFriend == null && Player.UserInfo.isPremium;
		labelTimer.gameObject.SetActive(showTimer);
	}

	private void Show()
	{
		UpdateButtons();
		panel.GetComponent<TweenPosition>().PlayForward();
	}
	private void Hide()
	{
		panel.GetComponent<TweenPosition>().PlayReverse();
	}

	private void Update()
	{
		if(showTimer)
		{
			// Redrawn every frame from premiumLeft while the timer is shown.
			labelTimer.text = Lib.FloatToTime(Player.UserInfo.premiumLeft);
		}
	}

	private void CheckSaleVip(UIGadgetButton button)
	{
		// Any calendar entry for "premium.price" switches the sale icon on; when there is none,
		// the icon is left as it was.
		DC_GlobalInfo calendarInfo = Player.instance.calendar.GetInfo("premium.price");
		if(calendarInfo != null)
		{			
			TextUtil.SetSaleIcon(true, button.rootSaleIcon);
		}
	}

	// The friend garage's close button: back to the player's own garage.
	public void FriendGarageExit()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FriendGarageExit);
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}

	public void Select_Vip()
	{
		GameEventDispatcher.GameEvent(ClientEvent.VipDialogShow);
	}
	public void Select_Coffee()
	{		
		ShowWindow(STRINGID_COFFEE);
	}
	public void Select_Fuel()
	{
		ShowWindow(STRINGID_FUEL);
	}
	public void Select_Nos()
	{
		ShowWindow(STRINGID_NITRO);
	}
	public void Select_Wrench()
	{
		// Opens the crowbar window only while its button is hidden, which after UpdateButtons
		// means the inventory holds no crowbar. The buttons must include a crowbar button, or
		// GetGadgetButton returns null and this line throws.
		if(GetGadgetButton(STRINGID_CROWBAR).gameObject.activeSelf) return;		
		ShowWindow(STRINGID_CROWBAR);
	}
	public void Select_Paint()
	{		
		ShowWindow(STRINGID_SPRAY);
	}
	public void Select_Tools()
	{
		// The same rule applies to the toolbox.
		if(GetGadgetButton(STRINGID_TOOLBOX).gameObject.activeSelf) return;		
		ShowWindow(STRINGID_TOOLBOX);
	}

	public static void ShowWindow(string stringID)
	{
		DC_ShopGadget gadget = ShopModule.GetGadget(stringID);
		// IDs the shop does not know open nothing.
		if(gadget == null) return;
		GameEventDispatcher.GameEvent(ClientEvent.WindowGadgetShow, gadget);
	}

	private UIGadgetButton GetGadgetButton(string gadgetID)
	{
		foreach(UIGadgetButton button in buttons)
		{
			if(button.stringID == gadgetID)
			{
				return button;
			}
		}
		return null;
	}
}
