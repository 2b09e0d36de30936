// Stand-in for the game server's VIP and gadget purchases: VIP's price from the calendar's premium.price entry and its days from data/game.json; a gadget into the inventory up to its maxAmount.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>premium.buy {type}: the period's EUR price taken, its days added to the premium time (premiumLeft, in seconds).</summary>
		private string PremiumBuy(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			int type = Int(request["_type"]);
			JsonNode prices = mData["calendar"].AsArray().First(e => Str(e["type"]) == "premium.price")["params"];
			int price = Int(prices["price" + type]);
			if (Int(player["moneyEU"]) < price)
				return "notEnoughMoney";

			player["moneyEU"] = Int(player["moneyEU"]) - price;
			player["premiumUntil"] = Math.Max(Now(), Num(player["premiumUntil"])) + Int(mData["premiumDays"][type]) * 86400;
			PremiumLeft(player);
			reply["moneyEU"] = player["moneyEU"].DeepClone();
			reply["isPremium"] = player["isPremium"].DeepClone();
			reply["premiumLeft"] = Int(player["premiumLeft"]);
			return "ok";
		}

		/// <summary>isPremium and premiumLeft (seconds, counting down) from the premium's end.</summary>
		private void PremiumLeft(JsonObject player)
		{
			double left = Math.Max(0, Num(player["premiumUntil"]) - Now());
			player["isPremium"] = left > 0;
			player["premiumLeft"] = (int)left;
		}

		/// <summary>A gadget bought: its amount in the inventory, up to its maxAmount.</summary>
		private string BuyGadget(JsonObject player, JsonObject shop_item)
		{
			JsonArray inventory = player["inventory"].AsArray();
			JsonObject owned = inventory.Select(i => i.AsObject()).FirstOrDefault(i => Str(i["stringID"]) == Str(shop_item["stringID"]));
			if (owned != null && Int(owned["amount"]) >= Int(shop_item["attrs"]["maxAmount"]))
				return "maxAmountReached";
			if (owned == null)
			{
				owned = shop_item.DeepClone().AsObject();
				owned["amount"] = 0;
				inventory.Add(owned);
			}
			owned["amount"] = Int(owned["amount"]) + 1;
			return "ok";
		}

		private static double Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
