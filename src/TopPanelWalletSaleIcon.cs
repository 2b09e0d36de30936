using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Top-panel sale badge with a countdown, shown to players who have never paid or while the wallet
/// sale calendar event is active.
/// </summary>
public class TopPanelWalletSaleIcon : GameEvent
{
	public GameObject flag;
	public UILabel labelTimer;
	
	/// <summary>
	/// Countdown length in seconds; the field is decremented in place, so a second Init continues
	/// from what is left instead of restarting.
	/// </summary>
	public int seconds = 5 * 60;
	
	private void Start()
	{
		Init();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ResponseCalendarEvents:
			Init();
			break;
		}
	}
	
	private void Init()
	{
		// Init runs on Start and again on every calendar response: the running countdown stops, and
		// one goes on from what is left while the badge shows.
		StopAllCoroutines();
		if (!Response.userLogin.hasPayed || Player.instance.calendar.WalletSale)
		{
			if (flag != null)
				flag.SetActive(true);
			
			if (labelTimer != null)
			{
				labelTimer.text = TimeToString(seconds);
				StartCoroutine(TimerCoroutine());
			}
		}
		else
		{
			if (flag != null)
				flag.SetActive(false);
			
			if (labelTimer != null)
				labelTimer.text = string.Empty;
		}
	}
	
	private IEnumerator TimerCoroutine()
	{
		while (seconds > 0)
		{
			yield return new WaitForSeconds(1.0f);
			labelTimer.text = TimeToString(--seconds);
		}
		labelTimer.text = "SALE";
	}
	
	private string TimeToString(int seconds)
	{
		int minutes = seconds / 60;
		int secs = seconds % 60;
		// Formats seconds as mm:ss, for example 125 gives "02:05".
		return minutes.ToString("d2") + ":" + secs.ToString("d2");
	}
}
