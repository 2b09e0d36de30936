// Stand-in for the game server's races: the pool of open races, bots driven by a log worked out from their car, challenges between players, and the race connection's ready, go, reports and result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>A race between two players, or a player and a bot (Players[1] null).</summary>
		private class RaceMatch
		{
			public int ID, Type, Bet, Currency;
			public readonly JsonObject[] Players = new JsonObject[2];
			public readonly JsonObject[] Cars = new JsonObject[2];
			/// <summary>The race connections, known from each side's race.ready.</summary>
			public readonly Session[] Sessions = new Session[2];
			public readonly bool[] Ready = new bool[2];
			public readonly JsonObject[] Finish = new JsonObject[2];
			public JsonObject BotParams;
		}

		/// <summary>Players waiting for an open race, with their race.start request.</summary>
		private readonly Dictionary<JsonObject, JsonObject> mPool = new Dictionary<JsonObject, JsonObject>();
		private readonly List<RaceMatch> mRaces = new List<RaceMatch>();
		/// <summary>Challenges waiting for an answer: the challenged player, the challenger and the request.</summary>
		private readonly List<Tuple<JsonObject, JsonObject, JsonObject>> mChallenges = new List<Tuple<JsonObject, JsonObject, JsonObject>>();

		/// <summary>An open race: with a player waiting for the same race and bet, else into the pool, where race.check gives a bot.</summary>
		private string RaceStart(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			if (!CanBet(player, request))
				return "notEnoughMoney";
			LeaveRace(player);
			JsonObject other = mPool.Keys.FirstOrDefault(p => new[] { "raceType", "bet", "betCurrency" }.All(k => Int(mPool[p][k]) == Int(request[k])));
			if (other == null)
			{
				mPool[player] = request;
				return "inPool";
			}
			mPool.Remove(other);
			RaceMatch race = NewRace(request, other, player);
			RacePush(race, 0, "race.start", StartMessage(race, 0));
			Fill(reply, StartMessage(race, 1));
			return "ok";
		}

		/// <summary>The waiting player's poll: after the checks the data names, a bot.</summary>
		private string RaceCheck(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null || !mPool.ContainsKey(player))
				return FindRace(player) == null ? "notInPool" : "ok";
			if (Int(request["time"]) < Int(mData["race"]["poolChecks"]))
				return "ok";
			RaceMatch race = NewRace(mPool[player], player, null);
			mPool.Remove(player);
			race.BotParams = BotParams(race.Cars[1], race.Type > 0 ? 1600 : 402);
			RacePush(race, 0, "race.start", StartMessage(race, 0));
			return "ok";
		}

		private string RaceChallenge(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			JsonObject friend = FindByNetwork(Str(request["networktype"]), Str(request["networkid"]));
			if (player == null)
				return "notLoggedIn";
			if (!CanBet(player, request))
				return "notEnoughMoney";
			if (friend == null || !mSessions.Any(s => s.Common && s.Player == friend))
				return "userNotOnline";
			LeaveRace(player);
			mChallenges.Add(Tuple.Create(friend, player, request));
			JsonObject info = player["info"] == null ? new JsonObject() : player["info"].AsObject();
			Push(friend, "race.challenged", new JsonObject
			{
				["challengerID"] = player["id"].DeepClone(), ["networkid"] = player["networkid"].DeepClone(),
				["networkinfo"] = new JsonObject { ["first_name"] = info["first_name"]?.DeepClone(), ["last_name"] = info["last_name"]?.DeepClone(), ["photo_small"] = info["photo_small"]?.DeepClone() },
				["raceType"] = Int(request["raceType"]), ["bet"] = Int(request["bet"]), ["betCurrency"] = Int(request["betCurrency"]),
			});
			return "ok";
		}

		/// <summary>The challenged player takes the challenge: race.start to both.</summary>
		private string RaceAccept(Session session, JsonObject request, JsonObject reply)
		{
			Tuple<JsonObject, JsonObject, JsonObject> challenge = TakeChallenge(session.Player, request);
			if (challenge == null)
				return "notChallenger";
			if (!mSessions.Any(s => s.Common && s.Player == challenge.Item2))
				return "challengerNotOnline";
			if (!CanBet(challenge.Item1, challenge.Item3))
				return "notEnoughMoney";
			LeaveRace(challenge.Item1);
			RaceMatch race = NewRace(challenge.Item3, challenge.Item2, challenge.Item1);
			RacePush(race, 0, "race.start", StartMessage(race, 0));
			RacePush(race, 1, "race.start", StartMessage(race, 1));
			return "ok";
		}

		private string RaceRefuse(Session session, JsonObject request, JsonObject reply)
		{
			Tuple<JsonObject, JsonObject, JsonObject> challenge = TakeChallenge(session.Player, request);
			if (challenge == null)
				return "notChallenger";
			Push(challenge.Item2, "race.refused", new JsonObject { ["networkid"] = session.Player["networkid"].DeepClone() });
			return "ok";
		}

		/// <summary>Ready from both sides (at once against a bot): race.go.</summary>
		private string RaceReady(Session session, JsonObject request, JsonObject reply)
		{
			RaceMatch race = FindRace(session.Player);
			if (race == null)
				return "notInRace";
			int side = Array.IndexOf(race.Players, session.Player);
			race.Ready[side] = true;
			if (!session.Common)
				race.Sessions[side] = session;
			if (race.Players[1] == null || race.Ready[1 - side])
			{
				for (int i = 0; i < 2; i++)
				{
					if (race.Players[i] != null)
						RacePush(race, i, "race.go", new JsonObject());
				}
			}
			return "ok";
		}

		/// <summary>Passed on to the other player; the sender gets no reply, as the client takes any race.report for the opponent's.</summary>
		private string RaceReport(Session session, JsonObject request, JsonObject reply)
		{
			RaceMatch race = FindRace(session.Player);
			if (race != null && race.Players[1] != null)
			{
				int other = 1 - Array.IndexOf(race.Players, session.Player);
				RacePush(race, other, "race.report", new JsonObject { ["time"] = Int(request["time"]), ["distance"] = Int(request["distance"]), ["speed"] = Int(request["speed"]), ["accel"] = Int(request["accel"]) });
			}
			return null;
		}

		/// <summary>
		/// When both have finished, or the one player against the bot's time: the winner by time, the bet moved, reputation
		/// given, the ratings moved by a plain Elo step (a bot with its own rating), each one's best time on the distance
		/// kept and the win counted for the quests.
		/// </summary>
		private string RaceFinish(Session session, JsonObject request, JsonObject reply)
		{
			RaceMatch race = FindRace(session.Player);
			if (race == null)
				return "notInRace";
			race.Finish[Array.IndexOf(race.Players, session.Player)] = request;
			if (race.Players[1] != null && race.Finish.Contains(null))
				return "ok";
			double[] times = { Num(race.Finish[0]["time"]), race.Players[1] == null ? Num(race.BotParams["resultTime"]) : Num(race.Finish[1]["time"]) };
			int winner = times[0] <= times[1] ? 0 : 1;
			string money = race.Currency == 1 ? "moneyEU" : "moneyRU";
			int bet = race.Currency == 2 ? 0 : race.Bet;
			JsonObject rules = mData["race"].AsObject();
			int[] reputation = { Int(rules[winner == 0 ? "reputationWin" : "reputationLose"]), Int(rules[winner == 1 ? "reputationWin" : "reputationLose"]) };
			double[] elo = race.Players.Select(p => p == null ? Num(rules["botRating"]) : Num(p["eloRating"])).ToArray();
			int elo_step = (int)Math.Round(Num(rules["eloK"]) / (1 + Math.Pow(10, (elo[winner] - elo[1 - winner]) / 400)));
			string best = "bestRaceResult" + race.Type;
			for (int i = 0; i < 2; i++)
			{
				JsonObject player = race.Players[i];
				if (player == null)
					continue;
				player[money] = Int(player[money]) + (i == winner ? bet : -bet);
				Reputation(player, reputation[i]);
				player["eloRating"] = Int(player["eloRating"]) + (i == winner ? elo_step : -elo_step);
				if (Num(player[best]) == 0 || times[i] < Num(player[best]))
					player[best] = (int)times[i];
				if (i == winner)
					Progress(player, "race.won");
				if (race.Finish[i]["log"] is JsonArray log && log.Any(e => e["nitro"] != null))
					UseNitro(player);
			}
			mRaces.Remove(race);
			for (int i = 0; i < 2; i++)
			{
				if (race.Players[i] == null)
					continue;
				int o = 1 - i;
				JsonObject bot_finish = new JsonObject { ["speed"] = Float(Num(race.BotParams?["finishSpeed"])), ["timeTo100kph"] = Float(Num(race.BotParams?["timeTo100kph"])) };
				JsonObject[] finish = { race.Finish[i], race.Finish[o] ?? bot_finish };
				RacePush(race, i, "race.finished", new JsonObject
				{
					["isWinner"] = i == winner, ["betCurrency"] = race.Currency,
					["cars"] = new JsonArray(race.Cars[i]["name"].DeepClone(), race.Cars[o]["name"].DeepClone()),
					["enginePower"] = new JsonArray(race.Cars[i]["enginePower"].DeepClone(), race.Cars[o]["enginePower"].DeepClone()),
					["resultTime"] = new JsonArray((int)times[i], (int)times[o]),
					["finishSpeed"] = new JsonArray(Float(Num(finish[0]["speed"])), Float(Num(finish[1]["speed"]))),
					["timeTo100kph"] = new JsonArray(Float(Num(finish[0]["timeTo100kph"])), Float(Num(finish[1]["timeTo100kph"]))),
					["bet"] = new JsonArray(bet, bet), ["betCommission"] = new JsonArray(0, 0),
					["reputation"] = new JsonArray(Float(reputation[i]), Float(reputation[o])),
				});
			}
			return "ok";
		}

		/// <summary>The player leaves the pool or the race; a live opponent's race is broken.</summary>
		private string RaceStop(Session session, JsonObject request, JsonObject reply)
		{
			LeaveRace(session.Player);
			return "ok";
		}

		/// <summary>How many players wait in the pool for each bet.</summary>
		private string RaceGetCount(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject list = new JsonObject();
			foreach (IGrouping<string, JsonObject> bet in mPool.Values.GroupBy(r => Str(r["bet"])))
				list[bet.Key] = bet.Count();
			reply["list"] = list;
			return "ok";
		}

		/// <summary>The bot's name the client chose, kept on the race.</summary>
		private string RaceSetBotID(Session session, JsonObject request, JsonObject reply)
		{
			RaceMatch race = FindRace(session.Player);
			if (race == null || race.BotParams == null)
				return "notInRace";
			race.BotParams["botID"] = Int(request["botID"]);
			return "ok";
		}

		//-----------------------------------------------------
		// Race helpers
		//-----------------------------------------------------
		private RaceMatch NewRace(JsonObject request, JsonObject first, JsonObject second)
		{
			RaceMatch race = new RaceMatch { ID = mNextID++, Type = Int(request["raceType"]), Bet = Int(request["bet"]), Currency = Int(request["betCurrency"]) };
			race.Players[0] = first;
			race.Players[1] = second;
			race.Cars[0] = RaceCar(first, true);
			// The bot drives the player's model as the shop sells it, without parts.
			race.Cars[1] = RaceCar(second ?? first, second != null);
			mRaces.Add(race);
			return race;
		}

		private RaceMatch FindRace(JsonObject player)
		{
			return mRaces.FirstOrDefault(r => player != null && r.Players.Contains(player));
		}

		private void LeaveRace(JsonObject player)
		{
			mPool.Remove(player);
			RaceMatch race = FindRace(player);
			if (race == null)
				return;
			mRaces.Remove(race);
			int other = 1 - Array.IndexOf(race.Players, player);
			if (race.Players[other] != null)
				RacePush(race, other, "race.broken", new JsonObject());
		}

		private Tuple<JsonObject, JsonObject, JsonObject> TakeChallenge(JsonObject player, JsonObject request)
		{
			Tuple<JsonObject, JsonObject, JsonObject> challenge = mChallenges.FirstOrDefault(c => c.Item1 == player && Str(c.Item2["id"]) == Str(request["challengerID"]));
			mChallenges.Remove(challenge);
			return challenge;
		}

		private static bool CanBet(JsonObject player, JsonObject request)
		{
			int currency = Int(request["betCurrency"]);
			return currency == 2 || Int(request["bet"]) <= Int(player[currency == 1 ? "moneyEU" : "moneyRU"]);
		}

		private static bool HasNitro(JsonObject player)
		{
			return player != null && player["inventory"].AsArray().Any(i => Str(i["stringID"]) == "gadget_nitro" && Int(i["amount"]) > 0);
		}

		private static void UseNitro(JsonObject player)
		{
			JsonNode nitro = player["inventory"].AsArray().First(i => Str(i["stringID"]) == "gadget_nitro");
			nitro["amount"] = Int(nitro["amount"]) - 1;
		}

		/// <summary>A race message to the player's race connection, or before it is known their common one.</summary>
		private void RacePush(RaceMatch race, int side, string type, JsonObject message)
		{
			if (race.Sessions[side] != null && mSessions.Contains(race.Sessions[side]))
				Push(race.Sessions[side], type, message);
			else
				Push(race.Players[side], type, message);
		}

		private static void Fill(JsonObject reply, JsonObject message)
		{
			foreach (KeyValuePair<string, JsonNode> field in message.ToList())
			{
				message.Remove(field.Key);
				reply[field.Key] = field.Value;
			}
		}

		/// <summary>race.start as one side sees it: the cars, nitro, and the race connection or the bot.</summary>
		private JsonObject StartMessage(RaceMatch race, int side)
		{
			JsonObject rules = mData["race"].AsObject();
			JsonObject other = race.Players[1 - side];
			JsonObject message = new JsonObject
			{
				["raceType"] = race.Type, ["isBot"] = other == null, ["otherID"] = other == null ? 0 : Int(other["id"]),
				["carSelf"] = race.Cars[side].DeepClone(), ["carOther"] = race.Cars[1 - side].DeepClone(),
				["selfHasNitro"] = HasNitro(race.Players[side]), ["otherHasNitro"] = HasNitro(other), ["selfHasFuel"] = false,
				["nitroTime"] = rules["nitroTime"].DeepClone(), ["nitroForceBonus"] = rules["nitroForceBonus"].DeepClone(),
			};
			if (other == null)
			{
				message["botParams"] = race.BotParams.DeepClone();
				return message;
			}
			message["raceID"] = race.ID;
			message["raceHost"] = "127.0.0.1";
			message["racePort"] = TcpPort;
			message["otherNetworkID"] = other["networkid"].DeepClone();
			message["otherNetworkInfo"] = other["info"] == null ? null : other["info"].DeepClone();
			return message;
		}

		/// <summary>The race figures of a player's current car: its model's from the catalogue, with the parts' power, moment and mass when with_parts.</summary>
		private JsonObject RaceCar(JsonObject player, bool with_parts)
		{
			JsonObject car = player["cars"].AsArray().Select(c => c.AsObject()).First(c => Int(c["id"]) == Int(player["currentCarID"]));
			JsonArray items = with_parts ? car["items"].AsArray() : new JsonArray();
			JsonObject race_car = ShopItem(Int(car["itemid"]))["race"].DeepClone().AsObject();
			race_car["name"] = car["name"].DeepClone();
			race_car["modelID"] = car["modelID"].DeepClone();
			race_car["colorID"] = car["colorID"].DeepClone();
			race_car["diskID"] = car["diskID"].DeepClone();
			race_car["vinylID"] = car["vinylID"].DeepClone();
			race_car["mass"] = Int(car["mass"]) + items.Sum(i => Int(i["attrs"]["mass"]));
			race_car["enginePower"] = Float(Num(car["enginePower"]) + items.Sum(i => Num(i["attrs"]["enginePower"])));
			race_car["engineMoment"] = Float(Num(car["engineMoment"]) + items.Sum(i => Num(i["attrs"]["engineMoment"])));
			return race_car;
		}

		/// <summary>
		/// The bot's drive over the distance, worked out with the client's car model (RaceCarParameters) in its
		/// physics steps: full throttle, a shift at each gear's shift point; the log has a record a shift.
		/// </summary>
		private static JsonObject BotParams(JsonObject car, int distance_limit)
		{
			const double STEP = 0.02;
			double mass = Num(car["mass"]), air = Num(car["cx"]) * 1.25 * Num(car["crossSect"]) / 2;
			int min_rpm = Int(car["rpmMin"]), max_rpm = Int(car["rpmMax"]), damage_rpm = Int(car["rpmDamage"]);
			int extra_min = Int(car["rpmExtraMin"]), extra_max = Int(car["rpmExtraMax"]), gears = Int(car["numTransmissions"]);
			double[] factors = car["transmissions"].AsArray().Select(Num).ToArray();
			double radius = Num(car["wheelDiameter"]) * 2.54 / 100 / 2, kpd = Num(car["transmissionKPD"]);
			double grip = Math.Round(9.8 * mass / 2 * 1.5);
			double[] normal = new double[gears], reduced = new double[gears], tire = new double[gears];
			for (int i = 0; i < gears; i++)
			{
				double force = Math.Round(Num(car["engineMoment"]) / radius * factors[i + 1] * factors[0] * kpd);
				double limit = grip + Math.Round(force * 1.5 * 0.3 / 2.7);
				normal[i] = Math.Min(force, limit);
				reduced[i] = Math.Min(force / 2, limit);
				tire[i] = 60 / (radius * 2 * Math.PI) * factors[i + 1] * factors[0];
			}
			int[] shift = new int[gears];
			for (int i = 0; i < gears - 1; i++)
				shift[i] = (int)Math.Max(extra_max, Math.Min(max_rpm, extra_max + (normal[i + 1] - normal[i]) * (max_rpm - extra_max) / (reduced[i] - normal[i])));
			shift[gears - 1] = damage_rpm;

			JsonArray log = new JsonArray(new JsonObject { ["time"] = 0, ["throttle"] = true, ["gear"] = 1 });
			double speed = 0, distance = 0, time = 0, to100 = 0;
			int gear = 1, rpm = min_rpm;
			bool limiter = false;
			while (distance < distance_limit && time < 600)
			{
				if (gear < gears && rpm >= shift[gear - 1])
				{
					gear++;
					log.Add(new JsonObject { ["time"] = (int)Math.Round(time * 1000), ["throttle"] = true, ["gear"] = gear, ["speed"] = Float(speed), ["distance"] = Float(distance) });
				}
				int calculated = (int)(speed * tire[gear - 1]);
				double force = limiter ? reduced[gear - 1] : calculated <= min_rpm ? reduced[gear - 1]
					: calculated < extra_min && extra_min > min_rpm ? reduced[gear - 1] + (normal[gear - 1] - reduced[gear - 1]) * (calculated - min_rpm) / (extra_min - min_rpm)
					: calculated <= extra_max ? normal[gear - 1]
					: normal[gear - 1] + (reduced[gear - 1] - normal[gear - 1]) * (calculated - extra_max) / (max_rpm - extra_max);
				force -= (limiter ? (int)(mass * 0.014) << 9 : mass * 0.014) + air * Math.Pow(Math.Min(speed, 99), 2);
				if (limiter && rpm < damage_rpm)
					limiter = false;
				if (limiter && force > 0)
					force = -2 * mass;
				speed = Math.Max(0, speed + force / mass * STEP);
				distance += speed * STEP;
				time += STEP;
				if (to100 <= 0 && speed >= 100 / 3.6)
					to100 = time;
				rpm = Math.Max(Math.Min((int)(speed * tire[gear - 1]), max_rpm), min_rpm);
				limiter = limiter || speed * tire[gear - 1] > max_rpm;
			}
			return new JsonObject { ["log"] = log, ["resultTime"] = (int)Math.Round(time * 1000), ["finishSpeed"] = Float(speed), ["timeTo100kph"] = Float(to100) };
		}
	}
}
