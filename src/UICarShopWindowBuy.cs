/*
 * Shows a purchase confirmation for the car passed with CarShopWindowBuyShow. The panel fades and
 * scales in, the fader is raised, and the name, note and price are filled from the car. Buy sends
 * the shop request for that car and then hides the window by lowering the fader and reversing both
 * tweens.
 */
using UnityEngine;

public class UICarShopWindowBuy : GameEvent
{
	public UIPanel panel;
	
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelPrice;
	
	/// <summary>
	/// Set by each CarShopWindowBuyShow event and read by Show and Buy; a null car makes Show
	/// return without opening anything.
	/// </summary>
	private DC_ShopCar car;
	
	private void Start()
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.CarShopWindowBuyShow:
			car = (DC_ShopCar)args[0];
			Show();
			break;
		case ClientEvent.CarShopWindowBuyHide:
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		if (car == null)
			return;
		
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
		
		labelTitle.text = car.name;
		labelMessage.text = car.note;
		labelPrice.text = TextUtil.GetPrice(car.attrs);
		// When the formatted price contains the localized EUR money name, a color tag is put in
		// front so that price shows tinted.
		if (!string.IsNullOrEmpty(labelPrice.text) && labelPrice.text.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
		{
			labelPrice.text = "[01bdfe]" + labelPrice.text; // голубой цвета неба
		}
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Buy()
	{
		Request.ShopBuyCar(car);
		Hide();
	}
}
