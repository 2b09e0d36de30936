/*
 * Popup that offers to unlock a shop car for euros. The CarShopWindowUnlockShow event stores the
 * car and plays the open tweens, and Unlock sends the shop request and then closes. The hide event
 * only reverses the tweens and drops the fader.
 */
using UnityEngine;

public class UICarShopWindowUnlock : GameEvent
{
	public UIPanel panel;
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelPrice;
	
	DC_ShopCar car;
	
	// Use this for initialization
	void Start ()
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.CarShopWindowUnlockShow:
			// args[0] must be a DC_ShopCar; a null car makes Show do nothing.
			car = (DC_ShopCar)args[0];
			Show();
			break;
		case ClientEvent.CarShopWindowUnlockHide:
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
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow); // fader behind windows
		
		labelTitle.text = car.name;
		labelMessage.text = CyroNor.Utils.LocaleManager.GetString("MSG_CAR_UNLOCK_NOTE");
		
		// With shopUnlockMoneyEU 500 this yields "[01bdfe]500 EUR", the prefix being NGUI color
		// markup.
		labelPrice.text = "[01bdfe]" + car.attrs.shopUnlockMoneyEU + " EUR";
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Unlock()
	{
		Request.ShopUnlock(car.itemid);
		
		Hide();
	}
}
