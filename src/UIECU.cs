/*
 * Drives the ECU chip panel for the current car. UpdateECU caches the car and recomputes the
 * torque bars, the price and the button states whenever player data or the current car changes.
 * Chip and Revert only open confirmation dialogs through WindowDialogShow. The buy or reset
 * request is sent from the dialog's Yes callback. While Player.curFriend is set, the apply, revert
 * and price controls are hidden.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class UIECU : GameEvent {
	public UIButton buttonApply;
	public UIButton buttonRevert;
	public UISprite bar1;
	public UISprite bar2;
	public UILabel labelPrice;
	public Texture dialogIcon;
    public Transform rootSaleIcon;
	
	private DC_CarData car;
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
            case ClientEvent.PlayerDataChanged:
			case ClientEvent.CarCurrentUpdated:
				UpdateECU();
				break;
		}
	}
	
	public void UpdateECU()
	{
		car = Player.instance.currentCar;
        
        labelPrice.text = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_PRICE");
		// The bonus is a percentage of the base moment: base 300 with bonus 10 gives 300 +
		// 0.01*10*300 = 330.
		float momentCurrent = car.momentBase + 0.01f * car.momentBonus * car.momentBase;
		// Both bars share the range from momentModel to momentAbsoluteMax. With model 300 and
		// absolute max 400, a current 330 fills 0.3, and a momentMax of 360 fills bar2 to 0.6.
		bar1.fillAmount = (momentCurrent - car.momentModel) / (car.momentAbsoluteMax - car.momentModel);
		bar2.fillAmount = (car.momentMax - car.momentModel) / (car.momentAbsoluteMax - car.momentModel);

        // A buyMoment calendar entry replaces the localized price with its EUR sale price and
        // shows the sale icon. Chip later copies this label text into its dialog.
        DC_GlobalInfo info = Player.instance.calendar.GetInfo("customize.buyMoment");
        if (info != null)
        {
            TextUtil.SetSaleIcon(true, rootSaleIcon);
            labelPrice.text = TextUtil.GetEUR(info.param.price);
        }
        if (Player.curFriend != null)
        {
            buttonApply.gameObject.SetActive(false);
            buttonRevert.gameObject.SetActive(false);
            labelPrice.gameObject.SetActive(false);
        }
        else
        {
            buttonApply.gameObject.SetActive(true);
            buttonRevert.gameObject.SetActive(true);
            labelPrice.gameObject.SetActive(true);
            // Apply stays usable only while momentMax is above the current moment. Revert is
            // usable only once some bonus exists.
            buttonApply.enabled = car.momentMax > momentCurrent;
            buttonApply.SetState(buttonApply.enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
            buttonRevert.enabled = car.momentBonus > 0;
            buttonRevert.SetState(buttonRevert.enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
        }
	}
	
	public void Chip()
	{
		// car stays null until UpdateECU has run, and until then the button does nothing.
		if (car == null)
		{
			return;
		}
		DC_DialogData data = new DC_DialogData();
        data.title = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_HEADER");
        data.text = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_TEXT");
		data.price = labelPrice.text;
		data.textYes = LocaleManager.GetString("UNDERHOOD_CPU_BTN_APPLY");
		data.callBackYes = SendChip;
		data.icon = dialogIcon;
        data.iconBorder = false;
		data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);
	}
	
	public void Revert()
	{
		if (car == null)
		{
			return;
		}
		DC_DialogData data = new DC_DialogData();
        data.title = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_HEADER");
        data.text = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_TEXT");
        data.price = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_PRICE");
		data.textYes = LocaleManager.GetString("UNDERHOOD_CPU_BTN_REVERT");
		data.callBackYes = SendRevert;
		data.icon = dialogIcon;
        data.iconBorder = false;
		data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);   
	}
	
	private void SendChip()
	{
		Request.BuyMomentBonus();
	}
	
	private void SendRevert()
	{
		Request.ResetMomentBonus();
	}
}
