/*
 * Fills one parts-shop tile from a DC_ShopPart: price, profit, power or mass, icon, grade lights,
 * and the installing or fully-upgraded state. A null carItem means the part is not owned yet.
 * Otherwise its grade and timeLeft decide whether Select offers an upgrade or a paid fast install,
 * or whether the button is disabled as fully upgraded. An icon missing from the part is loaded by
 * stringID and cached back on the part. The dialog Yes callbacks send the buy, upgrade or
 * fast-install request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UIPartsShopItem : MonoBehaviour
{
	private const string PART_IMAGE_PATH = "shopitems/%model%.png";
	
    public UILabel labelName;
	public UILabel labelPrice;
    public UILabel labelReputation;
	public UILabel labelPower;
	public UITexture texture;
	public UIButton button;
    public GameObject upgrade;
    public GameObject points;
    public GameObject upgradeFull;
    public List<GameObject> lightPoints;
	public Transform rootSaleIcon;

    private DC_ShopPart part;
    private string iconName;
    private string price;

	public void SetData(DC_ShopPart part)
	{
		this.part = part;
		button.enabled = true;
        upgradeFull.SetActive( false );
        // An unowned part is priced at upgrade level 0 and an owned one at its next grade. A part
        // with canUpgrade 0 uses the full-upgrade price in both cases.
        if (part.carItem == null)
        {
            if (part.attrs.canUpgrade == 0)
            {
                price = TextUtil.GetPriceUpgradeFull(part.attrs);
            }
            else
            {
                price = TextUtil.GetPriceUpgrade(part.attrs, 0);
            }
        }
        else
        {
            if (part.attrs.canUpgrade == 0)
            {
                price = TextUtil.GetPriceUpgradeFull(part.attrs);
            }
            else
            {
                price = TextUtil.GetPriceUpgrade(part.attrs, part.carItem.grade + 1);
            }
        }

		labelName.text = part.name;
		labelPrice.text = price;
        labelReputation.text = TextUtil.GetPartProfit(part.attrs);
        // Euro prices get an NGUI colour tag prefix. The test looks for the localized currency
        // word inside the formatted text.
        if (!string.IsNullOrEmpty(labelPrice.text))
		{
			if (labelPrice.text.Contains(LocaleManager.GetString("MONEY_EUR")))
			{
				labelPrice.text = "[01bdfe]" + labelPrice.text;
			}
		}
		
		// Power and mass are not exclusive: when both are positive, the mass text wins because it
		// is written last. A grade of -1 marks an unowned part.
		if (part.attrs.enginePower > 0)
		{
			int grade = -1;
            if (part.carItem != null)
			{
				grade = part.carItem.grade;
			}
			labelPower.text = TextUtil.GetPartPower(grade, part.attrs);
		}
		if (part.attrs.mass > 0)
		{
			labelPower.text = TextUtil.GetPartMass(part.attrs);
        }
        if (part.attrs.enginePower == 0 && part.attrs.mass == 0) {
            labelPower.text = string.Empty;
        }

		if (part.icon != null)
		{
			texture.mainTexture = part.icon;
		}
		else
		{
			iconName = part.stringID;
			// The stringID fills the %model% placeholder, so an ID of abc loads shopitems/abc.png
			// under AppConfig.AssetsPath.
			string url = AppConfig.AssetsPath + PART_IMAGE_PATH.Replace("%model%", iconName);
            ImageLoader.Load(url, SetIcon);
		}

        points.SetActive(part.carItem != null);
        if (part.carItem != null)
        {
            if (part.carItem.attrs.canUpgrade == 0)
            {
                // A non-upgradable owned part is forced to grade 3 on part.carItem itself, so the
                // block below shows it as fully upgraded.
                part.carItem.grade = 3;
                points.SetActive(false);
            }
            else
            {
                points.SetActive(true);
                int i = 0;
                foreach (GameObject point in lightPoints)
                {
                    // Point i lights when grade >= i, so grade 0 lights the first point and grade
                    // 2 lights the first three.
                    point.SetActive(part.carItem.grade >= i);
                    i++;
                }
            }

            if (part.carItem.grade == 3)
            {
                // Grade 3 counts as finished only once the install timer has run out, except for
                // non-upgradable parts, which always count.
                if ((part.carItem.timeLeft == 0 && part.carItem.attrs.canUpgrade != 0) || (part.carItem.attrs.canUpgrade == 0))
                {
                    upgradeFull.SetActive(true);
                    button.enabled = false;
                    labelPrice.text = LocaleManager.GetString("SHOP_ITEM_FULLY_UPGRADED");
                }
            }
        }

        // An install in progress swaps the icon for the upgrade indicator and shows the installing
        // text, overriding the fully-upgraded text set above.
        if (part.carItem != null && part.carItem.timeLeft > 0 && part.carItem.attrs.canUpgrade != 0)
        {
            upgrade.SetActive(true);
            texture.gameObject.SetActive(false);
            labelPrice.text = LocaleManager.GetString("SHOP_ITEM_INSTALLING");
        }
        else
        {
            upgrade.SetActive(false);
            texture.gameObject.SetActive(true);
        }

		TextUtil.SetSaleIcon(part.attrs.onSale, rootSaleIcon);
    }

    private void SetIcon(DataImage data)
    {
        // Caches the texture on the part, so a later SetData with the same part skips the
        // download.
        part.icon = data.texture;
        texture.mainTexture = part.icon;
    }

	public void Select()
	{
        if (part.carItem == null)
        {
            DC_DialogData data = new DC_DialogData();
            data.icon = part.icon;
            data.text = part.note;
            data.title = part.name;
            data.price = price;
            data.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_BUY");
            data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
            data.callBackYes = Upgrade;
            GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);
        }
        else
        {
            // While an install is running, Select offers a fast install at the player's
            // carItemInstallPrice instead of another upgrade.
            if (part.carItem.timeLeft > 0)
            {
                DC_DialogData data = new DC_DialogData();
                data.icon = part.icon;
                Player player = UnityEngine.Object.FindObjectOfType<Player>();
                data.title = LocaleManager.GetString("ITEM_FAST_INSTALL_TITLE");
                data.text = LocaleManager.GetString("ITEM_FAST_INSTALL_INFO").Replace("%item%", part.name);
                data.price = TextUtil.GetPriceEUR(player.userInfo.carItemInstallPrice);
                data.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_FASTINSTALL");
                data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
                data.callBackYes = Install;
                GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);
            }
            else
            {
                DC_DialogData data = new DC_DialogData();
                data.icon = part.icon;
                data.text = LocaleManager.GetString("SHOP_UPGRADE_TEXT");
                data.title = part.name;
                data.price = price;
                data.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_BUY");
                data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
                data.callBackYes = Upgrade;
                GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);
            }
        }
	}

    void Upgrade()
    {
        // Buying sends only the item id; upgrading sends the whole part.
        if (part.carItem == null)
        {
            Request.ShopBuy(part.itemid);
        }
        else
        {
            Request.UpgradeCarItem(part);
        }
    }
    void Install()
    {
        Request.FastInstall(part);
    }

}
