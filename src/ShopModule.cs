/*
 * Keeps the shop catalog in a scene component and serves static lookups over it. Each static
 * method finds the component with FindObjectOfType on first use and caches it. The catalog is
 * filled from each ResponseShopGet event, and the static loaded flag turns true once that data
 * holds at least one car; nothing here sets it back to false.
 */
using UnityEngine;
using CyroNor;

public class ShopModule : GameEvent
{
	public static bool loaded = false;

	private static ShopModule module;
	
	#region fields
	public DC_ShopData data;
	#endregion fields
	
	#region actions
	/// <summary>
	/// Returns the id of the first group with that name, or 0 when none matches.
	/// </summary>
	public static int GetGroupID(string groupName)
	{
		if(module == null)
			module = FindObjectOfType<ShopModule>();
		
		foreach(DC_ShopGroup group in module.data.groups)
		{
			if(group.name == groupName)
				return group.id;
		}
		
		return 0;
	}
	
	public static DC_ShopGadget GetGadget(string stringID)
	{
		if(module == null)
			module = FindObjectOfType<ShopModule>();
		return module.data.GetGadgetByName(stringID);
	}

	public static DC_ShopGadget GetGadgetByID(int id)
	{
		if(module == null)
			module = FindObjectOfType<ShopModule>();
		return module.data.GetGadget(id);
	}
	
	public static DC_ShopPart GetPartByID(int id)
	{
		if(module == null)
			module = FindObjectOfType<ShopModule>();
		return module.data.GetPart(id);
	}

	public static bool ThisGadget(int id)
	{
		if(module == null)
			module = FindObjectOfType<ShopModule>();
		
		foreach (DC_ShopGadget gadget in module.data.gadgets)
		{
			if (gadget.id == id)
			{
				return true;
			}
		}
		
		return false;
	}
	#endregion actions
	
	#region GameEvent
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
			case ClientEvent.ResponseShopGet:
				data.SetData((ExpandoObject)args[0]);
				
				GameEventDispatcher.GameEvent(ClientEvent.ShopDataUpdated);

				if(data.cars != null && data.cars.Count > 0)
				    loaded = true;
				
				break;        
		}
    }
	#endregion GameEvent
}
