/*
 * Shows one chat message with the sender's name, text and avatar. The mute button appears only
 * when UIChat.playerModer is true, and Mute swaps that button for a muted marker. SetPopUp and
 * MuteWindowShow pass the stored user on through game events.
 */
using UnityEngine;

public class UIChatMessageItem : MonoBehaviour
{
	public UITexture avatar;
	public UILabel labelName;
	public UILabel labelMessage;
	public UISprite bubble;

	public UIButton buttonMute;
	public UISprite spriteMute;

	public DC_ChatMessage msg;
	public DC_User user;	
	
	public void SetData(DC_ChatMessage msg, DC_User user)
	{		
		this.msg = msg;
		this.user = user;

		if(buttonMute != null)
		{
			// ставим активность кнопки мута взависимости от модератора в чате или нет
			buttonMute.gameObject.SetActive(UIChat.playerModer);
		}

		if(spriteMute != null)
		{
			// Every SetData call turns the marker off; only Mute turns it on.
			spriteMute.enabled = false;
		}
		
		string nick = msg.networkInfo.first_name + " " + msg.networkInfo.last_name;
		if (CyroNor.TunerLife.AppConfig.locale != "ru")
		{
			nick = Translit.Transliterate(nick);
		}
		
		labelName.text = nick;
		labelMessage.text = msg.text;
		// The bubble is 24 units wider than the text label: a label 200 wide gives a bubble 224
		// wide.
		bubble.width = labelMessage.width + 24;
		avatar.mainTexture = user.avatar;
	}

	public void SetPopUp()
	{
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
	}

	public void MuteWindowShow()
	{
		GameEventDispatcher.GameEvent(ClientEvent.ChatMuteWindowShow, user);
	}

	public void Mute()
	{
		if(buttonMute != null)
		{
			buttonMute.gameObject.SetActive(false);
		}

		if(spriteMute != null)
		{
			spriteMute.enabled = true;
		}
	}
}
