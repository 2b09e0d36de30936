/*
 * Shows slot machine winners. UIWinner fills one row from a DC_GambleWinner. The Medium style is
 * for the super winner and shows a level and a two-line name; the Small style shows the win time
 * and the prize text. UIWinnersWindow keeps the latest gamble-get reply, rebuilds the rows newest
 * first on each Show, and passes loaded avatars to rows with the same network id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWinner : GameEvent
{
	private const int NITRO_ITEM_ID = 361;
	private const int FUEL_ITEM_ID  = 363;
	private const int COFFE_ITEM_ID = 364;

	public	UITexture avatar;
	public	UILabel  labelName;
	public	UILabel  labelTime;
	public	UILabel  labelPrize;
	public	GameObject preloader;

	public 	DC_NetworkInfo	networkInfo;
	public 	DC_User			user;
	
	/// <summary>
	/// Separator between first and last name. SetData calls UpdateUserInfo before the Medium branch
	/// switches it to a newline, so that branch writes labelName again itself; later avatar updates
	/// then use the newline.
	/// </summary>
	string br = " ";

	public void SetData(DC_GambleWinner winner, AvatarType avatarType)
	{
		if(winner == null)
			return;

		networkInfo = winner.networkinfo;
		// The DC_User made from the network info is stored on the row, so avatar events can be
		// matched to it later.
		UpdateUserInfo(User.SetNetworkInfo(networkInfo));
		if(avatarType == AvatarType.Medium)
		{
			br = "\n";
			// Medium rows reuse labelTime to show the level computed from reputation.
			labelTime.text = CyroNor.TunerLife.Global.CalculateUserLevel(winner.reputation).ToString();
			string labelText = winner.networkinfo.first_name + br + winner.networkinfo.last_name;
			// Outside the "ru" locale, names are transliterated before display.
			if(CyroNor.TunerLife.AppConfig.locale != "ru")
			{
				labelText = Translit.Transliterate(labelText);
			}
			labelName.text = labelText;
		}
		else
		{
			labelTime.text = winner.time;
			
			DC_GambleRollPrize prize = winner.prize;
			// An unknown prize type or item id leaves labelPrize unchanged.
			switch (prize.type) 
			{
				case "item":
					switch (prize.id) 
					{
						case NITRO_ITEM_ID: 
							labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_NITRO"); 
							break;
						case FUEL_ITEM_ID:
							labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_FUEL"); 
							break;
						case COFFE_ITEM_ID:
							labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_COFFEE"); 
							break;
					}
					break;
				case "reputation": 
					labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_REPUTATION").Replace("%value%", prize.amount.ToString()); 
					break;
				case "garageSlot": 
					labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_GARAGESLOT"); 
					break;
				case "moneyRU": 
					labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_RUR").Replace("%value%", prize.amount.ToString()); 
					break;
				case "moneyEU": 
					labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_EUR").Replace("%value%", prize.amount.ToString()); 
					break;
				case "car": 
					labelPrize.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_CAR"); 
					break;
			}
		}
	}
	
	public void UpdateUserInfo(DC_User user)
	{
		this.user = user;

		string labelText = this.user.networkInfo.first_name + br + this.user.networkInfo.last_name;
		if(CyroNor.TunerLife.AppConfig.locale != "ru")
		{
			labelText = Translit.Transliterate(labelText);
		}
		labelName.text = labelText;
		// Without a texture the user's avatar is loaded and the preloader stays on; a matching
		// UserAvatarLoaded event calls this method again with the avatar set.
		avatar.mainTexture = user.avatar;
		if(avatar.mainTexture == null)
			this.user.LoadAvatar();
		else 
		if(preloader != null)
			preloader.SetActive(false);
	}

	public void SetPopUp()
	{
		// Opens the popup for the user of this row.
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, this.user);
	}
	
}

public class UIWinnersWindow : GameEvent
{
	public UIPanel panel;
	public UIWinner prefWinner;
	public Transform rootWinners;
	public UIWinner superWinner;
	/// <summary>
	/// Replaced on every ResponseGambleGet; Show needs one to have arrived first.
	/// </summary>
	public DC_GambleGet gambleGet;
	public List<UIWinner> winners;
	
	void Start()
	{
		Hide();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ResponseGambleGet:
			gambleGet = DataClass.Parse<DC_GambleGet>((CyroNor.ExpandoObject)args[0]);
			break;
		case ClientEvent.UserAvatarLoaded:
			UpdateUser((DC_User)args[0]);
			break;
		case ClientEvent.LotteryWinnersShow:
			Show();
			break;
		case ClientEvent.LotteryWinnersHide:
			Hide();
			break;
		}
	}

	public void Show()
	{
		prefWinner.gameObject.SetActive(false);
		UpdateList();
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
	}

	private void UpdateList()
	{
		// The super winner goes first in the list, so avatar updates reach it as well as the
		// generated rows.
		winners = new List<UIWinner>();

		superWinner.SetData(gambleGet.superWinner, AvatarType.Medium);
		winners.Add(superWinner);

		Lib.RemoveObjects(rootWinners);
		// Sorts the cached list in place before any rows are built.
		gambleGet.winnersList.Sort(CompareNewestFirst);
		foreach (DC_GambleWinner winner in gambleGet.winnersList) 
		{
			UIWinner item = Lib.AddObject<UIWinner>(prefWinner, rootWinners, true);
			item.SetData(winner, AvatarType.Small);
			winners.Add(item);
		}
		// The grid is repositioned after all rows exist so they are laid out in sorted order.
		rootWinners.GetComponent<UIGrid>().Reposition();
	}

	private void UpdateUser(DC_User user)
	{
		foreach (var item in winners) 
		{
			// Rows that have no user yet are skipped.
			if(item.user != null && item.user.networkInfo.id == user.networkInfo.id)
				item.UpdateUserInfo(user);
		}
	}
	
	/// <summary>
	/// Drops the colons and compares the times as integers in reverse, so later times come first:
	/// "14:05" becomes 1405 and sorts ahead of "9:30", which becomes 930.
	/// </summary>
	private int CompareNewestFirst(DC_GambleWinner data1, DC_GambleWinner data2)
	{
		int time1 = Lib.StrToInt(data1.time.Replace(":", ""));
		return Lib.StrToInt(data2.time.Replace(":", "")).CompareTo(time1);
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
}
