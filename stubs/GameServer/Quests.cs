// Stand-in for the game server's quests, tutorial stages, daily bonus, comeback money and new levels, from data/game.json.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>The length of a day for the daily bonus and the comeback (--day on the command line).</summary>
		public double DaySeconds = 86400;
		/// <summary>Added to the clock, to move the players' days on.</summary>
		public double ClockShift;
		/// <summary>The first day starts with the server, which keeps its players only while it runs.</summary>
		private readonly DateTime mStarted = DateTime.UtcNow;

		/// <summary>The player's quests: the data's, with their progress, until each is done.</summary>
		private string QuestGet(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			JsonArray quests = UserQuests(session.Player);
			reply["questAmount"] = quests.Count;
			reply["timeLeft"] = Float(DaySeconds - Seconds() % DaySeconds);
			reply["userQuests"] = quests.DeepClone();
			return "ok";
		}

		/// <summary>No network group can be checked here.</summary>
		private string QuestGroupJoined(Session session, JsonObject request, JsonObject reply)
		{
			return "notInGroup";
		}

		private string SetTutorialStage(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			session.Player["tutorialStage"] = request["stage"] == null ? null : request["stage"].DeepClone();
			Progress(session.Player, "user.setTutorialStage");
			return "ok";
		}

		/// <summary>
		/// One more of a deed that quests count (their vars' type); a quest whose vars all reach their
		/// maxValue is done: its results are paid and quest.completed is pushed.
		/// </summary>
		public void Progress(JsonObject player, string name)
		{
			JsonArray quests = UserQuests(player);
			foreach (JsonObject quest in quests.Select(q => q.AsObject()).ToList())
			{
				JsonArray vars = quest["vars"].AsArray();
				JsonNode[] counted = vars.Where(v => Str(v["type"]) == name && Int(v["value"]) < Int(v["maxValue"])).ToArray();
				foreach (JsonNode var in counted)
					var["value"] = Int(var["value"]) + 1;
				if (counted.Length == 0 || vars.Any(v => Int(v["value"]) < Int(v["maxValue"])))
					continue;

				quests.Remove(quest);
				foreach (JsonNode result in quest["results"].AsArray())
				{
					if (Str(result["type"]) == "item")
						AddItem(player, Str(result["name"]), Int(result["value"]));
					else if (Str(result["name"]) == "reputation")
						Reputation(player, Int(result["value"]));
					else
						player[Str(result["name"])] = Int(player[Str(result["name"])]) + Int(result["value"]);
				}
				Push(player, "quest.completed", new JsonObject { ["name"] = quest["name"].DeepClone(), ["quest"] = quest });
			}
		}

		/// <summary>
		/// Reputation gained, whatever its source, also counted for the day; at the next level's limit the player gets the
		/// new level's energy and user.level is pushed.
		/// </summary>
		public void Reputation(JsonObject player, int amount)
		{
			int level = Level(Int(player["reputation"]));
			player["reputation"] = Int(player["reputation"]) + amount;
			ReputationDay(player);
			player["reputationGainedToday"] = Int(player["reputationGainedToday"]) + amount;
			int new_level = Level(Int(player["reputation"]));
			if (new_level <= level)
				return;
			JsonArray energies = mData["levelEnergy"].AsArray();
			player["energy"] = energies[Math.Min(new_level, energies.Count) - 1].DeepClone();
			Push(player, "user.level", new JsonObject { ["level"] = new_level, ["reputation"] = player["reputation"].DeepClone(), ["energy"] = player["energy"].DeepClone() });
		}

		/// <summary>
		/// At a login on a new day after the first: the day's bonus (by the player's consecutive days)
		/// and, after the data's absence, the comeback money, each added to the player's money and pushed.
		/// </summary>
		private void LoginDay(JsonObject player)
		{
			long today = Day();
			long last = player["loginDay"] == null ? today : (long)Num(player["loginDay"]);
			if (player["loginDay"] != null && last == today)
				return;
			player["loginDay"] = today;
			player["loginDays"] = last == today - 1 ? Int(player["loginDays"]) + 1 : 1;
			// The first login only starts the count.
			if (last == today)
				return;

			JsonObject daily = mData["dailyMoney"].AsObject();
			JsonArray rewards_ru = daily["rewardsRU"].AsArray();
			int day = Math.Min(Int(player["loginDays"]), rewards_ru.Count);
			JsonObject bonus = new JsonObject
			{
				["day"] = day, ["amountRU"] = rewards_ru[day - 1].DeepClone(), ["amountEU"] = daily["rewardsEU"][day - 1].DeepClone(),
				["rewardsRU"] = rewards_ru.DeepClone(), ["rewardsEU"] = daily["rewardsEU"].DeepClone(),
			};
			Pay(player, bonus);
			Push(player, "user.dailyMoney", bonus);

			JsonObject comeback = mData["comeback"].AsObject();
			if (today - last >= Int(comeback["days"]))
			{
				JsonObject money = new JsonObject { ["amountRU"] = comeback["amountRU"].DeepClone(), ["amountEU"] = comeback["amountEU"].DeepClone() };
				Pay(player, money);
				Push(player, "user.moneyOnReturn", money);
			}
		}

		/// <summary>Adds amountRU and amountEU to the player's money and writes the new totals into the message.</summary>
		private static void Pay(JsonObject player, JsonObject message)
		{
			player["moneyRU"] = Int(player["moneyRU"]) + Int(message["amountRU"]);
			player["moneyEU"] = Int(player["moneyEU"]) + Int(message["amountEU"]);
			message["moneyRU"] = player["moneyRU"].DeepClone();
			message["moneyEU"] = player["moneyEU"].DeepClone();
		}

		/// <summary>Adds to the inventory's entry for the item, made when the player has none.</summary>
		private static void AddItem(JsonObject player, string string_id, int amount)
		{
			JsonArray inventory = player["inventory"].AsArray();
			JsonNode entry = inventory.FirstOrDefault(i => Str(i["stringID"]) == string_id);
			if (entry == null)
				inventory.Add(new JsonObject { ["stringID"] = string_id, ["amount"] = amount });
			else
				entry["amount"] = Int(entry["amount"]) + amount;
		}

		private JsonArray UserQuests(JsonObject player)
		{
			if (player["userQuests"] == null)
				player["userQuests"] = mData["quests"].DeepClone();
			return player["userQuests"].AsArray();
		}

		/// <summary>The day's reputation starts again with the server's day.</summary>
		private void ReputationDay(JsonObject player)
		{
			if (Num(player["reputationDay"]) == Day())
				return;
			player["reputationDay"] = Day();
			player["reputationGainedToday"] = 0;
		}

		/// <summary>The server's day, the daily bonus's: the first starts with the server.</summary>
		private long Day()
		{
			return (long)(Seconds() / DaySeconds);
		}

		private double Seconds()
		{
			return (DateTime.UtcNow - mStarted).TotalSeconds + ClockShift;
		}
	}
}
