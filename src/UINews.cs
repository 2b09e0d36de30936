/*
 * Paged news window built from the Player's calendar, one page per entry except a few skipped
 * types. A SpringPanel scrolls to the selected page. It opens by itself once per run after the
 * loader fades, or on request. When opened from the PDA it skips the backgrounds and the fader.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINews : GameEvent
{
	/// <summary>
	/// Static, so it is shared by all instances and stays true for the rest of the run after the
	/// first Show gets past the account-window check.
	/// </summary>
	private static bool shown = false;
	public	UIPanel 			panel;
	
	public	UINewsItem 			prefItem;
	public	Transform 			rootList;
	public	UIButton 			buttonPrev;
	public	UIButton 			buttonNext;
	public	GameObject 			bg1;
	public	GameObject 			bg2;
	public	UINewsItem			blankItem;

	private	DC_Calendar			calendar;
	private	SpringPanel			springPanel;
	private	List<UINewsItem>	items;
	private	int					index;
	private bool				inPDA;
	private bool				mRepositionNeeded = false;

	void Start()
	{
		// The SpringPanel sits on rootList's parent and is what SetPage moves.
		springPanel = rootList.parent.GetComponent<SpringPanel>();
		prefItem.gameObject.SetActive(false);
		Hide();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.LoaderFadeHide:
				// Opens automatically only once, and only when the user was found.
				if(!shown && !Response.userNotFound)
				{
					inPDA = false;
					Show();
				}
				break;
			case ClientEvent.WindowNewsShow:
				// Any argument at all marks the call as coming from the PDA; no arguments means
				// standalone.
				inPDA = (args != null) && (args.Length > 0);
				Show();
				break;
			case ClientEvent.WindowNewsHide:
				inPDA = (args != null) && (args.Length > 0);
				Hide();
				break;
			case ClientEvent.WindowNewsItemSet:
				index = ((UINewsItem)args[0]).index;
				SetPage();
				break;
		}
	}

	#region Window Show/Hide

	public void Show()
	{
		CyroNor.TunerLife.UIChooseAccountWindow chooseBox = FindObjectOfType(typeof(CyroNor.TunerLife.UIChooseAccountWindow)) as CyroNor.TunerLife.UIChooseAccountWindow;
		// While an account chooser exists, Show does nothing and shown stays false, so a later
		// LoaderFadeHide tries again.
		if(chooseBox != null)
		{
			return;
		}
		shown = true;
		bg1.SetActive(!inPDA);
		bg2.SetActive(!inPDA);

		calendar = FindObjectOfType<Player>().calendar;
		if(!inPDA)
		{
			// Outside the PDA an empty calendar stops here with the panel hidden; shown is already
			// true, so no automatic retry follows.
			if((calendar.list == null) || (calendar.list.Count == 0))
				return;
		}

		Lib.RemoveObjects(rootList);
		items = new List<UINewsItem>();
		index = 0;
		// In the PDA a calendar with no list gives no pages, and the blank item below.
		foreach (DC_GlobalInfo info in calendar.list ?? new List<DC_GlobalInfo>()) 
		{
			// These calendar entry types never become pages.
			if((info.type == "action.simple") ||
			   (info.type == "customize.buyRPM") || 
			   (info.type == "customize.buyMoment") ||
			   (info.type == "race.competition") ||
			   (info.type == "rent.car"))
				continue;

			UINewsItem item = Lib.AddObject<UINewsItem>(prefItem, rootList, true);
			// index doubles as the page counter while building, then returns to zero for the first
			// page.
			item.index = index;
			item.SetData(info);
			item.mGrid = rootList.GetComponent<UIGrid>();
			items.Add(item);
			index++;
		}

		// In the PDA, a calendar with no usable entries gets the blank item as its only page.
		if((index == 0) && inPDA)
		{
			if(blankItem != null)
			{
				UINewsItem blankInst = Lib.AddObject<UINewsItem>(blankItem, rootList, true);
				blankInst.index = index;
				blankInst.mGrid = rootList.GetComponent<UIGrid>();
				items.Add(blankInst);
			}
		}
		
		index = 0;
		SetPage();

		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		if(!inPDA)
		{
			// The fader gets Hide as its callback, so clicking outside closes the standalone
			// window.
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow, new System.Action(Hide));
		}
	}
	
	public void Hide()
	{
		if(!inPDA)
		{
			GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		}
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	#endregion
	
	public void Prev()
	{
		// Prev and Next clamp to the first and last page. With no items, Next sets index to -1,
		// and SetPage then ignores it.
		index--;
		if(index < 0)
			index = 0;
		SetPage();
	}
	
	public void Next()
	{
		index++;
		if(index > (items.Count - 1))
			index = items.Count - 1;
		SetPage();
	}

	private void SetPage()
	{
		if(index < 0 || items.Count <= index)
		{
			return;
		}
		
		Vector3 pos = springPanel.target;
		// The target x is the negative of the item's local x, which brings that page to the panel
		// origin; an item at x = 600 gives a target of -600.
		pos.x = -items[index].transform.localPosition.x;
		springPanel.target = pos;
		springPanel.enabled = true;
		// Prev is disabled on the first page, and Next on the last.
		buttonPrev.enabled = !(index == 0);
		buttonNext.enabled = (index < items.Count - 1);

	}
}
