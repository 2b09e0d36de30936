/*
 * Handles bet choice and race launch for two panels: one challenges a chosen user, the other
 * starts a race with no set opponent. When shown, both panels build the same eight-entry bet list
 * and hand it to UIRaceBetList. That list makes one row per bet, slides its clip region open or
 * shut each frame, and announces the first bet as the default. Rows fill a slider from the race
 * count reply, and a tapped row announces its bet and closes the list. Each panel's show flag
 * keeps a hidden panel from taking the bet. A race button writes the race settings into Global and
 * then loads or restarts the race scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;

/// <summary>
/// One stake on offer, with its label, amount, currency code and text colour. In the lists built
/// here, currency 2 is the free entry, 1 is formatted as EUR and 0 as RUR.
/// </summary>
public class DC_BetItem
{
    public string name;
    public int bet;
	public int betCurrency;
    public float rate;
    public Color color;
    
	public DC_BetItem(string name, int betCurrency, int bet, Color color)
    {
        this.name = name;
        this.betCurrency = betCurrency;
        this.bet = bet;
        this.color = color;
    }
}

public class UIRaceBetList : GameEvent
{
	public Color colorRUR;
	public Color colorEUR;
	
	public UIRaceBetListItem prefItem;
	public Transform rootItems;
	
	private bool show;
	private UIPanel panel;
	
	/// <summary>
	/// Clip region y targets: the list slides toward endPositionList while shown and back to
	/// startPositionList while hidden.
	/// </summary>
	public int startPositionList = 200;
	public int endPositionList = -120;
	
	void Start()
	{
		prefItem.gameObject.SetActive(false);
		panel = GetComponent<UIPanel>();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{	
		switch (eName)
		{
		case ClientEvent.RaceBetListShow :
			Show();
			break;
		case ClientEvent.RaceBetListHide :
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		show = true;
		// Asks for race counts; each row fills its slider from the ResponseRaceGetCount reply.
		Request.RaceGetCount();
	}
	public void Hide()
	{
		show = false;
	}
	public void Switch()
	{
		if (show)
			Hide();
		else
			Show();
	}

	
	public void SetData(List<DC_BetItem> list)
	{
		Lib.RemoveObjects(rootItems);
		foreach(DC_BetItem item in list)
		{
			UIRaceBetListItem row = Lib.AddObject<UIRaceBetListItem>(prefItem, rootItems, true);
			row.SetData(item);
		}
		rootItems.GetComponent<UIGrid>().Reposition();

        // Rebuilding the list also selects its first entry, the free bet in both callers, so a
        // panel has a bet before the player picks one.
        GameEventDispatcher.GameEvent(ClientEvent.RaceSelectBet, list[0]);
	}

	
	void Update()
	{
		if (panel == null)
			return;
		
		Vector4 region = panel.baseClipRegion;
		
		// Mathf.Lerp clamps its factor to one, so each frame moves y part of the way. At 60 frames
		// per second the factor is about 0.167, which takes y from 200 toward -120 to about 146.7
		// in one frame.
		if (show)
			region.y = Mathf.Lerp(region.y, endPositionList, Time.deltaTime * 10);
		else
			region.y = Mathf.Lerp(region.y, startPositionList, Time.deltaTime * 10);

		panel.baseClipRegion = region;
	}
}

public class UIRaceBetListItem : GameEvent
{
	public UILabel labelName;
	public UISlider sliderRate;

	public DC_BetItem data;
	
	ExpandoObject list;
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ResponseRaceGetCount :
			// Rows not yet given a bet ignore the reply.
			if (data == null)
				break;
			ExpandoObject res = (ExpandoObject)args[0];
			// This list maps a bet amount, written as a string, to a count.
			list = (ExpandoObject)res["list"];
			int count = GetRate(data.bet.ToString());
			// Five races fill the slider; three give 0.6, and a bet missing from the reply gives
			// 0.
			sliderRate.value = count / 5.0f;
			break;
		}
	}
	
	int GetRate(string bet)
	{
		if (list == null || !list.HasMember(bet))
			return 0;
		
		return (int)list[bet];
	}
	
	public void SetData(DC_BetItem data)
	{
		this.data = data;
		
		labelName.text = data.name;
		labelName.color = data.color;
		sliderRate.value = 0;
	}
	
	public void Select()
	{
        GameEventDispatcher.GameEvent(ClientEvent.RaceSelectBet, data);
		GameEventDispatcher.GameEvent(ClientEvent.RaceBetListHide);
    }
}

public class UIRaceChallenge : GameEvent
{
	public UIPanel panel;
    public UILabel labelBetName;
    public UIRaceBetList raceBetList;
	public DC_User user;
	
	private DC_BetItem curBet;
	
	void Start()
	{
		Hide();
	}

	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{		
		switch (eName)
		{
		case ClientEvent.RaceChallenge :
            user = (DC_User)args[0];
			Show();
			break;

		case ClientEvent.RaceSelectBet :
			RaceSelectBet((DC_BetItem)args[0]);
			break;
		}
	}
	
	/// <summary>
	/// Set in Show before the bet list is built, so the default bet from SetData reaches this panel
	/// and not the hidden one.
	/// </summary>
	private bool show;
	public void Show()
	{
		show = true;
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
        
        List<DC_BetItem> bets = new List<DC_BetItem>();
        int bet = 0;
        // The free entry carries amount zero and currency 2.
        bets.Add(new DC_BetItem(LocaleManager.GetString("BET_WIN_BET_FREE"), 2, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_1");
        bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_2");
        bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_2");
        bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_3");
        bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_3");
		bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_4");
		bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_4");
		bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
		
		raceBetList.SetData(bets);
	}
	
	public void Hide()
	{
		show = false;
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
	
	public void ClickList()
	{
		raceBetList.Switch();
	}

	public void Race402()
	{
		RaceChallenge(0);
	}
	
	public void Race1600()
	{
		RaceChallenge(1);
	}
	
	private void RaceSelectBet(DC_BetItem data)
	{
		// Both panels hear RaceSelectBet; this check leaves the hidden panel's bet untouched.
		if (!show)
			return;
		
		curBet = data;
		labelBetName.text = data.name;
		labelBetName.color = data.color;		
	}
	
	/// <summary>
	/// Race type 0 is the short race and 1 the long one, as race_distance_long shows. The challenge
	/// target and stake go into Global before the panel hides.
	/// </summary>
	void RaceChallenge (int raceType)
	{
		DC_RaceChallenge data = new DC_RaceChallenge();
		data.raceType = raceType;
		data.networkid = user.networkInfo.id.ToString();        
		data.bet = curBet.bet;
        data.betCurrency = curBet.betCurrency;

		Global.challenge_user_network_id = user.networkInfo.id.ToString();
		Global.challenge_user_network_type = user.networkInfo.networktype;

        Global.race_distance_long = (raceType == 1);
        Global.Server.Race.championship_challenge = false;
        Global.race_bet = data.bet;
        // Only currency 1 counts as a euro bet; the free entry and RUR bets both leave
        // race_bet_eur false.
        Global.race_bet_eur = data.betCurrency == 1;
        Global.Server.Race.Active = true;
		
		Hide();
		
		// If the race scene is already loaded, the running race restarts with the new settings
		// instead of reloading the scene.
		if (SceneLoader.loadedSceneName == "Race")
		{
			RaceScript race = FindObjectOfType<RaceScript>();
			if (race != null)
				race.RestartRace();
		}
		else
			SceneLoader.Load("Race");
	}
}

public class UIRaceSelector : GameEvent
{
	public UIPanel panel;
    public UILabel labelBetName;
    public UIRaceBetList raceBetList;
	public UIButton 	buttonMap;
	
	private DC_BetItem curBet;
	
	void Start()
	{
		buttonMap.isEnabled = false;
		Hide();
	}

	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		
		switch (eName)
		{
		case ClientEvent.RaceSelector :
			Show();
			break;
		case ClientEvent.RaceSelectBet :
			RaceSelectBet((DC_BetItem)args[0]);
			break;
		}
	}
	
	private bool show;
	public void Show()
	{
		show = true;
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
        
        List<DC_BetItem> bets = new List<DC_BetItem>();
        int bet = 0;
        bets.Add(new DC_BetItem(LocaleManager.GetString("BET_WIN_BET_FREE"), 2, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_1");
        bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_2");
        bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_2");
        bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_3");
        bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_3");
		bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
        bet = LocaleManager.GetInt("BET_WIN_BET_RUR_4");
		bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, raceBetList.colorRUR));

        bet = LocaleManager.GetInt("BET_WIN_BET_EUR_4");
		bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, raceBetList.colorEUR));
		
		raceBetList.SetData(bets);
    }
	
	public void Hide()
	{
		show = false;
		
		// Unlike the challenge panel, hiding this one also closes the bet list.
		GameEventDispatcher.GameEvent(ClientEvent.RaceBetListHide);
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
	
	public void ClickList()
	{
		raceBetList.Switch();
	}
	
	public void Race402()
	{
		RaceStart(0);
	}
	
	private void RaceSelectBet(DC_BetItem data)
	{
		if (!show)
			return;
		
		curBet = data;
		labelBetName.text = data.name;
		labelBetName.color = data.color;		
	}
	
	public void Race1600()
	{
		RaceStart(1);
	}
	
	void RaceStart (int raceType)
	{
        // Clears any opponent left by an earlier challenge.
        Global.challenge_user_network_id = string.Empty;

        Global.race_distance_long = (raceType == 1);
        Global.Server.Race.championship_challenge = false;
        Global.race_bet = curBet.bet;
        Global.race_bet_eur = curBet.betCurrency == 1;
        Global.Server.Race.Active = true;

        Hide();
		
		SceneLoader.Load("Race");
	}
}
