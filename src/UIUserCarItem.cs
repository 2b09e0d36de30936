/*
 * Fills one car tile in the car lists and raises events when the player picks, sells or, in a
 * friend's garage, views a car. Small car images are shared across all tiles in a static
 * dictionary keyed by model and color, so each combination is cached once it loads. The tile's
 * object name encodes its price.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor.Utils;

public class UIUserCarItem : MonoBehaviour
{
	/// <summary>
	/// Created on first use and never cleared.
	/// </summary>
	private static Dictionary<int, Texture2D> carSmallImages = null;
	
	public UILabel		labelName;
	public UILabel		labelMass;
	public UILabel		labelPower;
	public UITexture	texture;
	public UIToggle		toggle;
	
	private DC_CarData car;
	private int imageKey;
	
	public void SetData(DC_CarData car)
	{
		this.car = car;

		labelName.text = car.name;
		labelMass.text = LocaleManager.GetString("SHOP_MASS_LABEL")+" "+LocaleManager.GetString("SHOP_MASS_VALUE").Replace("%value%", car.mass.ToString());
		labelPower.text = LocaleManager.GetString("SHOP_POWER_LABEL")+" "+LocaleManager.GetString("SHOP_POWER_VALUE").Replace("%value%", car.enginePower.ToString());

		string url = CyroNor.TunerLife.AppConfig.GetCarSpritePath(car.modelID, "close", car.colorID, true);
		
		if (carSmallImages == null)
			carSmallImages = new Dictionary<int, Texture2D>();
		
		// Model 12 with color 3 gives key 12003; keys stay distinct while colorID stays below
		// 1000.
		imageKey = car.modelID*1000 + car.colorID;
		if (!carSmallImages.ContainsKey(imageKey))
		{
			ImageLoader.Load(url, ImageLoaded);
		}
		else
		{
			texture.mainTexture = carSmallImages[imageKey];
			texture.width = carSmallImages[imageKey].width;
			texture.height = carSmallImages[imageKey].height;
		}

		int price = car.priceRU;
		// Zero-padded to seven digits, so ordering by name follows price for prices up to 9999999;
		// for example, 45000 becomes 0045000.
		name = price.ToString("D7");
	}
	
	
	private void ImageLoaded(DataImage data)
	{
		// Another tile may already have cached the same image.
		if (!carSmallImages.ContainsKey(imageKey))
			carSmallImages.Add(imageKey, data.texture);

		texture.mainTexture = data.texture;
		texture.width = data.texture.width;
		texture.height = data.texture.height;
	}
	
	public void Select()
	{
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowHide);
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsChangeCar, car);
	}
	
	
	public void SelectFriendCar()
	{
		// Setting the friend's current car and then raising CarCurrentUpdated makes listeners such
		// as the under-hood list rebuild for this car.
		Player.curFriend.userInfo.currentCarID = car.id;
		GameEventDispatcher.GameEvent(ClientEvent.FriendGarageCarsHide);
		GameEventDispatcher.GameEvent(ClientEvent.UserDataChanged, Player.curFriend);
		GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, car);
	}
	
	public void Sell()
	{
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowSellShow, car);
	}
}
