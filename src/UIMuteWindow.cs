/*
 * Chat-mute confirmation dialog. The show event stores the target user's network info, fades the
 * panel in, raises the fader and shows the user's avatar. Yes sends a mute request for that user
 * with the label's text as the reason. Both buttons then hide the dialog and lower the fader.
 */
using UnityEngine;
using CyroNor.Utils;

// Chat Mute suggestion
public class UIMuteWindow : GameEvent {
	public UIPanel panel;				// Main panel
	public UILabel labelMessage;		// Prefilled mute reason
	public UITexture avatar;			// User avatar

	/// <summary>
	/// Set only by the show event; Show and Yes read it, so they need that event first.
	/// </summary>
	DC_NetworkInfo networkInfo = null;	// User network info

	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------

	void Start () {
		panel.alpha = 0;
	}
	//--------------------------------------

	// Processing GameEvent messages
	public override void OnGameEvent (ClientEvent eName, params object[] args){
		switch(eName){
		case ClientEvent.ChatMuteWindowShow:
			DC_User user = (DC_User)args[0];
			networkInfo = user.networkInfo;
			Show();
			break;
		case ClientEvent.ChatMuteWindowHide:
			Hide();
			break;
		}
	}
	//--------------------------------------
	
	// show
	public void Show(){
		panel.GetComponent<TweenAlpha>().PlayForward();
        GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
        avatar.mainTexture = networkInfo.avatar;
	}
	//--------------------------------------
	
	// hide
	public void Hide(){
        GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	//--------------------------------------

	public void Yes()
	{
		// The reason sent is labelMessage's current text, and the user is identified by id string
		// and network type.
		Request.ChatMute(networkInfo.id.ToString(), networkInfo.networktype, labelMessage.text);
		Hide();
	}
	//--------------------------------------

	public void No()
	{
		Hide();
	}
	//--------------------------------------
}
