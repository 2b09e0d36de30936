/*
 * Shows one max-RPM option. Init fills the labels, decides from the option's flags which marker,
 * button or lock object is visible, and keeps the data for the click handlers. Select and Buy each
 * open a confirmation dialog through the event dispatcher. Only the dialog's yes callback sends
 * the server request, so cancelling sends nothing. Buy reuses the price text that Init computed.
 */
using UnityEngine;
using CyroNor.Utils;

public class UIRPMItem : MonoBehaviour
{
	public UILabel labelRPM;
	public UILabel labelPrice;
	public GameObject itemEmpty;
	public GameObject itemButton;
	public UIButton itemLock;
	public GameObject checkMark;
	public Transform rootSaleIcon;

	private DC_RPMItem data;

	/// <summary>
	/// Empty unless the option is locked; Buy shows this same text as the dialog price.
	/// </summary>
	public string priceBuy;
	
	public void Init(DC_RPMItem data)
	{
		this.data = data;
		labelRPM.text = data.rpm.ToString();
		// The check mark shows for the selected option and the empty marker for the others, and
		// both only when the option has a button.
		checkMark.SetActive(data.button && data.select);
 		itemEmpty.SetActive(data.button && !data.select);		
		itemButton.SetActive(data.button);
		
		priceBuy = string.Empty;
		if (data.itemLock)
		{
			itemButton.gameObject.SetActive(false);
			itemLock.gameObject.SetActive(true);
			priceBuy = TextUtil.GetBuyRPM(data.rpm);
		}
		else
		{
			itemLock.gameObject.SetActive(false);
		}
		labelPrice.text = priceBuy;

		// The 5000 option hides the empty marker, the button and the lock, whatever the flags set
		// above; the check mark keeps its state.
		if (data.rpm == 5000)//Fix для максимальной скорости
		{
			itemEmpty.SetActive(false);
			itemButton.gameObject.SetActive(false);
			itemLock.gameObject.SetActive(false);
		}

		// Turning the lock button off alone would keep its enabled colors, so it is also put into
		// the disabled visual state.
		itemLock.enabled = data.itemLockEnabled;
		if (!data.itemLockEnabled)	
			itemLock.SetState(UIButtonColor.State.Disabled, false);
	}

	public void Select()
	{
		DC_DialogData dialog = new DC_DialogData();
		dialog.title		= LocaleManager.GetString("SET_MAX_RPM_WIN_HEADER");
		dialog.text			= LocaleManager.GetString("SET_MAX_RPM_WIN_TEXT");
		dialog.price		= LocaleManager.GetString("SET_MAX_RPM_WIN_PRICE");
		dialog.icon			= data.icon;
		dialog.iconBorder	= false;
		dialog.textYes		= LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		dialog.textNo		= LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		dialog.callBackYes	= SetRPM;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dialog);
	}

	private void SetRPM()
	{
		Request.SetRPM(data.rpm);
	}

	public void Buy()
	{
		DC_DialogData dialog = new DC_DialogData();
		dialog.title		= LocaleManager.GetString("BUY_MAX_RPM_WIN_HEADER");
		dialog.text			= LocaleManager.GetString("BUY_MAX_RPM_WIN_TEXT");
		dialog.price		= priceBuy;
		dialog.icon			= data.icon;
		dialog.iconBorder	= false;
		dialog.textYes		= LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		dialog.textNo		= LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		dialog.callBackYes	= BuyRPM;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dialog);
	}

	private void BuyRPM()
	{
		Request.BuyRPM();
		CyroNor.Analytics.GATracker.TrackEvent("Common", "RPM unlock", data.rpm.ToString(), 0L);
	}
}
