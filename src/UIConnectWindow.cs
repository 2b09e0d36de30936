/*
 * Blocking connection-error window: ServerConnectFail opens it with a reconnect button, and
 * ServerConnected closes it. Reconnect asks the server to reconnect and locks the button for 10
 * seconds. FixedUpdate counts that lockout down while the window is shown and then restores the
 * button. The static shown flag is readable from any class.
 */
using UnityEngine;

public class UIConnectWindow : GameEvent
{
	public static bool shown { get; private set; }
	
	public UIPanel panel;			// main container panel
	public UIPanel panelFader;		// fader
	
	public UILabel labelTitle;
	public UILabel labelMessage;
	
	public GameObject buttonReconnect;
	public UILabel labelConnecting;
	
	// Use this for initialization
	void Start ()
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ServerConnectFail:
			Show();
			break;
		case ClientEvent.ServerConnected:
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		if (shown)
			return;
		
		shown = true;
		
		panelFader.GetComponent<TweenAlpha>().PlayForward();
		
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		if (buttonReconnect != null)
		{
			buttonReconnect.SetActive(true);
		}
		if (labelConnecting != null)
		{
			labelConnecting.gameObject.SetActive(false);
		}
	}
	
	public void Hide()
	{
		shown = false;
		// Zeroing the lockout lets the first Reconnect press after the next failure go through at
		// once.
		mReconnectTimeout = 0.0f;
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
		
		panelFader.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	private float mReconnectTimeout = 0.0f;
	
	public void Reconnect()
	{
		if (mReconnectTimeout > 0.0f)
			return;
		
		Debug.Log("Reconnect button pressed");
		
		if (buttonReconnect != null)
		{
			buttonReconnect.SetActive(false);
		}
		if (labelConnecting != null)
		{
			labelConnecting.gameObject.SetActive(true);
		}
		
		
		Debug.Log("Calling Server.Connect");
		Request.server.Reconnect();
		
		// Presses during the lockout are ignored. With the default 0.02 s fixed step it lasts 500
		// FixedUpdate calls; if no ServerConnected arrives by then, the button comes back.
		mReconnectTimeout = 10.0f;
	}
	
	void FixedUpdate()
	{
		if (shown && mReconnectTimeout > 0.0f)
		{
			mReconnectTimeout -= Time.fixedDeltaTime;
			if (mReconnectTimeout <= 0.0f)
			{
				if (buttonReconnect != null)
				{
					buttonReconnect.SetActive(true);
				}
				if (labelConnecting != null)
				{
					labelConnecting.gameObject.SetActive(false);
				}
			}
		}
	}
}
