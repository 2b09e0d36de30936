/*
 * Runs the paint and disk carousel of the styling scene. Paints and Disks set the state and
 * rebuild the items from the ShopModule catalogue. UpdateList then marks owned items and springs
 * the scroll panel to the car's current choice. Show and Hide fade the panel on SceneSetted and
 * set the static show flag that UIStylingItem checks before reacting to input.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;

public class UIStyling : GameEvent
{
    public static bool show;

	public UIPanel panel;
	public UIStylingItem prefItem;
	public Transform rootItems;
	public UIButton buttonVinyls;

	private StylingState curState;
	private Player player;
	private ShopModule shop;
	List<UIStylingItem> items;
	
	void Start()
	{
		prefItem.gameObject.SetActive(false);
		buttonVinyls.isEnabled = false;
		// items is still null here, so this call returns at once. The list is first built by
		// Paints or Disks.
		UpdateList();
	}

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.SceneSetted:
                GarageSceneType type = (GarageSceneType)(int)args[0];
                if (type == GarageSceneType.Styling)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
                break;
            case ClientEvent.PlayerDataChanged:
                UpdateList();
                break;
            case ClientEvent.StylingDiskSet:
                int id = (int)args[0];

                // The disk request goes out only when the id differs from the fitted disk.
                if (player.userInfo.carDiskID != id)
                {
                    Request.SetDisks(id);
                }
                break;
        }
    }

	public void Show()
	{
        show = true;
        panel.GetComponent<TweenAlpha>().PlayForward();
	}

    public void Hide()
    {
        show = false;
        panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	/// <summary>
	/// Player and ShopModule are looked up once and reused; UpdateList relies on player being set
	/// here.
	/// </summary>
	private void CreateList()
	{
		if (player == null)
		{
			player = FindObjectOfType<Player>();
		}
		if (shop == null)
		{
			shop = FindObjectOfType<ShopModule>();
		}

		Lib.RemoveObjects(rootItems);
		items = new List<UIStylingItem>();
		// The Vinyls state matches neither branch and yields an empty list.
		if (curState == StylingState.Paints)
		{
			foreach (DC_ShopPart part in shop.data.colors)
			{
				UIStylingItem item = Lib.AddObject<UIStylingItem>(prefItem, rootItems, true);
				item.SetData(part, curState);
				items.Add(item);
			}
		}
		if (curState == StylingState.Disks)
		{
			foreach (DC_ShopPart part in shop.data.disks)
			{
				UIStylingItem item = Lib.AddObject<UIStylingItem>(prefItem, rootItems, true);
				item.SetData(part, curState);
				items.Add(item);
			}
		}
		rootItems.GetComponent<UIGrid>().Reposition();
		UpdateList();
	}

	private void UpdateList()
	{
        if (items == null)
        {
            return;
        }
		bool set = false;
		foreach (UIStylingItem item in items)
		{
			bool bought = false;
			if (curState == StylingState.Paints)
			{
				// For paints, only the fitted colour counts as bought. Disks count as bought when
				// listed in carDisks, while centring follows carDiskID.
				if (item.shopItem.attrs.colorID == player.userInfo.carColorID)
				{
					bought = true;
					// The panel moves opposite to its children, so its target is the item's
					// negated x. When several items match, the last one wins.
					Vector3 pos = item.transform.localPosition;
					pos.x = -pos.x;
					rootItems.parent.GetComponent<SpringPanel>().target = pos;
					rootItems.parent.GetComponent<SpringPanel>().enabled = true;
					set = true;
				}
			}
			if (curState == StylingState.Disks)
			{
				foreach (int diskID in player.userInfo.carDisks)
				{
					if (item.shopItem.attrs.diskID == diskID)
					{
						bought = true;
						break;
					}
				}
				if (item.shopItem.attrs.diskID == player.userInfo.carDiskID)
				{
					Vector3 pos = item.transform.localPosition;
					pos.x = -pos.x;
					rootItems.parent.GetComponent<SpringPanel>().target = pos;
					rootItems.parent.GetComponent<SpringPanel>().enabled = true;
					set = true;
				}
			}
			item.bought.SetActive(bought);
			item.button.gameObject.SetActive(!bought);
		}
		// Without a match the first item is centred, which needs a non-empty list.
		if (!set)
		{
			Vector3 pos = items[0].transform.localPosition;
			pos.x = -pos.x;
			rootItems.parent.GetComponent<SpringPanel>().target = pos;
			rootItems.parent.GetComponent<SpringPanel>().enabled = true;
		}
	}

	public void Paints()
	{
		curState = StylingState.Paints;
		CreateList();
	}
	public void Disks()
	{
		curState = StylingState.Disks;
		CreateList();
	}
	public void Vinyls()
	{
	}
}
