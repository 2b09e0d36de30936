/*
 * Drives a three-reel slot machine screen from server replies. A gamble-get reply sets the
 * countdown that decides whether the second lever is free or paid. A roll reply puts its prizes in
 * a queue; ParsePrize takes them one at a time and SetSlots shows each on the reels. The wait flag
 * blocks both levers from the pull until NextRoll finds the queue empty. In between, EndRoll
 * either opens the win dialog or moves straight to the next prize, and closing that dialog comes
 * back here as LotteryNextRoll.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class UILottery : GameEvent
{
	/// <summary>
	/// Server item ids that SetSlots maps to reel icons and prize texts; the win window and the
	/// winners list check the same three ids.
	/// </summary>
	private const int NITRO_ITEM_ID = 361;
	private const int FUEL_ITEM_ID  = 363;
	private const int COFFE_ITEM_ID = 364;

	/// <summary>
	/// Sprite names stored in lotteryWin.iconName, which the win dialog shows as its prize icon.
	/// </summary>
	private const string ICON_NITRO = "Nitro";
	private const string ICON_FUEL = "Fuel";
	private const string ICON_COFFEE = "Coffee";
	private const string ICON_CROWBAR = "Crowbar";
	private const string ICON_EUR = "EUR";
	private const string ICON_RUR = "RUR";
	private const string ICON_REPUTATION = "Reputation";
	private const string ICON_PRM = "PRM";
	private const string ICON_SLOT = "Slot";
	private const string ICON_SPRAY = "Spray";
	private const string ICON_TOOLS = "Tools";

	public	UIPanel 			panel;
	public	UIPanel 			panelHelp;
	public	UISpriteAnimation 	lever1;
	public	UISpriteAnimation 	lever2;
	public	UILabel 			labelLever2;
	public	GameObject 			objTimer;
	public	UILabel 			labelTimer;
	public	UILabel				labelTicker;
	public	UILabel 			labelFreeTurnAvailable;

	public	GameObject			slotsReady;
	public	List<TweenAlpha>	tweenSlots;
	public	List<UISprite> 		spriteSlots;

	/// <summary>
	/// Latest gamble-get reply; UpdateTimer copies its timeLeft into timer.
	/// </summary>
	public	DC_GambleGet		gambleGet;
	/// <summary>
	/// Holds the prizes from the last roll that have not been shown yet; ParsePrize removes them
	/// from the front.
	/// </summary>
	private	DC_GambleRoll		gambleRoll;
	/// <summary>
	/// True while a roll is in progress; both levers set it, and only NextRoll clears it, once no
	/// prizes are left.
	/// </summary>
	private	bool				wait = false;
	private DC_GambleRollPrize	prize;
	private DC_LotteryWin		lotteryWin;
	/// <summary>
	/// Seconds until the free turn; zero means the free turn is available, and Update then stops
	/// counting.
	/// </summary>
	private float				timer;

	public AudioClip			soundLever;
	public AudioClip			soundExhaust;
	public AudioClip 			soundStopSlot;
	public AudioSource 			rollingSlotsAudioSource;

	void Start()
	{	
		if(objTimer != null)
		{
			objTimer.SetActive(false);
		}
		if(labelFreeTurnAvailable != null)
		{
			labelFreeTurnAvailable.gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		if(rollingSlotsAudioSource != null)
		{
			// Re-read each time the screen becomes active, so the rolling sound follows the
			// current global sound setting.
			rollingSlotsAudioSource.enabled = CyroNor.TunerLife.MainApp.sound;
		}
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.SceneSetted:
				// args[0] carries the new garage scene; any scene other than Lottery fades this
				// panel out.
				GarageSceneType sceneType = (GarageSceneType) args[0];
				if(sceneType == GarageSceneType.Lottery)
				{
					Show();
				}
				else
				{
					Hide();
				}
				break;
			case ClientEvent.ResponseGambleGet:
				gambleGet = DataClass.Parse<DC_GambleGet>((CyroNor.ExpandoObject) args[0]);
				UpdateTimer();
				break;
			case ClientEvent.ResponseGambleRoll:
				// Only the first prize is shown now; the rest wait in gambleRoll.prizes until
				// NextRoll asks for them.
				gambleRoll = DataClass.Parse<DC_GambleRoll>((CyroNor.ExpandoObject) args[0]);
				ParsePrize();
				break;
			case ClientEvent.LotteryNextRoll:
				NextRoll();
				break;
		}
	}

	#region Window Show/Hide

	private void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		// Each opening asks for fresh timer data, which returns as ResponseGambleGet and reaches
		// UpdateTimer.
		Request.GambleGet();
		labelTicker.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_WELCOME");
	}

	private void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	#endregion

	void Update ()
	{
		// A zero timer means no countdown is running, so there is nothing to tick.
		if(timer == 0)
			return;

		timer -= Time.deltaTime;
		// When the countdown runs out it is clamped to zero and the server is asked again; the
		// reply's timeLeft then sets the lever state in UpdateTimer.
		if(timer <= 0)
		{
			timer = 0;
			Request.GambleGet();
		}
		// The label is refreshed only while the panel is visible, but the countdown keeps running
		// while it is hidden.
		if(panel.alpha > 0)
			labelTimer.text = Lib.FloatToTime(timer);
	}

	/// <summary>
	/// Paid roll costing one EU, allowed only with a positive EU balance. The balance is lowered
	/// locally right after the request, and PlayerDataChanged lets other displays show the new
	/// value without waiting for the server.
	/// </summary>
	public void Lever1()
	{
		if(wait)
			return;
		if(Player.GetUserInfo().moneyEU <= 0)
			return;
		
		wait = true;
		slotsReady.SetActive(false);
		lever1.ResetToBeginning();
		lever1.enabled = true;

		// This lever always sends 0; Lever2 sends 2 for its free turn and 1 for its paid turn.
		Request.GambleRoll(0);

		Player.GetUserInfo().moneyEU--;
		GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);

		if(soundLever != null && CyroNor.TunerLife.MainApp.sound)
			NGUITools.PlaySound(soundLever);
	}

	public void Lever2()
	{
		if(wait)
			return;

		wait = true;
		slotsReady.SetActive(false);
		lever2.ResetToBeginning();
		lever2.enabled = true;
		// With the countdown at zero the turn is free, so GambleGet is sent as well to fetch the
		// next countdown; otherwise the roll costs 10000 RU, taken locally.
		if(timer == 0)
		{
			Request.GambleRoll(2);
			Request.GambleGet();
		}
		else 
		{
			Request.GambleRoll(1);
			Player.GetUserInfo().moneyRU -= 10000;
			GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
		}

		if(soundLever != null && CyroNor.TunerLife.MainApp.sound)
			NGUITools.PlaySound(soundLever);
	}
	
	/// <summary>
	/// Stops the reel fade tweens, then hands the result to the coroutine.
	/// </summary>
	public void EndRoll()
	{
		foreach (TweenAlpha tween in tweenSlots) 
			tween.enabled = false;

		StartCoroutine(ProcessEndRoll());
	}

	private IEnumerator ProcessEndRoll()
	{
		// A 1.5 second pause lets the stopped reels be seen before the result is acted on.
		yield return new WaitForSeconds(1.5f);

		// An empty price marks a "nothing" prize: no dialog opens, and the next queued prize
		// starts at once. For a queue of [nothing, moneyEU 10], the first pass spins three
		// different icons, then NextRoll shows three icon4 reels and the dialog.
		if(lotteryWin.price != string.Empty)
		{
			Player.SetLotteryWin(lotteryWin);
			GameEventDispatcher.GameEvent(ClientEvent.LotteryDialogShow, lotteryWin, prize);
			labelTicker.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_LAST_PRIZE").Replace("%value%", lotteryWin.price);
		}
		else
		{
			NextRoll();
		}
	}

	public void NextRoll()
	{
		// An empty queue ends the roll: the levers unlock, the ready marker returns and the reel
		// tweens are reset.
		if(gambleRoll.prizes.Count == 0)
		{
			wait = false;
			slotsReady.SetActive(true);
			foreach (TweenAlpha tween in tweenSlots) 
				tween.ResetToBeginning();
		}
		else 
		{
			ParsePrize();
		}
	}

	private void ParsePrize()
	{
		if((gambleRoll.prizes == null) || (gambleRoll.prizes.Count == 0))
				return;

		// Prizes are consumed first in, first out.
		prize = gambleRoll.prizes[0];
		gambleRoll.prizes.Remove(prize);

		// A prize that enters the winners list triggers a gamble-get, and UIWinnersWindow also
		// picks up that reply.
		if(prize.addToWinners)
		{
			Request.GambleGet();
		}

		SetSlots(prize);
	}

	/// <summary>
	/// Builds the lotteryWin record and picks the reel icons. A "nothing" prize gets three
	/// different icons; a win gets three equal icons when allSlots is true, or two equal and one
	/// different otherwise.
	/// </summary>
	private void SetSlots(DC_GambleRollPrize prize)
	{
		lotteryWin = new DC_LotteryWin();
		int[] iconID = new int[3];
		switch (prize.type)
		{
		case "nothing": 
			lotteryWin.price = string.Empty; 
			iconID = GetIcons(0); 
			break;
		default:
			// The analytics label is "slotmachine superprize" for "car" and "slotmachine prize"
			// for every other winning type.
			if(!string.IsNullOrEmpty(prize.type) && (prize.type.IndexOf("nothing") < 0))
				CyroNor.Analytics.GATracker.TrackEvent("Social", "Boast offer", (prize.type == "car")?"slotmachine superprize":"slotmachine prize", 0);
			switch (prize.type) 
			{
			case "item":
				switch (prize.id) 
				{
				case NITRO_ITEM_ID: 
					lotteryWin.iconName = ICON_NITRO; 
					lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_NITRO"); 
					iconID = GetIcons(11 , true); 
					break;
				case FUEL_ITEM_ID:
					lotteryWin.iconName = ICON_FUEL; 
					lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_FUEL"); 
					iconID = GetIcons(11); 
					break;
				case COFFE_ITEM_ID:
					lotteryWin.iconName = ICON_COFFEE; 
					lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_COFFEE"); 
					iconID = GetIcons(9, true); 
					break;
				}
				// Item, garage slot and car prizes refresh user info from the server; currency and
				// reputation prizes are carried in the addMoney and addReputation fields instead.
				Request.GetUserInfo();
				break;
			case "reputation": 
				lotteryWin.iconName = ICON_REPUTATION; 
				lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_REPUTATION").Replace("%value%", prize.amount.ToString()); 
				lotteryWin.addReputation = prize.amount;
				iconID = GetIcons(9);
				break;
			case "garageSlot": 
				lotteryWin.iconName = ICON_SLOT; 
				lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_GARAGESLOT"); 
				iconID = GetIcons(4);
				Request.GetUserInfo();
				break;
			case "moneyRU": 
				lotteryWin.iconName = ICON_RUR; 
				lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_RUR").Replace("%value%", prize.amount.ToString()); 
				lotteryWin.addMoneyRU = prize.amount;
				// Amounts other than 20000 and 100000 leave iconID as the all-zero array from its
				// declaration, so every reel shows icon0.
				switch (prize.amount) 
				{
				case 20000: 
					iconID = GetIcons(6); 
					break;
				case 100000: 
					iconID = GetIcons(6 , true); 
					break;
				}
				break;
			case "moneyEU": 
				lotteryWin.iconName = ICON_EUR; 
				lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_EUR").Replace("%value%", prize.amount.ToString()); 
				lotteryWin.addMoneyEU = prize.amount;
				switch (prize.amount) 
				{
				case 2: 
					iconID = GetIcons(8); 
					break;
				case 10:
					iconID = GetIcons(4, true); 
					break;
				case 100:
					iconID = GetIcons(8 , true); 
					break;
				case 200:
					iconID = GetIcons(2); 
					break;
				}
				break;
			case "car": 
				lotteryWin.iconName = ICON_TOOLS; 
				lotteryWin.price = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_PRIZE_CAR"); 
				iconID = GetIcons(2 , true);
				Request.GetUserInfo();
				break;
			}
			break;
		}
		// Reel sprites are named "icon" plus the number, so the range runs from icon1 to icon12
		// for picks made by GetIcons.
		for (int n = 0; n < 3; n++) 
		{
			UISprite sprite = spriteSlots[n];
			sprite.spriteName = "icon" + iconID[n];
		}
		foreach (TweenAlpha tween in tweenSlots) 
		{
			tween.ResetToBeginning();
			tween.enabled = true;
			tween.PlayForward();
		}
	}
	
	/// <summary>
	/// Icon numbers run from 1 to 12; max+1 is passed because the integer Random.Range excludes its
	/// upper bound. Zero asks for three pairwise different icons, retried until none match. Any
	/// other value fills all three reels with it; without allSlots, one random reel is re-rolled
	/// until it differs. For example, GetIcons(9) might give 9, 3, 9.
	/// </summary>
	private int[] GetIcons(int iconID, bool allSlots = false)
	{
		int min = 1;
		int max = 12;

		int[] ret = new int[3];
		if(iconID == 0)
		{
			do
			{
				ret[0] = Random.Range(min, max+1);
				ret[1] = Random.Range(min, max+1);
				ret[2] = Random.Range(min, max+1);
			}
			while((ret[0] == ret[1]) || (ret[0] == ret[2]) || (ret[1] == ret[2]));
		}
		else
		{
			ret[0] = iconID;
			ret[1] = iconID;
			ret[2] = iconID;
			if(!allSlots)
			{
				// Picks reel 0, 1 or 2.
				int winSlot = Random.Range(0, 3);
				do
				{
					ret[winSlot] = Random.Range(min, max+1);
				}
				while(ret[winSlot] == iconID);
			}
		}
		
		return ret;
	}

	#region Help

	public void HelpShow()
	{
		panelHelp.GetComponent<TweenAlpha>().PlayForward();
		// The fader receives HelpHide as its callback, so clicking the dimmed background closes
		// the help panel.
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, new System.Action(HelpHide));
	}

	public void HelpHide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panelHelp.GetComponent<TweenAlpha>().PlayReverse();
	}

	#endregion

	private void UpdateTimer()
	{
		// A timeLeft of 0 marks the free turn: the countdown is hidden and lever two shows the
		// free label. Any other value shows the countdown and the RUR cost label.
		timer = gambleGet.timeLeft;
		if(gambleGet.timeLeft == 0)
		{
			objTimer.SetActive(false);
			labelLever2.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_LEVER_FREE");
			if(labelFreeTurnAvailable != null)
			{
				labelFreeTurnAvailable.gameObject.SetActive(true);
			}
		}
		else
		{
			objTimer.SetActive(true);
			labelLever2.text = CyroNor.Utils.LocaleManager.GetString("SLOTMACHINE_LEVER_RUR");
			if(labelFreeTurnAvailable != null)
			{
				labelFreeTurnAvailable.gameObject.SetActive(false);
			}
		}
	}
	
	public void PlayStopSlotSound()
	{
		if(soundStopSlot != null && CyroNor.TunerLife.MainApp.sound)
			NGUITools.PlaySound(soundStopSlot);
	}
}
