/*
 * Rebuilds six rev-limit rows, 5000 to 10000 rpm, from the current car on every player data
 * change. Each row's DC_RPMItem marks whether it is a choosable step, locked, the first locked row
 * or the current selection. The bar fill follows the selected row. A buyRPM calendar entry adds
 * sale prices to locked rows. Grid layout runs once, in the next Update.
 */
using UnityEngine;
using System;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class UIRPM : GameEvent
{
	public UIRPMItem item;
	public Transform rootItems;
	public UISprite bar;
	public Texture dialogIcon;
	
	private DC_CarData car;
	private bool reposition;
	
	void Start()
	{
		item.gameObject.SetActive(false);
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.PlayerDataChanged:
			UpdateRPM();
			break;
		}
	}

	public void UpdateRPM()
	{
		Lib.RemoveObjects(rootItems);

		car = Player.instance.currentCar;
		bool isLock = false;
		
		// A zero rpmMaxMax is replaced on the car data itself by the model limit.
		if (car.rpmMaxMax == 0)
		{
			car.rpmMaxMax = car.rpmMaxModel;
		}

        DC_GlobalInfo info = Player.instance.calendar.GetInfo("customize.buyRPM");
		
		for (int n = 0; n <= 5; n++)
		{
			DC_RPMItem itemRPM = new DC_RPMItem();
			itemRPM.icon = dialogIcon;
			itemRPM.rpm = (n + 5 ) * 1000;
            // Integer division compares whole thousands. With rpmMaxModel 6500, the 6000 row
            // becomes a button and its value is raised to 6500.
            itemRPM.button = itemRPM.rpm/1000 >= car.rpmMaxModel/1000;
            if (itemRPM.button && itemRPM.rpm < car.rpmMaxModel) {
                itemRPM.rpm = car.rpmMaxModel;
            }
			if (n + 5 <= car.rpmMaxMax/1000)
			{
				itemRPM.itemLock = false;
			}
			else
			{
				itemRPM.itemLock = true;
				if (!isLock)
				{
					isLock = true;
					itemRPM.itemLockEnabled = true;
				}
			}
			if (n + 5 == car.rpmMax/1000)
			{
				itemRPM.select = true;
				// The fill runs from 0.09 at n = 0 to 0.88 at n = 5.
				bar.fillAmount = 0.09f + n * 0.158f;
			}
			// The item field is the hidden template; this local is its clone.
			UIRPMItem item = Lib.AddObject<UIRPMItem>(this.item, rootItems, true);
			item.Init(itemRPM);
            item.name = n.ToString();

            // isLock stays true once set, so every row from the first locked one onward is priced.
            if (info != null && isLock)
            {
                int price = 0;
                // The price index is n - 1, so n = 3 takes price2. An index of -1 or 5 keeps the
                // price at 0 or price5 respectively.
                switch (n-1)
                {
                    case 0: price = info.param.price0;
                        break;
                    case 1: price = info.param.price1;
                        break;
                    case 2: price = info.param.price2;
                        break;
                    case 3: price = info.param.price3;
                        break;
                    case 4: price = info.param.price4;
                        break;
                    case 5: price = info.param.price5;
                        break;
                }

                TextUtil.SetSaleIcon(true, item.rootSaleIcon);
                // The label is rewritten only when it already holds text, and priceBuy keeps the
                // new value.
                if (item.labelPrice.text != string.Empty)
                {
                    item.labelPrice.text = price.ToString("N", Global.MoneyFormatter) + " " + LocaleManager.GetString("MONEY_EUR");
                    item.priceBuy = item.labelPrice.text;
                }
            }
		}
		reposition = true;
	}

	void Update()
	{
		if (reposition)
		{
			reposition = false;
			rootItems.GetComponent<UIGrid>().Reposition();
		}
	}
}

[System.Serializable]
public class DC_RPMItem
{
	public int rpm;
    public bool button;
	public bool itemLock;
	public bool itemLockEnabled;
	public bool select;
	public Texture icon;
}
