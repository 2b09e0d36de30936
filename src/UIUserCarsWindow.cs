/*
 * Lists the player's cars in a grid together with slot and purchase entries, and rebuilds the list
 * on PlayerDataChanged and each time the window is shown. UpdateList clears the old entries,
 * orders the cars by a combined price, adds one entry per car slot and sets a flag so FixedUpdate
 * repositions the grid afterwards. BuyCar switches to the car shop scene. BuySlot, which
 * ErrorCodeTooManyCars also triggers, opens a dialog whose confirm button requests one more slot.
 */
using UnityEngine;

public class UIUserCarsWindow : GameEvent
{
	public UIPanel panel;
	
	public Transform rootList;
	public UIUserCarItem itemCar;
	public Transform itemBuyCar;
	public Transform itemBuySlot;
	public Transform itemEmpty;
	
	public Texture iconSlot;
	
	/// <summary>
	/// Found on the first UpdateList and reused afterwards; BuySlot reads the slot price data from
	/// it.
	/// </summary>
	private Player player;
	/// <summary>
	/// Reposition is deferred to FixedUpdate instead of running during the rebuild, when children
	/// just passed to Destroy are still attached.
	/// </summary>
	private bool mRepositionNeeded = false;
	
	private void Start()
	{
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.PlayerDataChanged:
			UpdateList();
			break;
		case ClientEvent.UserCarsWindowShow:
			Show();
			break;
		case ClientEvent.UserCarsWindowHide:
			Hide();
			break;
		case ClientEvent.ErrorCodeTooManyCars:
			BuySlot();
			break;
		}
	}
	
	public void Show()
	{
		UpdateList();
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		
		// Hide is passed along with FaderShow as an Action.
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, new System.Action(Hide));
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		if (panel != null)
			panel.GetComponent<TweenPosition>().PlayReverse();
		
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowSellHide);
	}
	
	public void Align()
	{
		SpringPanel springPanel = rootList.parent.GetComponent<SpringPanel>();
		if (springPanel == null)
			return;
		
		// Only x changes: the spring target moves to -10 while y and z are kept, and enabling the
		// SpringPanel starts the movement.
		springPanel.target = new Vector3(-10, springPanel.target.y, springPanel.target.z);
		springPanel.enabled = true;
	}
	
	private void UpdateList()
	{
		itemCar.gameObject.SetActive(false);
		itemBuyCar.gameObject.SetActive(false);
		itemBuySlot.gameObject.SetActive(false);
		itemEmpty.gameObject.SetActive(false);
		
		UIGrid grid = rootList.GetComponent<UIGrid>();
		// Sorting is turned off so the grid keeps the order in which entries are added, which is
		// the price order computed below.
		grid.sorting = UIGrid.Sorting.None;
		
		foreach (Transform tr in rootList)
		{
			// Deactivating first hides each old entry at once, because Destroy only removes the
			// object later in the frame.
			tr.gameObject.SetActive(false);
			Destroy(tr.gameObject);
		}
		
		if (player == null)
		{
			player = FindObjectOfType<Player>();
		}
		
		// With no cars the list stays empty: no buy-car, buy-slot or filler entries are added.
		if (player.userInfo.cars == null || player.userInfo.cars.Count == 0)
		{
			return;
		}
		
		DC_CarData[] cars = player.userInfo.cars.ToArray();
		
		// Each pass over i swaps in any lower-valued car found at another position, which leaves
		// the array ordered from highest to lowest value; for values 1, 3, 2 the array becomes 3,
		// 1, 2 after i = 1 and 3, 2, 1 after i = 2.
		if (cars.Length > 1)
		{
			// Сортируем список по стоимости машин
			for (int i = 0; i < cars.Length; i++)
			{
				for (int j = 0; j < cars.Length; j++)
				{
					if (j == i)
					{
						continue;
					}
					DC_CarData c1 = cars[j];
					DC_CarData c2 = cars[i];
					// The value is priceRU plus priceEU times 17000; a car at 30000 and 0 scores
					// 30000, while one at 0 and 2 scores 34000 and is listed first.
					if ((c1.priceRU + c1.priceEU * 17000) < (c2.priceRU + c2.priceEU * 17000))
					{
						cars[i] = c1;
						cars[j] = c2;
					}
				}
			}
		}
		
		
		int slots = player.userInfo.carSlots;
		// Entries follow carSlots, not the car count: with 3 cars and 5 slots the list holds 3 car
		// entries and 2 buy-car entries, and cars beyond the slot count get no entry.
		for (int i = 0; i < slots; i++)
		{
			if (i < cars.Length)
			{
				UIUserCarItem item = Lib.AddObject<UIUserCarItem>(itemCar, rootList, true);
				item.SetData(cars[i]);
				
				// The current car's toggle starts active so it appears selected.
				if (cars[i].id == player.userInfo.currentCarID)
				{
					item.toggle.startsActive = true;
				}
			}
			else
			{
				Lib.AddObject<Transform>(itemBuyCar, rootList, true);
			}
		}
		
		// Возможность покупки слотов - не даем возможность больше 50 слотов
		if (slots < 50)
		{
			Lib.AddObject<Transform>(itemBuySlot, rootList, true);
		}
		
		// Пустышки добавляем для начала списка
		if (slots <= 2)
		{
			Lib.AddObject<Transform>(itemEmpty, rootList, true);
		}
		
		mRepositionNeeded = true;
	}
	
	void FixedUpdate ()
	{
		if (mRepositionNeeded)
		{
			// The flag is cleared before repositioning, so each rebuild triggers one layout.
			mRepositionNeeded = false;
			rootList.GetComponent<UIGrid>().Reposition();
		}
	}
	
	public void BuyCar()
	{
		Hide();
		
		// Переходим к автосалону
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarShop);
		
		GameEventDispatcher.GameEvent(ClientEvent.CarShopCarsListUpdate);
	}
	
	public void BuySlot()
	{
		DC_DialogData dialog = new DC_DialogData();
		dialog.title = CyroNor.Utils.LocaleManager.GetString("GARAGE_CAR_LIST_BUY_SLOT_WIN_TITLE");
		dialog.text = CyroNor.Utils.LocaleManager.GetString("GARAGE_CAR_LIST_BUY_SLOT_WIN_TEXT");
		// The price is computed from the user info of the player cached by UpdateList.
		dialog.price = TextUtil.GetCarSlotPrice(player.userInfo);
		dialog.icon = iconSlot;
		dialog.textYes = CyroNor.Utils.LocaleManager.GetString("BTN_MSG_WINDOW_BUY");
		dialog.textNo = CyroNor.Utils.LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		// Only confirming sends the slot request; no callback is set for the cancel button.
		dialog.callBackYes = BuyCarSlot;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dialog);
	}
	
	private void BuyCarSlot()
	{
		Request.BuyCarSlot();
	}
}
