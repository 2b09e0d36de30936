/*
 * Lists the shop parts that fit the player's current car, one part kind at a time. A
 * CarCurrentUpdated event stores the car, fills the stat labels and rating bar, and rebuilds the
 * list. The Group_ handlers change the kind and rebuild. Each rebuild keeps only parts for the
 * car's model whose string ID starts with the chosen kind, lays out the grid again and springs the
 * scroll back to its starting spot. A SceneSetted event fades the panel in for the parts shop and
 * out for any other scene.
 */
using UnityEngine;

using CyroNor.TunerLife;

public class UIPartsShop : GameEvent
{
    public UIPanel panel;
    public Transform rootList;
    public UIPartsShopItem item;

    public UILabel labelName;
    public UILabel labelSpeed;
    public UILabel labelMass;
    public UILabel labelPower;
    public UILabel labelTorque;

    public UISprite bar1;
    public UISprite bar2;

    public SpringPanel springPanel;
    /// <summary>
    /// Captured in Start and restored after every rebuild, so a new group opens at the same scroll
    /// position.
    /// </summary>
    private Vector3 mSpringPanelStartPosition;

    Player player;
    ShopModule shop;
    string curGroup;

    DC_CarData car;
    
	void Start()
	{
		item.gameObject.SetActive(false);

        if (springPanel != null)
            mSpringPanelStartPosition = springPanel.transform.localPosition;
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
        case ClientEvent.CarCurrentUpdated :
            {
                car = (DC_CarData)args[0];
                labelName.text = car.name;
                labelSpeed.text = TextUtil.GetMaxSpeed(car);
                labelMass.text = TextUtil.GetMass(car);
                labelPower.text = TextUtil.GetEnginePower(car);
                labelTorque.text = TextUtil.GetEngineMoment(car);

                SetPotencial();

                // The first car shown opens on the engine group; later car updates keep whatever
                // group the player picked.
                if (curGroup == null)
                    curGroup = "engine";
                UpdateList();
            }
            break;

		case ClientEvent.SceneSetted :
			GarageSceneType type = (GarageSceneType)(int)args[0];
			if (type == GarageSceneType.PartsShop)
				Show();
			else
				Hide();
			break;
		}
	}
    
    void SetPotencial ()
    {
        // The float casts avoid integer division; a rating of 30 out of 120 fills 0.25 of the bar.
        bar1.fillAmount = (float)Player.UserInfo.carRating / (float)Player.UserInfo.carMaxRating;
        bar2.fillAmount = 1;
    }
    
	public void Show()
	{ 
		panel.GetComponent<TweenAlpha>().PlayForward();
    }
	
	public void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowSellHide);
	}
		
	void UpdateList()
	{
		if (shop == null)
			shop = FindObjectOfType<ShopModule>();
		
		Lib.RemoveObjects(rootList);

        int cnt = 0;
		foreach(DC_ShopPart part in shop.data.parts)
		{
			
			if (part.attrs.carID != car.modelID)
				continue;
			
			// An IndexOf of zero means a prefix match: with group "engine", the ID "engine_3" is
			// kept and "turbo_engine" is skipped.
			if (part.stringID.IndexOf(curGroup) != 0)
				continue;

			if (player == null)
                player = FindObjectOfType<Player>();
			
			// Links the part to the player's own item of the same type before the row is built
			// from it.
			part.carItem = player.userInfo.GetCarItemByType(part.typeID);
			
            {
                UIPartsShopItem row = Lib.AddObject<UIPartsShopItem>(item, rootList, true);
                row.SetData(part);
                row.name = part.stringID;
                cnt++;
            }
        }
		
		UIGrid grid = rootList.GetComponent<UIGrid>();
		grid.enabled = true;
		grid.Reposition();

        if (springPanel != null)
        {
            springPanel.target = mSpringPanelStartPosition;
            springPanel.enabled = true;
        }
    }

	/// <summary>
	/// Every group handler relies on car having been set by an earlier CarCurrentUpdated event.
	/// </summary>
	public void Group_Engine()
	{
		curGroup = "engine";
		UpdateList();
	}
	
	public void Group_Injection()
	{
		curGroup = "injection";
		UpdateList();
	}
	
	public void Group_Exhaust()
	{
		curGroup = "exhaust";
		UpdateList();
	}
	
	public void Group_Suspension()
	{
		curGroup = "suspension";
		UpdateList();
	}
	
	public void Group_Transmission()
	{
		curGroup = "transmission";
		UpdateList();
	}
	
	public void Group_Weight()
	{
		curGroup = "weight";
		UpdateList();
    }
	public void Group_Fuelsystem()
	{
		curGroup = "fuelsystem";
		UpdateList();
    }
	public void Group_Exclusive()
	{
		curGroup = "exclusive";
		UpdateList();
    }
}
