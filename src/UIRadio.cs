/*
 * Slides the radio panel in or out on RadioShow and RadioHide events and keeps a static show flag.
 * Show passes its own Hide along with the FaderShow event.
 */
using UnityEngine;
using System;

using CyroNor;

public class UIRadio : GameEvent
{
	public static bool show = false;
	
	public UIPanel panel;
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{		
		switch (eName)
		{
		case ClientEvent.RadioShow :
			Show();
			break;
		case ClientEvent.RadioHide :
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		show = true;
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, (Action)(Hide));
	}
	
	public void Hide()
	{
		show = false;
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
}
