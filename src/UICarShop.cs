using UnityEngine;

/// <summary>
/// Car shop showing ShopModule's cars one at a time, cheapest first; Buy opens the buy dialog for
/// the car shown, or the unlock dialog while it is locked.
/// </summary>
public class UICarShop : GameEvent
{
	public UIPanel panel;
	public UILabel labelName;
	public UILabel labelPrice;
	// Leaves the shop; locked while the player has no car to go back to.
	public UIButton buttonBack;

	private ShopModule shop;
	private int index;

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.SceneSetted:
			GarageSceneType type = (GarageSceneType)(int)args[0];
			if (type == GarageSceneType.CarShop)
				Show();
			else
				Hide();
			break;
		case ClientEvent.CarShopCarsListUpdate:
			buttonBack.isEnabled = true;
			Select(0);
			break;
		case ClientEvent.CarShopLockButtons:
			buttonBack.isEnabled = false;
			break;
		}
	}

	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		// The backdrop that shows the selected car is made with the screen, so the car is selected again.
		Select(index);
	}

	public void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void Next()
	{
		Select(index + 1);
	}

	public void Prev()
	{
		Select(index - 1);
	}

	public void Buy()
	{
		DC_ShopCar car = shop.data.cars[index];
		GameEventDispatcher.GameEvent(car.isLocked ? ClientEvent.CarShopWindowUnlockShow : ClientEvent.CarShopWindowBuyShow, car);
	}

	/// <summary>
	/// Shows the car at this place in the list, going round at either end.
	/// </summary>
	void Select(int i)
	{
		if (shop == null)
			shop = FindObjectOfType<ShopModule>();

		index = (i + shop.data.cars.Count) % shop.data.cars.Count;
		DC_ShopCar car = shop.data.cars[index];
		labelName.text = car.name;
		labelPrice.text = TextUtil.GetPrice(car.attrs);
		GameEventDispatcher.GameEvent(ClientEvent.CarShopCarSelect, car);
	}
}
