/*
 * Fades a panel in on FaderShow and out on FaderHide, and keeps the callbacks that callers pass
 * in. PanelOff, once the fader is no longer shown, turns the panel off and calls Close, which runs
 * the callbacks and clears them. Both do nothing unless click-to-close is on.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIFaderClose : GameEvent
{
	public static bool transparent = false;

	public UIPanel panel;
	public UISprite sprite;

	private bool shown = false;
	private bool click_to_close = false;

	private List<System.Action> callBacks;

	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.FaderShow :
				
				if(callBacks == null)
				{
					callBacks = new List<System.Action>();
				}

				// A bool argument sets click-to-close, and the last one wins; any other argument
				// must be a System.Action, or the cast throws.
				bool ctc = true;

				if(args != null && args.Length > 0) 
				{
					foreach(System.Object arg in args)
					{
						if(arg is bool)
						{
							ctc = (bool)arg;
						}
						else
						{
							callBacks.Add((System.Action)arg);
						}
					}
				}

				// Callbacks build up across shows until Close clears them, and with none queued
				// the fader cannot be closed by a click.
				if(callBacks.Count < 1) // клозы не подошли с ошибкой лямбда
				{
					ctc = false;
				}

				Show(ctc);
				
				break;

			case ClientEvent.FaderHide :

				Hide();

				break;
		}
	}

	public void Show(bool click_to_close = true)
	{
		shown = true;
		this.click_to_close = click_to_close;
		sprite.enabled = !transparent;
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
	}
	public void Hide()
	{
		shown = false;
		// The transparent flag lasts for one showing only and is reset here.
		transparent = false;
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void PanelOff()
	{
		if(click_to_close == false) return;
		
		if(!shown)
		{
			panel.gameObject.SetActive(false);

			Close();
		}
	}

	public void Close()
	{
		if(click_to_close == false) return;
		
		if(callBacks == null || callBacks.Count < 1) return;
		
		foreach(System.Action callBack in callBacks)
		{
			callBack.Invoke();
		}
			
		callBacks.Clear();
	}
}
