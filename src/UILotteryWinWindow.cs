/*
 * Shows the prize dialog that the slot machine raises, and on close can post the win to the user's
 * social network wall. Show fills the icon and text from the DC_LotteryWin sent with
 * LotteryDialogShow. The close button builds and sends the post, then calls Hide, and Hide raises
 * LotteryNextRoll so the slot machine moves to its next queued prize. On MAILRU the share block is
 * hidden and mCanPost stays false, so nothing is posted.
 */
using UnityEngine;
using System;
using System.Xml;

public class UILotteryWinWindow : GameEvent
{
	private const int PRIZE_NITRO_ITEM_ID  = 361;
	private const int PRIZE_FUEL_ITEM_ID   = 363;
	private const int PRIZE_COFFEE_ITEM_ID = 364;

	public	UIPanel panel;

	public	UILabel labelPrice;
	public	UISprite icon;
	public	AudioClip soundShow;

	public	UIToggle toggleShare;
	public	GameObject checkerBlock;

	private DC_LotteryWin		lotteryWin	= null;
	private DC_GambleRollPrize	prize		= null;
	/// <summary>
	/// Set in each Show; false on MAILRU, true on every other network.
	/// </summary>
	private bool mCanPost = false;

	void Start()
	{
		// Starts fully transparent until the first Show plays the fade.
		panel.alpha = 0;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.LotteryDialogShow:
				lotteryWin = (DC_LotteryWin)args [0];
				// The raw prize is kept alongside the display record because the wall post needs
				// its type, id and amount.
				prize = (DC_GambleRollPrize)args [1];
				Show();
				break;
			case ClientEvent.LotteryDialogHide:
				Hide();
				break;
		}
	}

	#region Window Show/Hide
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
		icon.spriteName = lotteryWin.iconName;
		labelPrice.text = lotteryWin.price;
		mCanPost = !CyroNor.Social.SocialNetwork.NetworkType.Equals(CyroNor.Social.SocialNetworkType.MAILRU);
		if(checkerBlock != null)
		{
			checkerBlock.SetActive(mCanPost);
		}
		
		if(soundShow != null && CyroNor.TunerLife.MainApp.sound)
			NGUITools.PlaySound(soundShow);
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
		
		// Raised on every close, posted or not; NextRoll on the slot machine is what finally
		// clears its wait flag.
		GameEventDispatcher.GameEvent(ClientEvent.LotteryNextRoll);
	}
	
	#endregion

	public void OnButtonCloseClick()
	{
		// When the social network is not initialized, the dialog just closes without posting.
		if(CyroNor.Social.SocialNetwork.Initialized)
		{
			bool postToWall = mCanPost;
			
			// The share toggle can only narrow posting where it is allowed; if the toggle is
			// absent, posting defaults to on.
			if(mCanPost && (toggleShare != null))
			{
				postToWall = toggleShare.value;
			}
			
			if(postToWall && (lotteryWin != null))
			{
				string og_id = string.Empty;
				try
				{
					// The image id comes from postImagesConfig: the node for the network's
					// StringID, then its "gamble" child. Item prizes match an item element by id,
					// as in item[@id='361']; other prizes use the child named after the type.
					// Odnoklassniki reads the ogid attribute, and other networks read the element
					// text.
					XmlNode networkNode = CyroNor.TunerLife.Global.postImagesConfig[CyroNor.Social.SocialNetwork.NetworkType.StringID];
					XmlNode gambleNode = networkNode["gamble"];
					if((gambleNode != null) && !string.IsNullOrEmpty( gambleNode.InnerText ))
					{
						if(CyroNor.Social.SocialNetwork.NetworkType.Equals(CyroNor.Social.SocialNetworkType.ODNOKLASSNIKI))
						{
							if(prize.type == "item")
							{
								XmlNode itemNode = gambleNode.SelectSingleNode("item[@id='" + prize.id + "']");
								og_id = itemNode.Attributes["ogid"].InnerText;
							}
							else
							{
								og_id = gambleNode[prize.type].Attributes["ogid"].InnerText;
							}
						}
						else
						{
							if(prize.type == "item")
							{
								XmlNode itemNode = gambleNode.SelectSingleNode("item[@id='" + prize.id + "']");
								og_id = itemNode.InnerText;
							}
							else
							{
								og_id = gambleNode[prize.type].InnerText;
							}
						}
					}
				}
				catch(Exception)
				{
					// Any missing node ends here, and the post is still sent with an empty image
					// id.
					og_id = string.Empty;
				}
				
				// The price text is rebuilt from the prize rather than taken from
				// lotteryWin.price, so money amounts go through TextUtil.FormatPriceValue. An
				// unknown item id leaves it empty.
				string priceStr = string.Empty;
				if(prize.type == "item")
				{
					if(prize.id == PRIZE_NITRO_ITEM_ID)
						priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_NITRO");
					else if(prize.id == PRIZE_COFFEE_ITEM_ID)
						priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_COFFEE");
					else if(prize.id == PRIZE_FUEL_ITEM_ID)
						priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_FUEL");
				}
				else if(prize.type == "reputation")
					priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_REPUTATION").Replace("%value%", prize.amount.ToString());
				else if(prize.type == "garageSlot")
					priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_GARAGESLOT");
				else if(prize.type == "moneyRU")
					priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_RUR").Replace("%value%", TextUtil.FormatPriceValue(prize.amount));
				else if(prize.type == "moneyEU")
					priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_EUR").Replace("%value%", TextUtil.FormatPriceValue(prize.amount));
				else if(prize.type == "car")
					priceStr = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_CAR");	
				
				string postTitle = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_POST_TITLE");
				
				string postMessage = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_POST_TEXT").Replace("%value%", priceStr);
				
				// Each network has its own locale key, URL_GAME_ plus its StringID, and the result
				// replaces %game_url% in both the title and the message.
				string gameUrl = CyroNor.Utils.LocaleManager.GetString("URL_GAME_" + CyroNor.Social.SocialNetwork.NetworkType.StringID);
				postTitle = postTitle.Replace("%game_url%", gameUrl);
				postMessage = postMessage.Replace("%game_url%", gameUrl);
				
				CyroNor.Social.SocialNetwork.WallPost(postTitle, postMessage, og_id, null);
				
				CyroNor.Analytics.GATracker.TrackEvent("Social",  "Boast offer", "slotmachine prize", 0);
			}
		}
		
		Hide();
	}
}
