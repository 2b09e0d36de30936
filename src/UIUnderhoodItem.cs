/*
 * Renders one part tile under the hood and handles clicks on it. SetData fills the labels, shows a
 * cached or loaded icon, lights the grade points and picks a damage frame from life. An icon
 * loaded by path is stored back on the part data, so later tiles for that part reuse it.
 * OnItemClick chooses between fast install, repair, a steal in a friend's garage, or nothing,
 * based on install time and life.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UIUnderhoodItem : MonoBehaviour
{
	/// <summary>
	/// LoadImage replaces %model% with the part's stringID.
	/// </summary>
	private const string PART_IMAGE_PATH = "shopitems/%model%.png";
	
	public UILabel labelName;
	public UILabel labelReputation;
	public UILabel labelPower;
	public UITexture texture;
	public List<GameObject> lightPoints;
	public GameObject frameGreen;
	public GameObject frameYellow;
	public GameObject frameRed;
	
	private DC_CarItemData	part;
	/// <summary>
	/// Icon name for the pending load; it is set only when the part has no icon yet.
	/// </summary>
	private string			iconName;
	
	
	public void SetData(DC_CarItemData part)
	{
		this.part = part;
		
		labelName.text = part.name;
		labelReputation.text = TextUtil.GetPartProfit(part.attrs);
		labelPower.text = TextUtil.GetPartPower(part.grade, part.attrs);
		
		if (part.icon != null)
			texture.mainTexture = part.icon;
		else
		{
			iconName = part.stringID;
			LoadImage();
		}

		// Parts that cannot be upgraded get grade 3 written onto the part data itself, which
		// lights the points up to index 3.
		if (part.attrs.canUpgrade == 0)
			part.grade = 3;
		
		int count = 0;
		foreach (GameObject point in lightPoints)
		{
			// Grade g lights points 0 through g, so grade 0 still lights one point.
			point.SetActive(part.grade >= count);
			count ++;
		}
		
		// While a part is installing, its stats, image and damage frames are hidden.
		if(part.timeLeft > 0)
		{
			labelReputation.enabled = false;
			labelPower.enabled = false;
			texture.gameObject.SetActive(false);
			frameGreen.SetActive(false);
			frameYellow.SetActive(false);
			frameRed.SetActive(false);
		}
		else
		{
			labelReputation.enabled = true;
			labelPower.enabled = true;
			texture.gameObject.SetActive(true);
			
			// Frames by life: above 50 shows none, above 20 green, above 0 yellow, and anything
			// else red.
			if(part.life > 50)
			{
				frameGreen.SetActive(false);
				frameYellow.SetActive(false);
				frameRed.SetActive(false);
			}
			else
			if(part.life > 20)
			{
				frameGreen.SetActive(true);
				frameYellow.SetActive(false);
				frameRed.SetActive(false);
			}
			else
			if(part.life > 0)
			{
				frameGreen.SetActive(false);
				frameYellow.SetActive(true);
				frameRed.SetActive(false);
			}
			else
			{
				frameGreen.SetActive(false);
				frameYellow.SetActive(false);
				frameRed.SetActive(true);
			}
		}
	}
	
	private void LoadImage()
	{
		string path = AppConfig.AssetsPath + PART_IMAGE_PATH.Replace("%model%", iconName);
		ImageLoader.Load(path, SetIcon);
	}
	
	void SetIcon (DataImage data) 
	{
		// Stored on the part so that later SetData calls skip the load.
		part.icon = data.texture;
		texture.mainTexture = part.icon;
	}
	
	public void OnItemClick()
	{
		DC_DialogData dialog = new DC_DialogData();

		dialog.icon = part.icon;
		
		if (part.timeLeft > 0)
		{
			Player player = FindObjectOfType<Player>();
			dialog.title		= LocaleManager.GetString("ITEM_FAST_INSTALL_TITLE");
			dialog.text			= LocaleManager.GetString("ITEM_FAST_INSTALL_INFO").Replace("%item%", part.name);
			// The fast-install price comes from a Player found in the scene, not from the part.
			dialog.price		= TextUtil.GetPriceEUR(player.userInfo.carItemInstallPrice);
			dialog.textYes		= LocaleManager.GetString("BTN_MSG_WINDOW_FASTINSTALL");
			dialog.textNo		= LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
			dialog.callBackYes	= CallInstall;
		}
		else if (part.life < 100)
		{
			if (Player.curFriend == null)
			{
				dialog.title		= LocaleManager.GetString("ITEM_CRASHED_WIN_CAPTION");
				// Damage is shown as 100 minus life, so life 70 shows 30.
				dialog.text			= LocaleManager.GetString("ITEM_REPAIR_WIN_TEXT").Replace("%crash%", (100 - part.life).ToString());
				dialog.price		= LocaleManager.GetString("ITEM_REPAIR_WIN_PRICE").Replace("%price%", part.repairPrice.ToString(Global.MoneyFormatter));
				dialog.textYes		= LocaleManager.GetString("BTN_MSG_WINDOW_REPAIR");
				dialog.textNo		= LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
				dialog.callBackYes	= CallRepair;
			}
			else
			{
				// In a friend's garage a damaged part is a steal target. The request goes out
				// directly with no dialog, or the crowbar gadget window opens when the player has
				// no crowbar.
				if (hasCrowbar())
				{
					Request.Steal(Player.curFriend.userInfo.infoUID, Player.curFriend.userInfo.currentCarID, part.stringID);
				}
				else
				{
					UIGadgets.ShowWindow(UIGadgets.STRINGID_CROWBAR);
				}
				return;
			}
		}
		else
		{
			// Installed parts at full life open nothing.
			dialog = null;
		}
		
		if (dialog != null)
			GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dialog);
	}
	
	
	private void CallInstall()
	{
		Request.FastInstall(part);
	}
	
	
	private void CallRepair()
	{
		Request.Repair(part);
	}


	private bool hasCrowbar()
	{
		// Checks the player's own inventory, not the friend's.
		foreach (DC_ShopGadget gadget in Player.Data.userInfo.inventory)
			if (gadget.stringID.Equals(UIGadgets.STRINGID_CROWBAR)) return true;

		return false;
	}
}
