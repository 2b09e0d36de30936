// Stand-in for the game server's slot machine: a free roll once a while, paid rolls, prizes drawn from data/game.json's "gamble", and the winners list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>The latest winners first.</summary>
		private readonly List<JsonObject> mWinners = new List<JsonObject>();
		/// <summary>Seeded from the data, so that a fresh server draws the same prizes in turn.</summary>
		private Random mRandom;

		/// <summary>Seconds until the player's next free roll, the winners and the latest super prize's winner.</summary>
		private string GambleGet(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			reply["timeLeft"] = Float(FreeRollIn(session.Player));
			reply["winnersList"] = new JsonArray(mWinners.Select(w => w.DeepClone()).ToArray());
			JsonObject super_winner = mWinners.FirstOrDefault(w => Int(w["prize"]["isSuper"]) != 0);
			if (super_winner != null)
				reply["superWinner"] = super_winner.DeepClone();
			return "ok";
		}

		/// <summary>The roll's type (sent as _type): 0 costs EUR, 1 RU, 2 is free once its time has come; the prize is paid into the player's state.</summary>
		private string GambleRoll(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			JsonObject gamble = mData["gamble"].AsObject();
			int type = Int(request["_type"]);
			if (type == 2)
			{
				if (FreeRollIn(player) > 0)
					return "tooSoon";
				player["gambleFreeAt"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Int(gamble["freeRollSeconds"]);
			}
			else
			{
				string money = type == 0 ? "moneyEU" : "moneyRU";
				int price = Int(gamble[type == 0 ? "priceEU" : "priceRU"]);
				if (Int(player[money]) < price)
					return "notEnoughMoney";
				player[money] = Int(player[money]) - price;
			}

			if (mRandom == null)
				mRandom = new Random(Int(gamble["seed"]));
			JsonArray prizes = gamble["prizes"].AsArray();
			JsonObject prize = prizes[mRandom.Next(prizes.Count)].DeepClone().AsObject();
			string kind = Str(prize["type"]);
			int amount = Int(prize["amount"]);
			if (kind == "reputation")
				Reputation(player, amount);
			else if (kind == "moneyRU" || kind == "moneyEU")
				player[kind] = Int(player[kind]) + amount;
			else if (kind == "garageSlot")
				player["carSlots"] = Int(player["carSlots"]) + amount;
			else if (kind == "car")
				player["cars"].AsArray().Add(NewCar(ShopItem(Int(prize["id"]))));
			else if (kind == "item")
			{
				JsonArray inventory = player["inventory"].AsArray();
				JsonNode held = inventory.FirstOrDefault(i => Str(i["stringID"]) == Str(prize["stringID"]));
				if (held == null)
					inventory.Add(new JsonObject { ["stringID"] = Str(prize["stringID"]), ["amount"] = amount });
				else
					held["amount"] = Int(held["amount"]) + amount;
			}

			if (prize["addToWinners"] != null && (bool)prize["addToWinners"])
			{
				mWinners.Insert(0, new JsonObject
				{
					["networkid"] = Str(player["networkid"]), ["time"] = DateTime.Now.ToString("HH:mm"),
					["networkinfo"] = NetworkInfoOf(player), ["prize"] = prize.DeepClone(), ["reputation"] = Int(player["reputation"]),
				});
				if (mWinners.Count > Int(gamble["winners"]))
					mWinners.RemoveAt(mWinners.Count - 1);
			}
			reply["prizes"] = new JsonArray(prize);
			return "ok";
		}

		private double FreeRollIn(JsonObject player)
		{
			return Math.Max(0, Num(player["gambleFreeAt"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		}
	}
}
