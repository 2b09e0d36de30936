using System;
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// Text of the figures the labels show. Money is grouped by thousands and followed by the
/// currency name, e.g. 12500 euros give "12 500 " + MONEY_EUR; car figures fill the %value% of
/// their SHOP_*_VALUE strings.
/// </summary>
public static class TextUtil
{
	/// <summary>
	/// Share of a part's value reached at each grade (as in DC_UserInfo.GetAddRating): a part is
	/// bought at grade 0 for 0.2 of its price and each upgrade costs the step to the next share,
	/// so grades 0 to 3 add up to the full price.
	/// </summary>
	private static readonly float[] GRADE_RATE = { 0.2f, 0.3f, 0.5f, 1f, 1.1f };

	public static string FormatPriceValue(int value)
	{
		return value.ToString("N", Global.MoneyFormatter);
	}

	public static string GetRUR(int value)
	{
		return FormatPriceValue(value) + " " + LocaleManager.GetString("MONEY_RUR");
	}

	public static string GetEUR(int value)
	{
		return FormatPriceValue(value) + " " + LocaleManager.GetString("MONEY_EUR");
	}

	public static string GetPriceInt(int value)
	{
		return GetRUR(value);
	}

	public static string GetPriceEUR(int value)
	{
		return GetEUR(value);
	}

	/// <summary>
	/// Items priced in euros show the euro price, the others the rouble price.
	/// </summary>
	public static string GetPrice(DC_ShopAttrData attrs)
	{
		return attrs.priceEU > 0 ? GetEUR(attrs.priceEU) : GetRUR((int)attrs.priceRU);
	}

	public static string GetPrice(DC_CarData car)
	{
		return car.priceEU > 0 ? GetEUR(car.priceEU) : GetRUR(car.priceRU);
	}

	public static string GetPriceUpgradeFull(DC_ShopAttrData attrs)
	{
		return GetPrice(attrs);
	}

	/// <summary>
	/// Price of taking a part to a grade, e.g. grade 3 of a 1000 rouble part costs 500.
	/// </summary>
	public static string GetPriceUpgrade(DC_ShopAttrData attrs, int grade)
	{
		float share = GRADE_RATE[grade] - (grade > 0 ? GRADE_RATE[grade - 1] : 0f);
		return attrs.priceEU > 0 ? GetEUR(Mathf.RoundToInt(attrs.priceEU * share)) : GetRUR(Mathf.RoundToInt(attrs.priceRU * share));
	}

	public static string GetPartProfit(DC_ShopAttrData attrs)
	{
		return "+" + Mathf.RoundToInt(attrs.reputation);
	}

	/// <summary>
	/// Power a part gives at its grade; a part not owned yet (grade -1) shows its grade 0 power.
	/// </summary>
	public static string GetPartPower(int grade, DC_ShopAttrData attrs)
	{
		return LocaleManager.GetString("SHOP_POWER_VALUE").Replace("%value%", "+" + Mathf.RoundToInt(attrs.enginePower * GRADE_RATE[Math.Max(grade, 0)]));
	}

	/// <summary>
	/// Weight a part takes off the car.
	/// </summary>
	public static string GetPartMass(DC_ShopAttrData attrs)
	{
		return LocaleManager.GetString("SHOP_MASS_VALUE").Replace("%value%", "-" + attrs.mass);
	}

	public static string GetMaxSpeed(DC_CarData car)
	{
		return GetMaxSpeedInt(car.maxSpeed);
	}

	public static string GetMaxSpeedInt(int speed)
	{
		return LocaleManager.GetString("SHOP_SPEED_VALUE").Replace("%value%", speed.ToString());
	}

	public static string GetMass(DC_CarData car)
	{
		return LocaleManager.GetString("SHOP_MASS_VALUE").Replace("%value%", car.mass.ToString());
	}

	public static string GetEnginePower(DC_CarData car)
	{
		return LocaleManager.GetString("SHOP_POWER_VALUE").Replace("%value%", Mathf.RoundToInt(car.enginePower).ToString());
	}

	public static string GetEngineMoment(DC_CarData car)
	{
		return LocaleManager.GetString("SHOP_MOMENT_VALUE").Replace("%value%", Mathf.RoundToInt(car.engineMoment).ToString());
	}

	/// <summary>
	/// Euro price of unlocking a rev limit, from the calendar's customize.buyRPM entry as UIRPM reads it:
	/// price0 for 6000 rpm, price1 for 7000 and so on.
	/// </summary>
	public static string GetBuyRPM(int rpm)
	{
		DC_GlobalInfoParams prices = Player.instance.calendar.GetInfo("customize.buyRPM").param;
		return GetEUR(new[] { prices.price0, prices.price1, prices.price2, prices.price3, prices.price4, prices.price5 }[rpm / 1000 - 6]);
	}

	public static string GetCarSlotPrice(DC_UserInfo userInfo)
	{
		return GetEUR(userInfo.carSlotPrice);
	}

	public static void SetSaleIcon(bool sale, Transform rootSaleIcon)
	{
		if (rootSaleIcon != null)
			rootSaleIcon.gameObject.SetActive(sale);
	}
}
