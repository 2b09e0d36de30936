/*
 * One money pack button in the wallet. SetData fills its amount label and sale icon from the money
 * type, pack number and payment state, UpdatePrice shows the store price once Wallet has loaded
 * it, and Select buys the button's sku through Wallet.
 */
using UnityEngine;

public class UIWalletItem : MonoBehaviour
{
	public UILabel labelMoney;
	public UILabel labelVoice;
	public GameObject iconSale;
	
	public string moneyType;
	public int sku;
	
	public void SetData(string moneyType, int id, int sku)
	{
		this.moneyType = moneyType;
		this.sku = sku;
		
		string strStore;
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			strStore = "IO";
			break;
		default:
			strStore = "AN";
			break;
		}
		
		// Key example: on iPhone, RUR pack 3 before any payment reads
		// IO_BUY_WIN_AMOUNT_RUR_3_FIRST followed by the MONEY_RUR string; other platforms use AN.
		labelMoney.text = CyroNor.Utils.LocaleManager.GetString(strStore + "_BUY_WIN_AMOUNT_" + moneyType + "_" + id + (Response.userLogin.hasPayed ? string.Empty : "_FIRST")) + " " + CyroNor.Utils.LocaleManager.GetString("MONEY_" + moneyType);
		
		if (iconSale != null)
		{
			iconSale.SetActive(!Response.userLogin.hasPayed || Player.instance.calendar.WalletSale);
		}
		
		UpdatePrice();
	}
	
	public void UpdatePrice()
	{
		string key = "sku_money_" + sku.ToString();
		// Until Wallet has loaded prices, or for an sku with no price, the label keeps its
		// previous text.
		if (Wallet.SkuPrices != null && Wallet.SkuPrices.ContainsKey(key))
		{
			labelVoice.text = Wallet.SkuPrices[key];
		}
	}
	
	public void Select()
	{
		Debug.Log("Покупка: " + moneyType + " (" + sku + ")");
		
		FindObjectOfType<Wallet>().BuyItem(sku);
	}
}
