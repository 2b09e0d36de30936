/*
 * Shows the daily money bonus panel at most once per login, using data left in the static
 * userDailyMoney. Show runs on the main garage scene or on a daily money response, and a login
 * resets the once-only flag. If Show comes before Start, it is put off through mNeedToShow and
 * replayed after Start has hidden the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDailyBonus : GameEvent
{
	public UIPanel panel;
	public UILabel labelMessage;
	public UILabel labelBonus;
	public List<UIDailyBonusItem> days;
	
	public static DC_UserDailyMoney userDailyMoney = null;
	
	private static bool mPerformed = false;
	private bool mInitialized = false,
				 mNeedToShow = false;

	private void Start()
	{
		Hide();
		mInitialized = true;
		if(mNeedToShow)
		{
			Show();
		}
	}

	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.ResponseUserLogin :
				mPerformed = false;
				break;
			
			case ClientEvent.SceneSetted :
				GarageSceneType garage_scene = (GarageSceneType)(int)args[0];
				if(garage_scene != GarageSceneType.Main)
					break;
				Show();
				break;
					

			case ClientEvent.ResponseDailyMoney :
				Show();
				break;
		}
	}

	public void Show()
	{
		if(mPerformed || userDailyMoney == null || CyroNor.TunerLife.Global.Server.Pers.JustRegistered)
		{
			userDailyMoney = null;
			// A bonus shown at this login stays open until it is closed.
			if(!mPerformed)
				Hide();
			return;
		}		
		
		// This returns before the data is used up, so Start can still show it.
		if(!mInitialized)
		{
			mNeedToShow = true;
			return;
		}
		mNeedToShow = false;
		
		mPerformed = true;
		
		foreach(UIDailyBonusItem item in days)
		{
			item.SetData(userDailyMoney);
		}
		
		// The amount is shown in the amountRU price format when it is positive, and otherwise as
		// amountEU in euro format.
		if(userDailyMoney.amountRU > 0)
		{
			labelBonus.text = TextUtil.GetPriceInt((int)userDailyMoney.amountRU);
		}
		else
		{
			labelBonus.text = TextUtil.GetPriceEUR((int)userDailyMoney.amountEU);
		}
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();

		// With the data cleared, a later Show without a new response falls into the early return.
		userDailyMoney = null;
	}

	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void Remove()
	{
		Destroy(gameObject, 2.0f);
	}
}
