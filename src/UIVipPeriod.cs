/*
 * Fills one premium-period tile from the key "0", "1" or "2": the day count comes from locale, and
 * one price goes into both the button caption and the card label. Without a "premium.price"
 * calendar entry, prices come from locale. With the entry, they come from sale prices during a
 * sale or from the entry's parameters otherwise, with a locale fallback for negative values.
 */
using UnityEngine;
using CyroNor.Utils;
using System.Collections.Generic;

// Premium period component
public class UIVipPeriod : MonoBehaviour {
	public UILabel labelButton;			// Button caption
	public UILabel labelCardPrice;		// Premium card price
	public UILabel labelCardDay;		// Premium card days

    private static Dictionary<string, int> pq;

	public void SetData(string value){
		// Premium card days
		labelCardDay.text = LocaleManager.GetString("PREMIUM_WINDOW_CARD_DAYS_" + value);

        // Prices
		DC_GlobalInfo globalInfo = Player.instance.calendar.GetInfo("premium.price");

		// If there is no special prices
		if(globalInfo == null){
			// Button caption
			labelButton.text = LocaleManager.GetString("PREMIUM_WINDOW_PERIOD_" + value).Replace("%price%", LocaleManager.GetInt("PREMIUM_WINDOW_PRICE_" + value).ToString());
			// Premium card price
			labelCardPrice.text = LocaleManager.GetString("PREMIUM_WINDOW_CARD_PRICE").Replace("%price%", LocaleManager.GetInt("PREMIUM_WINDOW_PRICE_" + value).ToString());
		}
		// There is a special price
		else {
            // Sale prices override the entry's parameters while PremiumSale is set; e.g. key "1"
            // with sale price -1 falls back to PREMIUM_WINDOW_PRICE_1 from locale.
            int price;
            switch(value) {
                // Key "0" has no negative-price fallback, so its value is shown as it is.
                case "0":
                    if (Player.instance.calendar.PremiumSale) {
                        price = Player.instance.calendar.PremiumPrices[0];
                    }
                    else {
                        price = globalInfo.param.price0;
                    }
                    break;
                case "1":
                    if (Player.instance.calendar.PremiumSale) {
                        price = Player.instance.calendar.PremiumPrices[1];
                    }
                    else {
                        price = globalInfo.param.price1;
                    }
                    if (price < 0) {
                        price = LocaleManager.GetInt("PREMIUM_WINDOW_PRICE_" + value);
                    }
                    break;
                case "2":
                    if (Player.instance.calendar.PremiumSale) {
                        price = Player.instance.calendar.PremiumPrices[2];
                    }
                    else {
                        price = globalInfo.param.price2;
                    }
                    if (price < 0) {
                        price = LocaleManager.GetInt("PREMIUM_WINDOW_PRICE_" + value);
                    }
                    break;
                default:
                    // Any other key returns after setting only the days label, leaving both price
                    // labels as they were.
                    return;
            }

            // Button caption
			labelButton.text = LocaleManager.GetString("PREMIUM_WINDOW_PERIOD_" + value).Replace("%price%", price.ToString());
			// Premium card price
			labelCardPrice.text = LocaleManager.GetString("PREMIUM_WINDOW_CARD_PRICE").Replace("%price%", price.ToString());
		}
	}
}
