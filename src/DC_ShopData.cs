/*
 * Holds the shop catalogue and other server-response data, copied out of ExpandoObject
 * dictionaries. DC_ShopData.SetData reads "itemGroups" first to create or name groups by id. It
 * then reads "shopItems": it finds each item's group by groupID and, from the group's name, picks
 * a per-category list, where a get-or-create lookup returns the item to fill. Each SetData copies
 * only the keys that are present, so repeated calls merge updates into existing objects. The
 * remaining classes are mostly plain containers for car, calendar, gamble, lottery, challenge and
 * online-check data, and several have SetData methods that copy fields the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using UnityEngine;

[System.Serializable]
public class DC_ShopData
{
    public List<DC_ShopGroup> groups;
    public List<DC_ShopGadget> gadgets;
    public List<DC_ShopCar> cars;
    public List<DC_ShopPart> parts;
    public List<DC_ShopPart> disks;
    public List<DC_ShopPart> colors;
    public List<DC_ShopPart> vinyls;
    static Dictionary<string, int> pr;

	/// <summary>
	/// Groups are read before shop items because each item is routed by its group's name. An item
	/// whose group has not been named yet, in this call or an earlier one, reaches the switch with
	/// a null name, matches no case and is dropped.
	/// </summary>
	public void SetData(ExpandoObject data)
	{
        int id;
        DC_ShopGroup group;
        ArrayList itemArray;
        if( data.HasMember("itemGroups") )
        {
            // The direct cast needs "itemGroups" to hold an ArrayList; each element is then
            // expected to be an ExpandoObject.
            itemArray = (ArrayList)data["itemGroups"];
            foreach( ExpandoObject item in itemArray )
            {
                // Entries without an id are skipped rather than creating an id-0 group.
                if( ! item.HasMember("id") )
                    continue;
                // An unboxing cast needs an exact boxed int here; a boxed long or double throws
                // InvalidCastException.
                id = (int)item["id"];
                group = GetGroup(id);
                group.SetData(item);
            }
        }

        if (data.HasMember("shopItems"))
        {
            bool isChanged = false;

            itemArray = (ArrayList)data["shopItems"];
            foreach (ExpandoObject item in itemArray)
            {
                if (!item.HasMember("id"))
                    continue;
                id = (int)item["id"];
                // GetGroup creates a group for an unknown groupID. That group has no name, so the
                // switch below ignores the item, but the empty group stays in the groups list.
                group = GetGroup((int)item["groupID"]);
                // Matching is on exact group-name strings. No default case exists, so items in
                // groups with any other name are not stored.
                switch (group.name)
                {
                    case "gadgets":
                        DC_ShopGadget gadget = GetGadget(id);
                        gadget.SetData(item);
                        break;
                    case "cars":
                        DC_ShopCar car = GetCar(id);
                        car.SetData(item);
                        // Only car updates mark the list for re-sorting; the other categories keep
                        // insertion order.
                        isChanged = true;
                        break;
                    case "parts":
                        DC_ShopPart part = GetPart(id);
                        part.SetData(item);
                        break;
                    case "disks":
                        DC_ShopPart disk = GetDisk(id);
                        disk.SetData(item);
                        break;
                    case "colors":
                        DC_ShopPart col = GetColor(id);
                        col.SetData(item);
                        break;
                    // The group name matched here is "vinyl", while its items go to the vinyls
                    // list.
                    case "vinyl":
                        DC_ShopPart vin = GetVinyl(id);
                        vin.SetData(item);
                        break;
                }
            }

            if (isChanged)
            {
                // The sort runs once after every item has been applied, so cars that were just
                // added are placed by their final prices.
                cars.Sort(CompareCars);
            }
        }
	}

    /// <summary>
    /// Orders cars ascending by a combined price in which one EU unit weighs 1,000,000 RU, so any
    /// EU price outranks RU-only prices. For example, priceEU 0 and priceRU 500000 gives 500000,
    /// while priceEU 1 and priceRU 0 gives 1000000, so the first car sorts earlier. Every car in
    /// the list must have attrs set.
    /// </summary>
    private int CompareCars(DC_ShopCar car1, DC_ShopCar car2)
    {
        float price1 = car1.attrs.priceRU + car1.attrs.priceEU * 1000000;
        float price2 = car2.attrs.priceRU + car2.attrs.priceEU * 1000000;
        return price1.CompareTo(price2);
    }


    /// <summary>
    /// Get-or-create by linear search. The list is created on first use, and a new group carries
    /// only its id until its SetData supplies a name. Each id stays unique in the list because
    /// lookups go through here.
    /// </summary>
    public DC_ShopGroup GetGroup(int id)
    {
        if(null == groups) 
            groups = new List<DC_ShopGroup>();
        foreach( DC_ShopGroup group in groups )
        {
            if(group.id == id) 
                return group;
        }
        DC_ShopGroup new_group = new DC_ShopGroup();
        new_group.id = id;
        groups.Add(new_group);
        return new_group;
    }

    /// <summary>
    /// Returns the id of the first group with this name, or 0 when none matches. The groups list
    /// must already exist, which means GetGroup or SetData has run.
    /// </summary>
    public int GetGroupByName( string groupName )
    {
        foreach( DC_ShopGroup group in groups )
        {
            if( group.name == groupName ) 
                return group.id;
        }
        return 0;
    }

    /// <summary>
    /// Same get-or-create pattern as GetGroup, for the gadgets list; a new gadget holds only its id
    /// until SetData fills it.
    /// </summary>
    public DC_ShopGadget GetGadget(int id)
    {
        if(null == gadgets) 
            gadgets = new List<DC_ShopGadget>();
        foreach( DC_ShopGadget gadget in gadgets )
        {
            if(gadget.id == id) 
                return gadget;
        }
        DC_ShopGadget new_item = new DC_ShopGadget();
        new_item.id = id;
        gadgets.Add(new_item);
        return new_item;
    }
    
    /// <summary>
    /// Returns the first gadget whose stringID matches, or null. The gadgets list must already have
    /// been created by GetGadget.
    /// </summary>
    public DC_ShopGadget GetGadgetByName( string stringID )
    {
        foreach( DC_ShopGadget gadget in gadgets )
        {
            if(gadget.stringID == stringID) 
                return gadget;
        }
        return null;
    }

    /// <summary>
    /// Get-or-create for cars. A newly added car is appended at the end, and SetData re-sorts the
    /// list afterwards.
    /// </summary>
    public DC_ShopCar GetCar(int id)
    {
        if(null == cars) 
            cars = new List<DC_ShopCar>();
        foreach( DC_ShopCar car in cars )
        {
            if(car.id == id) 
                return car;
        }
        DC_ShopCar new_item = new DC_ShopCar();
        new_item.id = id;
        cars.Add(new_item);
        return new_item;
    }

    /// <summary>
    /// Get-or-create for the parts list, matched by numeric id.
    /// </summary>
    public DC_ShopPart GetPart(int id)
    {
        if(null == parts) 
            parts = new List<DC_ShopPart>();
        foreach( DC_ShopPart part in parts )
        {
            if(part.id == id) 
                return part;
        }
        DC_ShopPart new_item = new DC_ShopPart();
        new_item.id = id;
        parts.Add(new_item);
        return new_item;
    }

    /// <summary>
    /// Get-or-create for disks, which reuse DC_ShopPart as their item type.
    /// </summary>
    public DC_ShopPart GetDisk(int id)
    {
        if(null == disks) 
            disks = new List<DC_ShopPart>();
        foreach( DC_ShopPart disk in disks )
        {
            if(disk.id == id) 
                return disk;
        }
        DC_ShopPart new_item = new DC_ShopPart();
        new_item.id = id;
        disks.Add(new_item);
        return new_item;
    }
    
    /// <summary>
    /// Get-or-create for colors, also stored as DC_ShopPart.
    /// </summary>
    public DC_ShopPart GetColor(int id)
    {
        if(null == colors) 
            colors = new List<DC_ShopPart>();
        foreach( DC_ShopPart color in colors )
        {
            if(color.id == id) 
                return color;
        }
        DC_ShopPart new_item = new DC_ShopPart();
        new_item.id = id;
        colors.Add(new_item);
        return new_item;
    }

    /// <summary>
    /// Get-or-create for the vinyls list, fed by items of the group named "vinyl".
    /// </summary>
    public DC_ShopPart GetVinyl(int id)
    {
        if(null == vinyls) 
            vinyls = new List<DC_ShopPart>();
        foreach( DC_ShopPart vinyl in vinyls )
        {
            if(vinyl.id == id) 
                return vinyl;
        }
        DC_ShopPart new_item = new DC_ShopPart();
        new_item.id = id;
        vinyls.Add(new_item);
        return new_item;
    }
}

[System.Serializable]
public class DC_ShopGroup
{
    public string name;
    public int id;

    /// <summary>
    /// Only the name is read; the id is assigned by GetGroup when the object is created.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("name"))
            name = (string)data["name"];
    }
}

[System.Serializable]
public class DC_ShopGadget
{
    public string name;
    public int id;
	public string note;
    public int amount;
    public float timeLeft;
    public string type;
    public int typeID;
    public string stringID;
    public int slotID;
    public bool isDisabled;
    public int groupID;
    public int itemid;
	public bool isBreakable;
    
    public DC_ShopAttrData attrs;

    /// <summary>
    /// Fields whose keys are absent keep their earlier values, so partial updates merge into the
    /// existing gadget.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("name"))
			name = (string)data["name"];
        if (data.HasMember("note"))
			note = (string)data["note"];
        if (data.HasMember("amount"))
            amount = (int)data["amount"];
        // The float cast needs a boxed float; a boxed int or double throws.
        if (data.HasMember("timeLeft"))
            timeLeft = (float)data["timeLeft"];
        if (data.HasMember("type"))
            type = (string)data["type"];
        if (data.HasMember("typeID"))
            typeID = (int)data["typeID"];
        if (data.HasMember("stringID"))
            stringID = (string)data["stringID"];
        if (data.HasMember("slotID"))
            slotID = (int)data["slotID"];
        if (data.HasMember("isDisabled"))
            isDisabled = (bool)data["isDisabled"];
        if (data.HasMember("groupID"))
            groupID = (int)data["groupID"];
        if (data.HasMember("itemid"))
            itemid = (int)data["itemid"];
		if (data.HasMember("isBreakable"))
			isBreakable = (bool)data["isBreakable"];

		if (data.HasMember("attrs"))
        {
            // The existing attrs object is reused, so a partial "attrs" payload updates only the
            // keys it carries.
            if(null == attrs)
                attrs = new DC_ShopAttrData();
            attrs.SetData((ExpandoObject)data["attrs"]);
        }
    }
}

[System.Serializable]
public class DC_ShopAttrData
{
    public int carID;
    public float reputation;
    public int priceEU;
    public float priceRU;
    public int maxAmount;
    public int addToShop;
    public int minReputationLevel;
    public int shopUnlockMoneyEU;
    public int stealMoneyRU;
    public float stealChance;
    public float enginePower;
    public int canUpgrade;
    public float engineMoment;
    public int diskID;
    public int colorID;
    public int mass;
    public int dontSell;
    public int fastInstall;
    public bool onSale;
    
    /// <summary>
    /// Sets fields only for keys that are present. Numeric fields that may arrive as either int or
    /// float are checked by runtime type before unboxing.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("onSale"))
            onSale = (bool)data["onSale"];
        if (data.HasMember("carID"))
            carID = (int)data["carID"];
        if (data.HasMember("diskID"))
            diskID = (int)data["diskID"];
        if (data.HasMember("mass"))
            mass = (int)data["mass"];
        if (data.HasMember("colorID"))
            colorID = (int)data["colorID"];
        if (data.HasMember("reputation"))
        {
            // Unboxing needs the exact type, so an int value is unboxed as int and widened to
            // float. Any other boxed type falls to the float cast, which throws unless the value
            // is a float.
            if (data["reputation"].GetType() == typeof(int))
                reputation = (int)data["reputation"];
            else
                reputation = (float)data["reputation"];
        }
        if (data.HasMember("priceEU"))
            priceEU = (int)data["priceEU"];
        if (data.HasMember("priceRU"))
        {
            // priceRU uses the same int-or-float handling as reputation; priceEU above is unboxed
            // only as int.
            if (data["priceRU"].GetType() == typeof(int))
                priceRU = (int)data["priceRU"];
            else
                priceRU = (float)data["priceRU"];
        }
        if (data.HasMember("maxAmount"))
            maxAmount = (int)data["maxAmount"];
        if (data.HasMember("addToShop"))
            addToShop = (int)data["addToShop"];
        if (data.HasMember("minReputationLevel"))
            minReputationLevel = (int)data["minReputationLevel"];
        if (data.HasMember("shopUnlockMoneyEU"))
            shopUnlockMoneyEU = (int)data["shopUnlockMoneyEU"];
        if (data.HasMember("stealMoneyRU"))
            stealMoneyRU = (int)data["stealMoneyRU"];
        // Unlike the neighbouring float fields, stealChance has no int branch, so it needs a boxed
        // float.
        if (data.HasMember("stealChance"))
            stealChance = (float)data["stealChance"];
        if (data.HasMember("enginePower"))
        {
            // enginePower and engineMoment below also accept an int or a float.
            if (data["enginePower"].GetType() == typeof(int))
                enginePower = (int)data["enginePower"];
            else
                enginePower = (float)data["enginePower"];
        }
        if (data.HasMember("canUpgrade"))
            canUpgrade = (int)data["canUpgrade"];
        if (data.HasMember("engineMoment"))
        {
            if (data["engineMoment"].GetType() == typeof(int))
                engineMoment = (int)data["engineMoment"];
            else
                engineMoment = (float)data["engineMoment"];
        }

    }
}
#region DC_ShopCar
[System.Serializable]
public class DC_ShopCar
{
    public string name;
    public int id;
    public int mass;
    public string note;
    public string manufMotto;
    public string type;
    public int amount;
    public int typeID;
    public bool buyWithItems;
    public string stringID;
    public float timeTo100kph;
    public float enginePower;
    public int maxRating;
    public int slotID;
    public bool isDisabled;
    public int groupID;
    public int itemid;
    public int itemsCount;
    public int minRating;
    public bool isBreakable;
    public bool isLocked;
    public float engineMoment;
    public int maxSpeed;
    
    public DC_ShopAttrData attrs;
    /// <summary>
    /// Shared across all cars. It holds the largest maxRating seen by any SetData call and never
    /// decreases.
    /// </summary>
    public static int maxRatingCars;

    /// <summary>
    /// Most fields keep their old value when a key is absent; isLocked is the exception.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("name"))
            name = (string)data["name"];
        if (data.HasMember("mass"))
            mass = (int)data["mass"];
        if (data.HasMember("note"))
            note = (string)data["note"];
        if (data.HasMember("manufMotto"))
            manufMotto = (string)data["manufMotto"];
        if (data.HasMember("type"))
            type = (string)data["type"];
        if (data.HasMember("amount"))
            amount = (int)data["amount"];
        if (data.HasMember("typeID"))
            typeID = (int)data["typeID"];
        if (data.HasMember("buyWithItems"))
            buyWithItems = (bool)data["buyWithItems"];
        if (data.HasMember("stringID"))
            stringID = (string)data["stringID"];
        // Convert.ToSingle accepts any numeric boxed type, so this field does not need the
        // exact-type check used in DC_ShopAttrData.
        if (data.HasMember("timeTo100kph"))
            timeTo100kph = Convert.ToSingle(data["timeTo100kph"]);
        if (data.HasMember("enginePower"))
            enginePower = Convert.ToSingle(data["enginePower"]);
        if (data.HasMember("maxRating"))
            maxRating = (int)data["maxRating"];
        if (data.HasMember("slotID"))
            slotID = (int)data["slotID"];
        if (data.HasMember("isDisabled"))
            isDisabled = (bool)data["isDisabled"];
        if (data.HasMember("groupID"))
            groupID = (int)data["groupID"];
        if (data.HasMember("itemid"))
            itemid = (int)data["itemid"];
        if (data.HasMember("itemsCount"))
            itemsCount = (int)data["itemsCount"];
        if (data.HasMember("minRating"))
            minRating = (int)data["minRating"];
        if (data.HasMember("isBreakable"))
            isBreakable = (bool)data["isBreakable"];
        // A missing "isLocked" key resets the flag to false, so every update has to resend it to
        // keep a car locked.
        if (data.HasMember("isLocked"))
            isLocked = (bool)data["isLocked"];
        else
            isLocked = false;
        if (data.HasMember("engineMoment"))
            engineMoment = Convert.ToSingle(data["engineMoment"]);
        if (data.HasMember("maxSpeed"))
            maxSpeed = (int)data["maxSpeed"];

        if (data.HasMember("attrs"))
        {
            if (null == attrs)
                attrs = new DC_ShopAttrData();
            attrs.SetData((ExpandoObject)data["attrs"]);
        }

        // Runs after maxRating may have changed. For example, cars with maxRating 40 and then 65
        // leave maxRatingCars at 65, and a later car with 50 does not lower it.
        if (maxRatingCars < maxRating)
            maxRatingCars = maxRating;
    }
}

#endregion
[System.Serializable]
public class DC_ShopPart
{
    public string name;
    public int id;
    public string note;
    public int typeID;
    public string stringID;
    public int slotID;
    public bool isDisabled;
    public int groupID;
    public int itemid;
    public bool isBreakable;

    public DC_ShopAttrData attrs;
    /// <summary>
    /// The icons and carItem are not set by SetData and are left to other code.
    /// </summary>
    public Texture icon;
    public Texture iconFull;
    public DC_CarItemData carItem;

    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("name"))
            name = (string)data["name"];
        if (data.HasMember("note"))
            note = (string)data["note"];
        if (data.HasMember("typeID"))
            typeID = (int)data["typeID"];
        if (data.HasMember("stringID"))
            stringID = (string)data["stringID"];
        if (data.HasMember("slotID"))
            slotID = (int)data["slotID"];
        if (data.HasMember("isDisabled"))
            isDisabled = (bool)data["isDisabled"];
        if (data.HasMember("groupID"))
            groupID = (int)data["groupID"];
        if (data.HasMember("itemid"))
            itemid = (int)data["itemid"];
        if (data.HasMember("isBreakable"))
            isBreakable = (bool)data["isBreakable"];

        if (data.HasMember("attrs"))
        {
            if (null == attrs)
                attrs = new DC_ShopAttrData();
            attrs.SetData((ExpandoObject)data["attrs"]);
        }
        // The fallback applies only when name is exactly the empty string; a null name stays null.
        // For example, name "" and stringID "x" gives name "x".
        if (name == string.Empty) name = stringID;

    }
}

/// <summary>
/// Field container with no parsing of its own; it derives from DataClass like the other request and
/// response types.
/// </summary>
public class DC_ShopBuy : DataClass
{
    public float carPower;
    public int groupID;
    public int itemID;
    public int itemReputation;
    public string itemName;
    public float carRating;
    public float carMass;
    public float carMoment;
}

[System.Serializable]
public class DC_CarData
{
    public string name;
    public int id;
    public bool hasVinyl;
    public int mass;
    public int vinylID;
    public float momentMax;
    public int rpmMax;
    public bool vinylSet;
    public int rpmMaxModel;
    public float momentAbsoluteMax;
    public float enginePower;
    public float vinylRaceScaleX;
    public float vinylRaceScaleY;
    public int modelMaxSpeed;
    public int modelID;
    public int colorID;
    public int priceEU;
    public int priceRU;
    public int numItems;
    public float momentModel;
    public float momentBase;
    public int rpmMaxMax;
    public float engineMoment;
    public float momentBonus;
    public int maxSpeed;
    public int vinylRaceOffsetX;
    public int vinylRaceOffsetY;
    public int diskID;

	public DC_CarData()
	{}

	/// <summary>
	/// Copies every field one by one. All fields are value types or strings, and strings are
	/// immutable, so later changes to either object do not affect the other.
	/// </summary>
	public DC_CarData Clone()
	{
		DC_CarData newItem = new DC_CarData();

		newItem.name = this.name;
		newItem.id = this.id;
		newItem.hasVinyl = this.hasVinyl;
		newItem.mass = this.mass;
		newItem.vinylID = this.vinylID;
		newItem.momentMax = this.momentMax;
		newItem.rpmMax = this.rpmMax;
		newItem.vinylSet = this.vinylSet;
		newItem.rpmMaxModel = this.rpmMaxModel;
		newItem.momentAbsoluteMax = this.momentAbsoluteMax;
		newItem.enginePower = this.enginePower;
		newItem.vinylRaceScaleX = this.vinylRaceScaleX;
		newItem.vinylRaceScaleY = this.vinylRaceScaleY;
		newItem.modelMaxSpeed = this.modelMaxSpeed;
		newItem.modelID = this.modelID;
		newItem.colorID = this.colorID;
		newItem.priceEU = this.priceEU;
		newItem.priceRU = this.priceRU;
		newItem.numItems = this.numItems;
		newItem.momentModel = this.momentModel;
		newItem.momentBase = this.momentBase;
		newItem.rpmMaxMax = this.rpmMaxMax;
		newItem.engineMoment = this.engineMoment;
		newItem.momentBonus = this.momentBonus;
		newItem.maxSpeed = this.maxSpeed;
		newItem.vinylRaceOffsetX = this.vinylRaceOffsetX;
		newItem.vinylRaceOffsetY = this.vinylRaceOffsetY;
		newItem.diskID = this.diskID;
		
		return newItem;
	}
}

[System.Serializable]
public class DC_CarItemData : DataClass
{
    public string name;
    public int id;
    public int life;
    public int itemid;
    public bool isBreakable;
    public int typeID;
    public int lvl;
    public int mexp;
    public string stringID;
    public int grade;
    public int groupID;
    public int exp;
    public int slotID;
    public int timeLeft;
    public DC_ShopAttrData attrs;
    public Texture icon;
    public int repairPrice;
}

[System.Serializable]
public class DC_Calendar : DataClass
{
    public List<DC_GlobalInfo> list;
    public ArrayList rawList;
    /// <summary>
    /// Both sale flags start false in the constructor and are only ever set to true by SetData.
    /// </summary>
    public bool WalletSale { get; private set; }
    public bool PremiumSale { get; private set; }
    /// <summary>
    /// Three slots, filled from price0 to price2 when a "premium.price" entry is parsed. Otherwise
    /// they stay 0.
    /// </summary>
    private int[] mPremiumPrices = new int[3];
    public int[] PremiumPrices 
    { 
        get { return mPremiumPrices; }
        private set { mPremiumPrices = value; }
    }

    public DC_Calendar()
    {
        WalletSale = false;
        PremiumSale = false;
    }

    /// <summary>
    /// Each call replaces list and rawList with the new "list" payload, while WalletSale,
    /// PremiumSale and PremiumPrices keep any values set by earlier calls.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("list"))
        {
            rawList = (ArrayList)data["list"];

            list = new List<DC_GlobalInfo>();
            foreach (ExpandoObject item in rawList)
            {
                DC_GlobalInfo newItem = new DC_GlobalInfo();
                newItem.SetData(item);
                list.Add(newItem);
                // A "payment.money" entry counts as a wallet sale only if it carries params.
                if (newItem.type == "payment.money" && item.HasMember("params"))
                {
                    WalletSale = true;
                }
                else if (newItem.type == "premium.price")
                {
                    PremiumSale = true;
                    // A "premium.price" entry must carry params with int values price0, price1 and
                    // price2; this path does not check for them. A later entry of this type
                    // overwrites the prices.
                    ExpandoObject prices = (ExpandoObject)item["params"];
                    PremiumPrices[0] = (int)prices["price0"];
                    PremiumPrices[1] = (int)prices["price1"];
                    PremiumPrices[2] = (int)prices["price2"];

                }
            }
            // Sorting happens after all entries are added, so the newest (highest id) entries come
            // first.
            list.Sort(CompareNews);
        }
    }

    /// <summary>
    /// Returns the first entry of the given type, which after sorting is the one with the highest
    /// id, or null. SetData must have run with a "list" key, or list is null.
    /// </summary>
    public DC_GlobalInfo GetInfo( string type )
    {
        foreach( DC_GlobalInfo info in list )
        {
            if( info.type == type )
                return info;
        }

        return null;
    }


    /// <summary>
    /// Descending by id because the arguments are swapped: ids 3 and 7 compare as 7 vs 3, so 7
    /// sorts first. The ints are widened to float before comparing.
    /// </summary>
    private int CompareNews(DC_GlobalInfo info1, DC_GlobalInfo info2)
    {
        float id1 = info1.id;
        float id2 = info2.id;
        return id2.CompareTo(id1);

    }

}

[System.Serializable]
public class DC_RaceChallenged : DataClass
{
    public int challengerID;
    public string networkid;
    public DC_NetworkInfo networkinfo;
    public int raceType;
    public int bet;
    public int betCurrency;
}

[System.Serializable]
public class DC_GlobalInfo 
{
    public string type;
    public int id;

    public DC_GlobalInfoParams param;

    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("type"))
            type = (string)data["type"];

        // Convert.ToInt32 accepts any numeric boxed type or a numeric string, unlike the exact
        // unboxing casts in the shop classes.
        if (data.HasMember("id"))
            id = Convert.ToInt32(data["id"]);

        if (data.HasMember("params"))
        {
            // An existing params object is reused, so keys absent from a later payload keep their
            // earlier values.
            if (null == param)
                param = new DC_GlobalInfoParams();
            param.SetData((ExpandoObject)data["params"]);
        }
    }
     

}

public class DC_GlobalInfoParams
{
    /// <summary>
    /// Prices default to 0, so a key that was never sent reads as 0.
    /// </summary>
    public int price = 0;
    public int price0 = 0;
    public int price1 = 0;
    public int price2 = 0;
    public int price3 = 0;
    public int price4 = 0;
    public int price5 = 0;

    public bool shopButton;
    public string buttonGoto;

    public int gotoModelID;

    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("price"))
            price = Convert.ToInt32(data["price"]);
        if (data.HasMember("price0"))
            price0 = Convert.ToInt32(data["price0"]);
        if (data.HasMember("price1"))
            price1 = Convert.ToInt32(data["price1"]);
        if (data.HasMember("price2"))
            price2 = Convert.ToInt32(data["price2"]);
        if (data.HasMember("price3"))
            price3 = Convert.ToInt32(data["price3"]);
        if (data.HasMember("price4"))
            price4 = Convert.ToInt32(data["price4"]);
        if (data.HasMember("price5"))
            price5 = Convert.ToInt32(data["price5"]);
        if (data.HasMember("shopButton"))
            shopButton = Convert.ToBoolean(data["shopButton"]);
        // Both "goto" and "gotoModelID" write buttonGoto. When both are present, the gotoModelID
        // value wins because it is assigned last.
        if (data.HasMember("goto"))
            buttonGoto = Convert.ToString(data["goto"]);
		if (data.HasMember("gotoModelID"))
			buttonGoto = Convert.ToString(data["gotoModelID"]);
    }

}

[System.Serializable]
public class DC_UserDailyMoney
{
    public float moneyRU;
    public float moneyEU;
    public int day;
    public float amountRU;
    public float amountEU;
    public List<int> rewardsRU;
    public List<int> rewardsEU;

    /// <summary>
    /// Scalars are converted with Convert, so int, float or double payloads all work.
    /// </summary>
    public void SetData(ExpandoObject data)
    {
        if (data.HasMember("moneyRU"))
            moneyRU = Convert.ToSingle(data["moneyRU"]);
        if (data.HasMember("moneyEU"))
            moneyEU = Convert.ToSingle(data["moneyEU"]);
        if (data.HasMember("day"))
            day = Convert.ToInt32(data["day"]);
        if (data.HasMember("amountRU"))
            amountRU = Convert.ToSingle(data["amountRU"]);
        if (data.HasMember("amountEU"))
            amountEU = Convert.ToSingle(data["amountEU"]);
        if (data.HasMember("rewardsRU"))
        {
            // Each reward key builds a new list instead of appending, and every element is
            // converted to int. A missing key leaves the earlier list in place.
            rewardsRU = new List<int>();
            ArrayList list = (ArrayList)data["rewardsRU"];
            foreach (object item in list)
            {
                rewardsRU.Add( Convert.ToInt32(item) );
            }
        }
        if (data.HasMember("rewardsEU"))
        {
            rewardsEU = new List<int>();
            ArrayList list = (ArrayList)data["rewardsEU"];
            foreach (object item in list)
            {
                rewardsEU.Add(Convert.ToInt32(item));
            }
        }

    }
    
}

/// <summary>
/// Container for a gamble response: the super winner, the list of winners and the time left.
/// </summary>
[System.Serializable]
public class DC_GambleGet : DataClass
{
    public DC_GambleWinner superWinner;
    public List<DC_GambleWinner> winnersList;
    public float timeLeft;
    public string _type;
}

[System.Serializable]
public class DC_GambleWinner
{
    public string networkid;
    public string time;
    public DC_NetworkInfo networkinfo;
    public DC_GambleRollPrize prize;
    public int reputation;
}

[System.Serializable]
public class DC_GambleRoll : DataClass
{
    public List<DC_GambleRollPrize> prizes;
}

/// <summary>
/// One possible prize. isSuper is an int flag rather than a bool.
/// </summary>
[System.Serializable]
public class DC_GambleRollPrize
{
    public string stringID;
    public float price;
    public string type;
    public int id;
    public int amount;
    public bool postWall;
    public bool addToWinners;
    public int isSuper;
}

[System.Serializable]
public class DC_LotteryWin
{
	public string iconName;
	public string price;
	public string lastPrice;
	public int addMoneyRU;
	public int addMoneyEU;
    public int addReputation;
}


[System.Serializable]
public class DC_RaceChallenge
{
	public string networkid;
	public string id;
	public int raceType;
    public int betCurrency;
	public int bet;
}

/// <summary>
/// Request body for an online check. count and list are separate fields, and nothing here keeps
/// count equal to list.Count.
/// </summary>
public class DC_CheckOnlineSend
{
    public int count;
    public List<string> list;

}

public class DC_CheckOnlineGet
{
    public List<DC_CheckOnlineGetItem> list;
}

/// <summary>
/// One result from an online check: the network id with its rating and an on flag.
/// </summary>
public class DC_CheckOnlineGetItem
{
    public string networkid;
    public int rating;
    public bool on;
}
