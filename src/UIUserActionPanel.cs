/*
 * Shows the visited friend's name, level and avatar along with action buttons. The panel slides in
 * on entering a friend's garage or showing the friend cars panel, and slides out on leaving or
 * hiding. UpdateButtons copies Player.curFriend into user, enables every action, then disables
 * those listed in the friend's garageDisabled codes. SetData depends on it running first. Each
 * action sends a request for the current friend's infoUID.
 */
using UnityEngine;

public class UIUserActionPanel : GameEvent
{
	public UIPanel		panel;
	public UITexture	avatar;
	public UILabel		labelName;
	public UILabel		labelLevel;
	public UIButton		buttonGiveBeer;
	public UIButton		buttonGiveMoney;
	public UIButton		buttonPunctureTire;
	public UIButton		buttonCallCops;
	
	private DC_User	user;
	
	//---------------------------------------------
	#region GameEvent functions

	public override void OnGameEvent(ClientEvent eName, params object[] args) 
	{
		switch (eName)
		{
			case ClientEvent.UserDataChanged:
				DC_User data = (DC_User)args[0];
				// Only a change to the friend currently viewed, compared by reference, refreshes
				// the buttons.
				if (data != Player.curFriend) return;
				UpdateButtons();
				break;

			case ClientEvent.FriendGarageEnter:
				Show();
				SetData();
				break;
		
			case ClientEvent.FriendGarageExit:
				Hide();
				break;
			
			case ClientEvent.FriendCarsPanelShow: Show(); break;
			case ClientEvent.FriendCarsPanelHide: Hide(); break;
			
			case ClientEvent.UserAvatarLoaded: UpdateAvatar((DC_User)args[0]); break;
		}
	}

	#endregion

	//---------------------------------------------
	#region private functions
	
	private void Show()
	{
		// Activated before tweening in; Hide only reverses the tween and leaves the object active.
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
	}
	
	
	private void Hide()
	{
		panel.GetComponent<TweenPosition>().PlayReverse();
	}


	private void SetData()
	{
		// Must run first, because it sets user, which the rest of this method reads.
		UpdateButtons();
		
		if (user.avatar != null)
			avatar.mainTexture = user.avatar;
		else
			user.LoadAvatar();
		
		labelName.text = user.networkInfo.first_name + "\n" + user.networkInfo.last_name;
		labelLevel.text = CyroNor.Utils.LocaleManager.GetString("TOPPANEL_LEVEL") + " " + user.level;
	}
	
	private void UpdateAvatar(DC_User _user)
	{
		// Avatars of other users are ignored.
		if (_user != user) return;
		avatar.mainTexture = user.avatar;
	}
	
	private void UpdateButtons()
	{
		user = Player.curFriend;
		SetButton(buttonGiveBeer, true);
		SetButton(buttonGiveMoney, true);
		SetButton(buttonPunctureTire, true);
		SetButton(buttonCallCops, true);
		
		int n;
		// Codes map 1 to beer, 2 to tire, 5 to cops and 10 to money. Other codes change nothing,
		// and duplicate codes only repeat the same disable.
		for (n = 0; n < user.userInfo.garageDisabled.Count; n++)
		{
			switch (user.userInfo.garageDisabled[n])
			{
				case 1: SetButton(buttonGiveBeer, false); continue;
				case 2: SetButton(buttonPunctureTire, false); continue;
				case 5: SetButton(buttonCallCops, false); continue;
				case 10: SetButton(buttonGiveMoney, false); continue;
			}
		}
	}

	private void SetButton(UIButton button, bool value)
	{
		// Setting enabled alone does not change the look, so the visual state is set to match.
		button.enabled = value;
		if (value)
			button.SetState(UIButtonColor.State.Normal, false);
		else
			button.SetState(UIButtonColor.State.Disabled, false);
	}

	#endregion

	//---------------------------------------------
	#region onClick functions

	public void ShowFriendCars()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FriendGarageCarsShow);
	}

	public void GiveBeer()
	{
		Request.GiveBeer(Player.curFriend.userInfo.infoUID.ToString());
	}
	
	public void GiveMoney()
	{
		Request.GiveMoney(Player.curFriend.userInfo.infoUID.ToString());
	}
	
	public void PunctureTire()
	{
		Request.PunctureTire(Player.curFriend.userInfo.infoUID.ToString());
	}
	
	public void CallCops()
	{
		Request.CallCops(Player.curFriend.userInfo.infoUID.ToString());
	}
	
	public void OnAvatarClick()
	{
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
	}

	#endregion
}
