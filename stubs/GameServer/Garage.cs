// Stand-in for the game server's garage and shop purchases: the current car, selling a car, car slots, buying and unlocking shop items.
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		private string SetCurrentCar(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			if (OwnCar(session.Player, Int(request["id"])) == null)
				return "noSuchCar";
			session.Player["currentCarID"] = Int(request["id"]);
			reply["currentCarID"] = Int(request["id"]);
			return "ok";
		}

		/// <summary>The player gets the car's own price back, as the sell window shows it; another car becomes current.</summary>
		private string SellCar(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			JsonObject car = OwnCar(session.Player, Int(request["id"]));
			if (car == null)
				return "noSuchCar";
			string currency = Int(car["priceEU"]) > 0 ? "EU" : "RU";
			session.Player["money" + currency] = Int(session.Player["money" + currency]) + Int(car["price" + currency]);
			JsonArray cars = session.Player["cars"].AsArray();
			cars.Remove(car);
			if (Int(session.Player["currentCarID"]) == Int(car["id"]))
				session.Player["currentCarID"] = cars.Count > 0 ? Int(cars[0]["id"]) : 0;
			return "ok";
		}

		private string BuyCarSlot(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			if (Int(player["moneyEU"]) < Int(player["carSlotPrice"]))
				return "notEnoughMoney";
			player["moneyEU"] = Int(player["moneyEU"]) - Int(player["carSlotPrice"]);
			player["carSlots"] = Int(player["carSlots"]) + 1;
			return "ok";
		}

		/// <summary>A shop item by its itemid, its price in EUR when it has one, else in RUR; then its group's own rules.</summary>
		private string ShopBuy(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			JsonObject item = ShopItemByItemID(Int(request["itemID"]));
			if (item == null)
				return "unknownItem";
			string group = Str(mData["groups"].AsArray().FirstOrDefault(g => Int(g["id"]) == Int(item["groupID"]))?["name"]);
			string currency = Int(item["attrs"]["priceEU"]) > 0 ? "EU" : "RU";
			// A part costs the price of its grade 0, as the shop shows it.
			int price = group == "parts" ? PartPrice(item["attrs"], 0) : Int(item["attrs"]["price" + currency]);
			if (Int(player["money" + currency]) < price)
				return "notEnoughMoney";

			// Each group's purchase: it checks its own rules and gives the item, returning the error code; the price
			// is taken once it answers "ok".
			string error;
			switch (group)
			{
				case "parts":
					error = BuyPart(session, player, item, reply);
					break;
				case "cars":
					error = BuyCar(player, item);
					break;
				case "gadgets":
					error = BuyGadget(player, item);
					break;
				case "colors":
				case "disks":
					error = BuyStyling(session, player, item, reply);
					break;
				default:
					error = "unknownItem";
					break;
			}
			if (error == "ok")
			{
				player["money" + currency] = Int(player["money" + currency]) - price;
				Progress(player, "shop.buy");
			}
			return error;
		}

		/// <summary>A free slot and the car's level (or an unlock) are needed; the new car becomes the current one.</summary>
		private string BuyCar(JsonObject player, JsonObject shop_car)
		{
			if (player["cars"].AsArray().Count >= Int(player["carSlots"]))
				return "tooManyCars";
			if (Locked(player, shop_car))
				return "notEnoughReputation";
			JsonObject car = NewCar(shop_car);
			player["cars"].AsArray().Add(car);
			player["currentCarID"] = Int(car["id"]);
			return "ok";
		}

		/// <summary>A car below the player's level opens early for its shopUnlockMoneyEU.</summary>
		private string ShopUnlock(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			JsonObject car = ShopItemByItemID(Int(request["itemID"]));
			if (car == null || !Locked(player, car))
				return "notLocked";
			int price = Int(car["attrs"]["shopUnlockMoneyEU"]);
			if (Int(player["moneyEU"]) < price)
				return "notEnoughMoney";
			player["moneyEU"] = Int(player["moneyEU"]) - price;
			player["unlockedCars"].AsArray().Add(Int(car["itemid"]));
			return "ok";
		}

		/// <summary>A shop car is locked while the player's level is below its minReputationLevel and it isn't unlocked.</summary>
		private bool Locked(JsonObject player, JsonNode shop_car)
		{
			return Level(Int(player["reputation"])) < Int(shop_car["attrs"]["minReputationLevel"])
				&& !player["unlockedCars"].AsArray().Any(id => Int(id) == Int(shop_car["itemid"]));
		}

		private JsonObject ShopItemByItemID(int item_id)
		{
			return mData["items"].AsArray().Select(i => i.AsObject()).FirstOrDefault(i => Int(i["itemid"] ?? i["id"]) == item_id);
		}

		private static JsonObject OwnCar(JsonObject player, int id)
		{
			return player["cars"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => Int(c["id"]) == id);
		}
	}
}
