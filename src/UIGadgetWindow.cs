/*
 * Gadget purchase popup: WindowGadgetShow stores a DC_ShopGadget and fills in its name, note,
 * price and icon. Buy sends a shop purchase request by item id and closes. Hiding also drops the
 * shared fader through FaderHide.
 */
using UnityEngine;

public class UIGadgetWindow : GameEvent
{
	public UIPanel panel;
	
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelPrice;
	public UITexture icon;
	
	DC_ShopGadget data;
	
	// Use this for initialization
	void Start ()
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.WindowGadgetShow:
			data = (DC_ShopGadget)args[0];
			Show();
			break;
		case ClientEvent.WindowGadgetHide:
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false); // fader behind windows
		
		labelTitle.text = data.name;
		labelMessage.text = data.note;
		
		// Only prices containing the localized euro string get the NGUI color prefix.
		labelPrice.text = TextUtil.GetPrice(data.attrs);
		if (!string.IsNullOrEmpty(labelPrice.text) && labelPrice.text.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
		{
			labelPrice.text = "[01bdfe]" + labelPrice.text;
		}
		
		// Icons are looked up by the gadget's stringID under Resources/Icons/Gadgets; a missing
		// asset leaves the icon empty.
		icon.mainTexture = Resources.Load<Texture2D>("Icons/Gadgets/" + data.stringID);
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Buy()
	{
		Request.ShopBuy(data.itemid);
		
		Hide();
	}
}
