/*
 * Fills one friend slot from a DC_User with name, level, online marker and avatar, then keeps the
 * level label current through UserDataChanged events. Init must run first, because the event
 * handler and SetPopUp both use the stored user.
 */
using UnityEngine;

public class UIButtonFriend : GameEvent
{
	public DC_User user;
	public UITexture avatar;
	public UILabel labelName;
	public UILabel labelLevel;
	public GameObject online;
	public GameObject preloader;
    public UISprite background;

	public void Init(DC_User user)
	{
		this.user = user;

		// First and last names are each cut to at most 11 characters and shown on two lines.
		string firstName = user.networkInfo.first_name;
		if(firstName.Length > 11)
		{
			firstName = firstName.Substring(0, 11);
		}
		string lastName = user.networkInfo.last_name;
		if(lastName.Length > 11)
		{
			lastName = lastName.Substring(0, 11);
		}

		labelName.text = firstName + "\n" + lastName;
		labelLevel.text = user.level.ToString();
		online.SetActive(user.networkInfo.online);
		ImageLoader.Load(user.networkInfo.photo_small, OnImageLoaded, avatar);

		// The object name is 100 minus the level, with "off" in front when the friend is offline:
		// level 7 online gives "93", and offline gives "off93".
		name = (100 - user.level).ToString();
		if(!user.networkInfo.online)
		{
			name = "off" + name;
		}
	}

	private void OnImageLoaded(DataImage img)
	{
		// предотвращяем ошибки если объект удален пока грузился
		if(preloader != null)
		{
			preloader.SetActive(false);
		}		
	}

	public void SetPopUp()
	{
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
	}

	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.UserDataChanged :
				DC_User user = (DC_User)args[0];
				if(user == this.user)
				{
					labelLevel.text = user.level.ToString();
				}
			break;
		}
	}
}
