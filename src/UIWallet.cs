using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Currency shop window with six RUR packs and six EUR packs, whose SKUs depend on whether the
/// player has paid before.
/// </summary>
public class UIWallet : GameEvent
{
	public UIPanel panel;
	
	public UILabel labelRUR;
	public UILabel labelEUR;
	
	public UIWalletItem rurItem;
	public UIWalletItem eurItem;
	
	public Transform rootRURItems;
	public Transform rootEURItems;
	
	public GameObject firstPaymentBar;
	
	private bool mInitialized = false;
	private List<UIWalletItem> mButtons = new List<UIWalletItem>();
	
	private static UIWallet mInstance = null;
	
	private void Start()
	{
		LoaderFade loaderFade = FindObjectOfType<LoaderFade>();
		if (loaderFade != null && !loaderFade.firstLoad)
		{
			// Бывает, что этот скрипт рождается, когда все сообщения FirstLoad уже отправлены. Поэтому приходится проявлять инициативу и производить первую инициализацию, когда мы наверняка уже знаем есть ли у игрока первая покупка. Если она запоздает, то сработает UpdateData.
			Init();
		}
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.FirstLoad:
			Init();
			break;
		case ClientEvent.WalletShow:
			Show();
			break;
		case ClientEvent.WalletHide:
			Hide();
			break;
		}
	}
	
	/// <summary>
	/// first_init is false only when called from Reinit after a purchase, so an open panel stays
	/// open.
	/// </summary>
	private void Init(bool first_init = true)
	{
		rurItem.gameObject.SetActive(false);
		eurItem.gameObject.SetActive(false);
		
		Lib.RemoveObjects(rootRURItems);
		string type = "RUR";
		for (int i = 1; i <= 6; i++)
		{
			UIWalletItem item = Lib.AddObject<UIWalletItem>(rurItem, rootRURItems);
			// SKU is the pack base plus the index: RUR packs are 1201 to 1206 before the first
			// payment and 201 to 206 after it.
			item.SetData(type, i, (Response.userLogin.hasPayed ? 200 : 1200) + i);
			item.gameObject.SetActive(true);
			// Buttons are appended and never removed from mButtons, so after each Init it still
			// holds destroyed items from earlier builds.
			mButtons.Add(item);
		}
		rootRURItems.GetComponent<UIGrid>().Reposition();
		
		Lib.RemoveObjects(rootEURItems);
		type = "EUR";
		for (int i = 1; i <= 6; i++)
		{
			UIWalletItem item = Lib.AddObject<UIWalletItem>(eurItem, rootEURItems);
			// EUR packs are 1101 to 1106 before the first payment and 101 to 106 after it.
			item.SetData(type, i, (Response.userLogin.hasPayed ? 100 : 1100) + i);
			item.gameObject.SetActive(true);
			mButtons.Add(item);
		}
		rootEURItems.GetComponent<UIGrid>().Reposition();
		
		// При первом запуске панель всегда выключена. А при перезапуске из-за Reinit состояние панели будет прежним (чтобы после первой покупки панель не захлопывалась)
		if (firstPaymentBar != null)
		{
			if (Response.userLogin.hasPayed)
				firstPaymentBar.SetActive(false);
			else
				firstPaymentBar.SetActive(true);
		}
		
		if (first_init)
		{
			panel.gameObject.SetActive(false);
		}
		
		mInitialized = true;
	}
	
	public void Show()
	{
		if (!mInitialized)
		{
			// На всякий случай проверим и если не инициализирован -- инициализируем.
			Init();
		}
		
		labelRUR.text = TextUtil.GetRUR(Player.UserInfo.moneyRU);
		labelEUR.text = TextUtil.GetEUR(Player.UserInfo.moneyEU);
		
		foreach (UIWalletItem item in mButtons)
		{
			// Store prices may arrive after the buttons are built, so they are refreshed on every
			// Show.
			item.UpdatePrice();
		}
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
	protected override void Awake()
	{
		base.Awake();
		mInstance = this;
	}
	
	private void OnDestroy()
	{
		mInstance = null;
	}
	
	/// <summary>
	/// Rebuilds the pack list after a purchase so the first-purchase packs and sale badge go away;
	/// does nothing if no wallet window exists.
	/// </summary>
	public static void Reinit()
	{
		if (mInstance != null)
		{
			mInstance.Init(false);
			
			// SALE ICONS
			if (Response.userLogin.hasPayed)
			{
				TopPanelWalletSaleIcon topPanelWalletSaleIcon = FindObjectOfType<TopPanelWalletSaleIcon>();
				if (topPanelWalletSaleIcon != null && topPanelWalletSaleIcon.flag != null)
					topPanelWalletSaleIcon.flag.SetActive(false);
			}
		}
	}
}
