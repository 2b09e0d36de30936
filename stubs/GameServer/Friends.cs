// Stand-in for the game server's friends and a friend's garage: who is online or inactive, invites, and the gifts, pranks and thefts in a friend's garage, with their daily limits from data/game.json "friends".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>What was done today, keyed by what, by whom and to whom; cleared when the day changes.</summary>
		private readonly Dictionary<string, int> mToday = new Dictionary<string, int>();
		private DateTime mTodayDate;

		private JsonObject Rules
		{
			get { return mData["friends"].AsObject(); }
		}

		//-----------------------------------------------------
		// Friends
		//-----------------------------------------------------
		/// <summary>Each listed network id, a player on the asker's network or not: whether they are connected, and their rating.</summary>
		private string CheckOnline(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			reply["list"] = new JsonArray(request["list"].AsArray().Select(id =>
			{
				JsonObject friend = FindByNetwork(Str(session.Player["networktype"]), Str(id));
				return (JsonNode)new JsonObject
				{
					["networkid"] = Str(id),
					["on"] = friend != null && mSessions.Any(s => s.Common && s.Player == friend),
					["rating"] = friend == null ? 0 : Int(friend["reputation"]),
				};
			}).ToArray());
			return "ok";
		}

		/// <summary>Each listed network id: active when that player has logged in within the last inactiveDays days.</summary>
		private string CheckInactive(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			reply["list"] = new JsonArray(request["list"].AsArray().Select(id =>
			{
				JsonObject friend = FindByNetwork(Str(session.Player["networktype"]), Str(id));
				bool active = friend != null && friend["lastLogin"] != null
					&& DateTime.UtcNow - DateTime.Parse(Str(friend["lastLogin"])).ToUniversalTime() < TimeSpan.FromDays(Int(Rules["inactiveDays"]));
				return (JsonNode)new JsonObject { ["networkid"] = Str(id), ["active"] = active };
			}).ToArray());
			return "ok";
		}

		/// <summary>The player has asked an inactive friend to come back: kept in the player's "invited" list.</summary>
		private string Invite(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			return AddOnce(session.Player, "invited", Str(request["networkid"]));
		}

		/// <summary>The player asks a friend for energy: kept in that friend's "energyInvites" list.</summary>
		private string InviteEnergy(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			JsonObject friend = FindByNetwork(Str(session.Player["networktype"]), Str(request["networkid"]));
			if (friend == null)
				return "noSuchUser";
			return AddOnce(friend, "energyInvites", Str(session.Player["networkid"]));
		}

		/// <summary>The network ids of the friends who have asked the player for energy.</summary>
		private string GetEnergyInvites(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			reply["list"] = session.Player["energyInvites"] == null ? new JsonArray() : session.Player["energyInvites"].DeepClone();
			return "ok";
		}

		private static string AddOnce(JsonObject player, string list, string value)
		{
			if (player[list] == null)
				player[list] = new JsonArray();
			if (!player[list].AsArray().Any(v => Str(v) == value))
				player[list].AsArray().Add(value);
			return "ok";
		}

		//-----------------------------------------------------
		// A friend's garage
		//-----------------------------------------------------
		/// <summary>The actions a visitor may no longer take today in the owner's garage (user.info garageDisabled): 1 beer, 2 tire, 5 cops, 10 money.</summary>
		private JsonArray GarageDisabled(JsonObject visitor, JsonObject owner)
		{
			JsonArray disabled = new JsonArray();
			if (Today("beer", visitor, owner) >= Int(Rules["beerSentMax"]) || Today("beer", null, owner) >= Int(Rules["beerReceivedMax"]))
				disabled.Add(1);
			if (Today("tire", visitor, owner) > 0)
				disabled.Add(2);
			if (Today("cops", visitor, owner) > 0)
				disabled.Add(5);
			if (Today("money", visitor, owner) > 0 || Today("money", null, owner) + Int(Rules["giveMoney"]) > Int(Rules["moneyReceivedMax"]))
				disabled.Add(10);
			return disabled;
		}

		/// <summary>The friend by the request's id (infoUID); null with the error when there is none or they can't be visited.</summary>
		private string Visit(Session session, JsonObject request, out JsonObject friend)
		{
			friend = session.Player == null ? null : FindPlayer("id", Str(request["id"]));
			if (session.Player == null)
				return "notLoggedIn";
			if (friend == null || friend == session.Player)
				return "noSuchUser";
			if (Int(friend["reputation"]) >= Int(Rules["topReputation"]))
				return "userInTop";
			return null;
		}

		/// <summary>Gives the friend money from the player's own, once a day, up to what the friend may receive a day.</summary>
		private string GiveMoney(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject friend;
			int money = Int(Rules["giveMoney"]);
			string error = Visit(session, request, out friend);
			if (error != null)
				return error;
			if (Int(session.Player["reputation"]) < Int(Rules["giveMoneyReputation"]))
				return "notEnoughReputation";
			if (GarageDisabled(session.Player, friend).Any(code => Int(code) == 10))
				return "moneyReceivedMax";
			if (Int(session.Player["moneyRU"]) < money)
				return "notEnoughMoney";
			session.Player["moneyRU"] = Int(session.Player["moneyRU"]) - money;
			friend["moneyRU"] = Int(friend["moneyRU"]) + money;
			Today("money", session.Player, friend, 1);
			Today("money", null, friend, money);
			return "ok";
		}

		/// <summary>A beer gives the friend energy and the player reputation; so many a day to one friend, and so many received.</summary>
		private string GiveBeer(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject friend;
			string error = Visit(session, request, out friend);
			if (error != null)
				return error;
			if (Today("beer", session.Player, friend) >= Int(Rules["beerSentMax"]))
				return "beerSentMax";
			if (Today("beer", null, friend) >= Int(Rules["beerReceivedMax"]))
				return "beerReceivedMax";
			friend["energy"] = Int(friend["energy"]) + Int(Rules["beerEnergy"]);
			Prank(session.Player, friend, "beer");
			Today("beer", null, friend, 1);
			return "ok";
		}

		/// <summary>A punctured tire wears the parts of the friend's current car; once a day to one friend.</summary>
		private string PunctureTire(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject friend;
			string error = Visit(session, request, out friend);
			if (error != null)
				return error;
			if (Today("tire", session.Player, friend) > 0)
				return "tooSoon";
			JsonObject car = friend["cars"].AsArray().Select(c => c.AsObject()).First(c => Int(c["id"]) == Int(friend["currentCarID"]));
			foreach (JsonNode item in car["items"].AsArray().Where(i => i["isBreakable"] != null && (bool)i["isBreakable"]))
				item["life"] = Math.Max(0, Int(item["life"]) - Int(Rules["punctureWear"]));
			Prank(session.Player, friend, "tire");
			return "ok";
		}

		/// <summary>The cops fine the friend, as much as they have; once a day to one friend.</summary>
		private string CallCops(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject friend;
			string error = Visit(session, request, out friend);
			if (error != null)
				return error;
			if (Today("cops", session.Player, friend) > 0)
				return "tooSoon";
			friend["moneyRU"] = Math.Max(0, Int(friend["moneyRU"]) - Int(Rules["copsFine"]));
			Prank(session.Player, friend, "cops");
			return "ok";
		}

		/// <summary>The player's reputation for a gift or a prank in a friend's garage, counted for today.</summary>
		private void Prank(JsonObject player, JsonObject friend, string what)
		{
			Reputation(player, Int(Rules["actionReputation"]));
			Today(what, player, friend, 1);
		}

		/// <summary>
		/// With a crowbar (used up) and the energy, a worn part of the friend's car is robbed: moneyStolen, stealShare of the
		/// part's price, is taken from the friend's money; so many thefts a day, one a day from one friend.
		/// </summary>
		private string Steal(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject friend;
			string error = Visit(session, request, out friend);
			if (error != null)
				return error;
			JsonObject thief = session.Player;
			JsonObject crowbar = thief["inventory"].AsArray().Select(g => g.AsObject()).FirstOrDefault(g => Str(g["stringID"]) == "gadget_crowbar" && Int(g["amount"]) > 0);
			if (crowbar == null)
				return "noStealItem";
			JsonObject car = friend["cars"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => Int(c["id"]) == Int(request["carID"]));
			JsonNode part = car == null ? null : car["items"].AsArray().FirstOrDefault(i => Str(i["stringID"]) == Str(request["stringID"]) && Int(i["life"]) < 100);
			if (part == null)
				return "cannotSteal";
			if (Today("steal", thief, null) >= Int(Rules["stealDailyMax"]))
				return "dailyStealLimitReached";
			if (Today("steal", thief, friend) > 0)
				return "tooSoon";
			if (Int(thief["energy"]) < Int(Rules["stealEnergy"]))
				return "notEnoughEnergy";

			crowbar["amount"] = Int(crowbar["amount"]) - 1;
			if (Int(crowbar["amount"]) == 0)
				thief["inventory"].AsArray().Remove(crowbar);
			thief["energy"] = Int(thief["energy"]) - Int(Rules["stealEnergy"]);
			int money = Math.Min(Int(friend["moneyRU"]), (int)(Num(ShopItem(Int(part["itemid"]))["attrs"]["priceRU"]) * Num(Rules["stealShare"])));
			friend["moneyRU"] = Int(friend["moneyRU"]) - money;
			thief["moneyRU"] = Int(thief["moneyRU"]) + money;
			Today("steal", thief, null, 1);
			Today("steal", thief, friend, 1);
			reply["moneyStolen"] = money;
			// The fields the client asks back ("get").
			foreach (JsonNode key in request["get"] == null ? new JsonArray() : request["get"].AsArray())
				reply[Str(key)] = thief[Str(key)] == null ? null : thief[Str(key)].DeepClone();
			return "ok";
		}

		/// <summary>How many (or how much) of what was done today by one player to another (either may be null for anyone), after adding add.</summary>
		private int Today(string what, JsonObject by, JsonObject to, int add = 0)
		{
			if (mTodayDate != DateTime.Today)
			{
				mToday.Clear();
				mTodayDate = DateTime.Today;
			}
			string key = what + "|" + (by == null ? string.Empty : Str(by["id"])) + "|" + (to == null ? string.Empty : Str(to["id"]));
			int count;
			mToday.TryGetValue(key, out count);
			return mToday[key] = count + add;
		}
	}
}
