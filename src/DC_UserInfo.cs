/*
 * Holds a user's game state (money, reputation, cars, installed car items, inventory) plus lookups
 * over it. UpdateFields merges new data into an existing instance, writing only the fields
 * present, and can announce the change either as the player's own or as another user's.
 */
using CyroNor;
using CyroNor.TunerLife;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DC_UserInfo
{
	public int carID;
	public int grade3minPower;
	public string name;
	public string type;
	public float carPower;
	public bool carVinylSet;
	public string networkid;
	public string networktype;
	public int carVinylID;
	public int carItemInstallPrice;
	public string errorCode;
	public int reputation;
	public int carMaxRating;
	/// <summary>
	/// Both stay -1 when parsed data never carries them, since Parse writes only fields present.
	/// </summary>
	public int moneyEU = -1;
	public int moneyRU = -1;
	public int energy;
	public int carColorID;
	public bool isModerator;
	public List<DC_Variables> variables;
	public int grade3minMoment;
	public int carSlots;
	public int currentCarID;
	public int infoUID;
	public int id;
	public List<int> carTransmissionCoefs;
	public int carMaxSpeed;
	public int carSlotPrice;
	public int carRating;
	public int carMass;
	public string carName;
	public int carDiskID;
	public float carMoment;
	public int carMoneyEU;
	public int carMoneyRU;
	public bool isPremium;
	public float premiumLeft;
	public List<int> carDisks;
	public List<DC_CarData> cars;
	public List<DC_CarItemData> carItems;
	public List<int> garageDisabled;
	public List<DC_ShopGadget> inventory;
    public int appPrizesCount;

    public int level
    {
        get
        {
            return Global.CalculateUserLevel(reputation);
        }
    }

    public DC_CarItemData GetCarItemByType(int typeID)
    {
        // Returns the first item with that type id, or null.
        foreach(DC_CarItemData item in carItems)
        {
            if (item.typeID == typeID) return item;
        }
        return null;
    }

    public DC_CarItemData GetCarItemByID(int id)
    {
        foreach (DC_CarItemData item in carItems)
        {
            if (item.id == id) return item;
        }
        return null;
    }

    public int GetAddRating()
    {
        // Sums a value over all car items: the RU price times the grade's rate, replaced by the EU
        // price times the rate times 17000 when the EU price is nonzero; grade must be 0 to 4.
        // Example: priceEU 2 at grade 1 gives 2 × 0.3 × 17000 = 10200.
        int ret = 0;
        int RURtoEURate = 17000;
        float[] gradeValueRate = { 0.2f, 0.3f, 0.5f, 1f, 1.1f };
        foreach (DC_CarItemData item in carItems)
        {
            int value = 0;
            if (item.attrs.priceRU != 0) value = (int)(item.attrs.priceRU * gradeValueRate[item.grade]);
            if (item.attrs.priceEU != 0) value = (int)(item.attrs.priceEU * gradeValueRate[item.grade] * RURtoEURate);
            ret += value;
        }
        return ret;
    }

    public int GetCountGadget(string gadgetName)
    {
        // Amount of the first inventory entry whose stringID matches, or 0 when none does.
        foreach(DC_ShopGadget sg in inventory)
        {
            if (sg.stringID == gadgetName) return sg.amount;
        }
        return 0;
    }

    public void UpdateFields(ExpandoObject data, bool notify = false)
    {
        DataClass.Parse(data, this);
        if(notify)
        {
            // Compared after parsing, so the new infoUID decides: a match with the player's fires
            // PlayerDataChanged, otherwise the matching registered user, if any, gets
            // UserDataChanged.
            if(infoUID == Player.UserInfo.infoUID)
            {
                GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
            }
            else
            {
                DC_User user = User.GetUser(networkid, networktype);
                if (user != null)
                    GameEventDispatcher.GameEvent(ClientEvent.UserDataChanged, user);
            }
        }
    }
}

[Serializable]
public class DC_Variables
{
	public string name;
	public string stringid;
	public int value;
}
