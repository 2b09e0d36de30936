// Stand-in for the game server's parts and tuning: parts bought, delivered, installed fast, upgraded and repaired; the current car's rev limit, top speed, chip and disks.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>Share of a part's price reached at each grade, in floats as the client (TextUtil) works out the price of a grade.</summary>
		private static readonly float[] GRADE_RATE = { 0.2f, 0.3f, 0.5f, 1f, 1.1f };

		/// <summary>shop.buy's part for the current car (its price is PartPrice's of grade 0), with its reputation; it comes after partDeliverySeconds.</summary>
		private string BuyPart(Session session, JsonObject player, JsonObject shop_item, JsonObject reply)
		{
			JsonObject car = CarOf(player);
			JsonNode attrs = shop_item["attrs"];
			if (Int(attrs["carID"]) != Int(car["modelID"]) || car["items"].AsArray().Any(i => Int(i["typeID"]) == Int(shop_item["typeID"])))
				return "wrongItem";
			Reputation(player, Int(attrs["reputation"]));
			car["items"].AsArray().Add(Deliver(NewItem(shop_item)));
			return "ok";
		}

		/// <summary>The fast install: a part on its way is in at once, for carItemInstallPrice in gold.</summary>
		private string Install(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject item = CarItem(session.Player, Str(request["stringID"]));
			if (item == null || Int(item["timeLeft"]) <= 0)
				return "wrongItem";
			if (!Charge(session.Player, "moneyEU", Int(session.Player["carItemInstallPrice"])))
				return "notEnoughMoney";
			item["readyAt"] = 0;
			item["timeLeft"] = 0;
			return "ok";
		}

		/// <summary>An installed part taken to its next grade at the shop's price of that grade; the new grade is delivered as a part is.</summary>
		private string Upgrade(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject item = CarItem(session.Player, Str(request["stringID"]));
			if (item == null || Int(item["attrs"]["canUpgrade"]) == 0 || Int(item["grade"]) >= 3 || Int(item["timeLeft"]) > 0)
				return "wrongItem";
			if (!Charge(session.Player, Currency(item["attrs"]), PartPrice(item["attrs"], Int(item["grade"]) + 1)))
				return "notEnoughMoney";
			item["grade"] = Int(item["grade"]) + 1;
			Deliver(item);
			return "ok";
		}

		private string Repair(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject item = CarItem(session.Player, Str(request["stringID"]));
			return item == null ? "wrongItem" : RepairItems(session.Player, new[] { item }, reply);
		}

		private string RepairAll(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			return car == null ? "notLoggedIn" : RepairItems(session.Player, car["items"].AsArray().Select(i => i.AsObject()).ToArray(), reply);
		}

		/// <summary>Worn parts made whole for their repair prices; the client merges the reply's money and parts without asking for user.info.</summary>
		private string RepairItems(JsonObject player, JsonObject[] items, JsonObject reply)
		{
			if (!Charge(player, "moneyRU", items.Sum(i => Int(i["repairPrice"]))))
				return "notEnoughMoney";
			foreach (JsonObject item in items)
				Wear(item, 100);
			reply["moneyRU"] = player["moneyRU"].DeepClone();
			reply["carItems"] = CarOf(player)["items"].DeepClone();
			return "ok";
		}

		/// <summary>The rev limit, from the model's up to the highest bought.</summary>
		private string SetRPM(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			int rpm = Int(request["rpm"]);
			if (car == null || rpm < Int(car["rpmMaxModel"]) || rpm > RpmCeiling(car))
				return "wrongItem";
			car["rpmMax"] = rpm;
			return "ok";
		}

		/// <summary>The next thousand revs, for the calendar's price of that step in gold (price0 for 6000, as UIRPM shows it).</summary>
		private string BuyRPM(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			if (car == null || RpmCeiling(car) >= 10000)
				return "wrongItem";
			int rpm = (RpmCeiling(car) / 1000 + 1) * 1000;
			if (!Charge(session.Player, "moneyEU", CalendarPrice("customize.buyRPM", "price" + (rpm / 1000 - 6))))
				return "notEnoughMoney";
			car["rpmMaxMax"] = rpm;
			return "ok";
		}

		/// <summary>The top speed the gears are set for, below or above the model's.</summary>
		private string SetMaxSpeed(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			int speed = Int(request["speed"]);
			if (car == null || speed <= 0)
				return "wrongItem";
			car["maxSpeed"] = speed;
			return "ok";
		}

		/// <summary>The chip: the moment bonus (per cent of momentBase) that reaches momentMax, for the calendar's price in gold.</summary>
		private string BuyMomentBonus(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			if (car == null || Num(car["momentBase"]) * (1 + Num(car["momentBonus"]) / 100) >= Num(car["momentMax"]))
				return "wrongItem";
			if (!Charge(session.Player, "moneyEU", CalendarPrice("customize.buyMoment", "price")))
				return "notEnoughMoney";
			car["momentBonus"] = Float((Num(car["momentMax"]) / Num(car["momentBase"]) - 1) * 100);
			return "ok";
		}

		private string ResetMomentBonus(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			if (car == null)
				return "notLoggedIn";
			car["momentBonus"] = Float(0);
			return "ok";
		}

		/// <summary>Disks the player owns (carDisks), or 0 for the model's own.</summary>
		private string SetDisks(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject car = CarOf(session.Player);
			int id = Int(request["id"]);
			if (car == null || id != 0 && !session.Player["carDisks"].AsArray().Any(d => Int(d) == id))
				return "wrongItem";
			car["diskID"] = id;
			return "ok";
		}

		/// <summary>The player's current car, or null with no player.</summary>
		private JsonObject CarOf(JsonObject player)
		{
			return player == null ? null : player["cars"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => Int(c["id"]) == Int(player["currentCarID"]));
		}

		/// <summary>The highest rev limit bought; 0 is the model's.</summary>
		private static int RpmCeiling(JsonObject car)
		{
			return Math.Max(Int(car["rpmMaxMax"]), Int(car["rpmMaxModel"]));
		}

		/// <summary>A part of the player's current car, its delivery counted down.</summary>
		private JsonObject CarItem(JsonObject player, string string_id)
		{
			JsonObject car = CarOf(player);
			if (car == null)
				return null;
			CountDown(car);
			return car["items"].AsArray().Select(i => i.AsObject()).FirstOrDefault(i => Str(i["stringID"]) == string_id);
		}

		/// <summary>A part on its way: timeLeft counts down to readyAt.</summary>
		private JsonObject Deliver(JsonObject item)
		{
			item["readyAt"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Int(mData["partDeliverySeconds"]);
			item["timeLeft"] = Int(mData["partDeliverySeconds"]);
			return item;
		}

		/// <summary>Each part's seconds until it is in.</summary>
		private static void CountDown(JsonObject car)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			foreach (JsonNode item in car["items"].AsArray())
				item["timeLeft"] = Math.Max(0, (long)Num(item["readyAt"]) - now);
		}

		/// <summary>A part's life (100 whole), and the repair price of the wear: that share of its price in money.</summary>
		private static JsonObject Wear(JsonObject item, int life)
		{
			item["life"] = life;
			item["repairPrice"] = (int)(Num(item["attrs"]["priceRU"]) * (100 - life) / 100);
			return item;
		}

		/// <summary>The price of taking a part to a grade, as the shop shows it: the step to the grade's share, or a one-step part's whole price.</summary>
		private static int PartPrice(JsonNode attrs, int grade)
		{
			float share = Int(attrs["canUpgrade"]) == 0 ? 1f : GRADE_RATE[grade] - (grade > 0 ? GRADE_RATE[grade - 1] : 0f);
			return (int)Math.Round(Int(attrs["priceEU"]) > 0 ? Int(attrs["priceEU"]) * share : (float)Num(attrs["priceRU"]) * share);
		}

		/// <summary>An item priced in gold is paid in gold, else in money.</summary>
		private static string Currency(JsonNode attrs)
		{
			return Int(attrs["priceEU"]) > 0 ? "moneyEU" : "moneyRU";
		}

		/// <summary>Takes the price; false when the player hasn't that much.</summary>
		private static bool Charge(JsonObject player, string currency, int price)
		{
			if (Int(player[currency]) < price)
				return false;
			player[currency] = Int(player[currency]) - price;
			return true;
		}

		private int CalendarPrice(string type, string key)
		{
			return Int(mData["calendar"].AsArray().First(e => Str(e["type"]) == type)["params"][key]);
		}
	}
}
