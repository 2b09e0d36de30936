// Stand-in for the game server's logic: players kept in memory, the shop catalogue and a new player's start from data/game.json, and a method per command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	/// <summary>One connection (common, chat or race) and the player logged in on it.</summary>
	public class Session
	{
		public readonly Action<string> Send;
		public JsonObject Player;
		/// <summary>Logged in by name (the common connection), not by id (chat, race).</summary>
		public bool Common;
		/// <summary>calendar.events has gone out on this connection.</summary>
		public bool CalendarSent;
		/// <summary>The network type and id a "$NT$" login came through: a merged account has two.</summary>
		public string[] Network;

		public Session(Action<string> send)
		{
			Send = send;
		}
	}

	public partial class Game
	{
		public int HttpPort;
		public int TcpPort;
		public int WsPort;

		/// <summary>Fills the reply and returns its errorCode.</summary>
		private delegate string Command(Session session, JsonObject request, JsonObject reply);

		private readonly JsonObject mData;
		private readonly Dictionary<string, Command> mCommands;
		private readonly List<JsonObject> mPlayers = new List<JsonObject>();
		private readonly List<Session> mSessions = new List<Session>();
		/// <summary>Pushes made while a command runs, sent after its reply.</summary>
		private readonly List<KeyValuePair<Session, string>> mOutbox = new List<KeyValuePair<Session, string>>();
		private int mNextID = 1;

		public Game(string data_dir)
		{
			mData = JsonNode.Parse(File.ReadAllText(Path.Combine(data_dir, "game.json"))).AsObject();
			mCommands = new Dictionary<string, Command>
			{
				{ "user.register", Register },
				{ "user.login", Login },
				{ "user.logout", Logout },
				{ "common/user.logout", Logout },
				{ "user.ping", Ping },
				{ "user.info", Info },
				{ "user.setInfo", SetInfo },
				{ "shop.get", ShopGet },
				{ "quest.get", QuestGet },
				{ "quest.snsGroupJoined", QuestGroupJoined },
				{ "user.setTutorialStage", SetTutorialStage },
				{ "chat.getChannels", ChatGetChannels },
				{ "chat.setChannel", ChatSetChannel },
				{ "chat.say", ChatSay },
				{ "chat.getNetworkInfo", ChatGetNetworkInfo },
				{ "chat.mute", ChatMute },
				{ "user.setCurrentCar", SetCurrentCar },
				{ "shop.sellCar", SellCar },
				{ "shop.buyCarSlot", BuyCarSlot },
				{ "shop.buy", ShopBuy },
				{ "shop.unlock", ShopUnlock },
				{ "common/mobile.moveUser", MoveUser },
				{ "premium.buy", PremiumBuy },
				{ "gamble.get", GambleGet },
				{ "gamble.roll", GambleRoll },
				{ "user.rating", Rating },
				{ "garage.install", Install },
				{ "garage.upgrade", Upgrade },
				{ "garage.repair", Repair },
				{ "garage.repairAll", RepairAll },
				{ "customize.setRPM", SetRPM },
				{ "customize.buyRPM", BuyRPM },
				{ "customize.setMaxSpeed", SetMaxSpeed },
				{ "customize.buyMomentBonus", BuyMomentBonus },
				{ "customize.resetMomentBonus", ResetMomentBonus },
				{ "customize.setDisks", SetDisks },
				// The commands of the later jobs go here.
				{ "user.postWall", PostWall },
				{ "customize.getKey", GetKey },
				{ "race.start", RaceStart },
				{ "race.check", RaceCheck },
				{ "race.challenge", RaceChallenge },
				{ "race.accept", RaceAccept },
				{ "race.refuse", RaceRefuse },
				{ "race.ready", RaceReady },
				{ "race.report", RaceReport },
				{ "race.finish", RaceFinish },
				{ "race.stop", RaceStop },
				{ "race.getCount", RaceGetCount },
				{ "race.setBotID", RaceSetBotID },
				{ "race.logout", Logout },
				{ "user.checkOnline", CheckOnline },
				{ "user.checkInactive", CheckInactive },
				{ "user.invite", Invite },
				{ "friend.inviteEnergy", InviteEnergy },
				{ "friend.getEnergyInvites", GetEnergyInvites },
				{ "garage.giveMoney", GiveMoney },
				{ "garage.giveBeer", GiveBeer },
				{ "garage.punctureTire", PunctureTire },
				{ "garage.callCops", CallCops },
				{ "garage.steal", Steal },
			};
		}

		public void Handle(Session session, string json)
		{
			JsonObject request = JsonNode.Parse(json).AsObject();
			string type = Str(request["type"]);
			JsonObject reply = new JsonObject { ["type"] = type, ["errorCode"] = "ok" };
			Command command;
			KeyValuePair<Session, string>[] pushes;
			lock (this)
			{
				if (!mSessions.Contains(session))
					mSessions.Add(session);
				reply["errorCode"] = mCommands.TryGetValue(type, out command) ? command(session, request, reply) : "unknownCommand";
				pushes = mOutbox.ToArray();
				mOutbox.Clear();
			}
			// The client measures its lag from the time it sent.
			if (request["_clientTime"] != null)
				reply["_clientTime"] = request["_clientTime"].DeepClone();

			Console.WriteLine("snipe " + type + " -> " + reply["errorCode"]);
			// A command that returns no errorCode sends no reply.
			if (reply["errorCode"] != null)
				session.Send(reply.ToJsonString());
			foreach (KeyValuePair<Session, string> push in pushes)
				push.Key.Send(push.Value);
		}

		/// <summary>The connection has closed: its player is no longer online on it.</summary>
		public void Disconnect(Session session)
		{
			lock (this)
				mSessions.Remove(session);
		}

		/// <summary>A server message to a player's common connections, sent after the current reply; false when the player isn't connected.</summary>
		private bool Push(JsonObject player, string type, JsonObject message)
		{
			List<Session> sessions = mSessions.Where(s => s.Common && s.Player == player).ToList();
			foreach (Session session in sessions)
				Push(session, type, message);
			return sessions.Count > 0;
		}

		private void Push(Session session, string type, JsonObject message)
		{
			message["type"] = type;
			message["errorCode"] = "ok";
			Console.WriteLine("snipe push " + type + " to " + Str(session.Player["name"]));
			mOutbox.Add(new KeyValuePair<Session, string>(session, message.ToJsonString()));
		}

		//-----------------------------------------------------
		// Accounts
		//-----------------------------------------------------
		private string Register(Session session, JsonObject request, JsonObject reply)
		{
			string name = Str(request["name"]);
			string network_type = Str(request["networktype"]);
			string network_id = Str(request["networkid"]);
			if (FindPlayer("name", name) != null)
				return "userExists";
			if (network_id != string.Empty && FindByNetwork(network_type, network_id) != null)
				return "networkidExists";

			JsonObject player = mData["newPlayer"].DeepClone().AsObject();
			player["id"] = mNextID++;
			player["name"] = name;
			player["password"] = Str(request["password"]);
			player["gender"] = Int(request["gender"]);
			player["networktype"] = network_type;
			player["networkid"] = network_id;
			player["isModerator"] = mData["chat"]["moderators"].AsArray().Any(m => Str(m) == network_id);
			player["loginCount"] = 0;

			JsonObject start = mData["start"].AsObject();
			JsonObject car = NewCar(ShopItem(Int(start["car"])));
			foreach (JsonNode item_id in start["items"].AsArray())
				car["items"].AsArray().Add(Wear(NewItem(ShopItem(Int(item_id))), Int(start["itemLife"])));
			player["cars"] = new JsonArray(car);
			player["currentCarID"] = car["id"].DeepClone();

			mPlayers.Add(player);
			reply["id"] = player["id"].DeepClone();
			return "ok";
		}

		/// <summary>
		/// The common connection logs in by name, or as "$NT$" with loginNetworkID; the chat and race
		/// connections log in by the id the first login gave.
		/// </summary>
		private string Login(Session session, JsonObject request, JsonObject reply)
		{
			bool common = request["name"] != null;
			string name = Str(request["name"]);
			JsonObject player;
			if (!common)
				player = FindPlayer("id", Str(request["id"]));
			else if (name.Length > 1 && name.StartsWith("$") && name.EndsWith("$"))
				player = FindByNetwork(name.Trim('$'), Str(request["loginNetworkID"]));
			else
				player = FindPlayer("name", name);

			if (player == null)
				return "userNotFound";
			if (Str(player["password"]) != Str(request["password"]))
				return "wrongPassword";

			session.Player = player;
			session.Common = common;
			session.Network = name.StartsWith("$") ? new[] { name.Trim('$'), Str(request["loginNetworkID"]) } : null;
			if (!common)
				return "ok";

			player["loginCount"] = Int(player["loginCount"]) + 1;
			LoginDay(player);
			player["lastLogin"] = DateTime.UtcNow.ToString("o");
			if (request["info"] != null)
				player["info"] = request["info"].DeepClone();
			foreach (string key in new[] { "id", "name", "loginCount", "tutorialStage", "settingsVideo", "settingsSound", "settingsMusic", "isMuted", "hasPayed" })
				reply[key] = player[key] == null ? null : player[key].DeepClone();
			reply["chatHost"] = "127.0.0.1";
			reply["chatPort"] = TcpPort;
			return "ok";
		}

		private string Logout(Session session, JsonObject request, JsonObject reply)
		{
			session.Player = null;
			return "ok";
		}

		private string Ping(Session session, JsonObject request, JsonObject reply)
		{
			return "ok";
		}

		/// <summary>A player by id, by network id and type, or else the session's own; then all their state but the password, and their current car's figures.</summary>
		private string Info(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player;
			if (request["id"] != null)
				player = FindPlayer("id", Str(request["id"]));
			else if (request["networkid"] != null)
				player = FindByNetwork(Str(request["networktype"]), Str(request["networkid"]));
			else if (session.Player != null)
				player = session.Player;
			else
				return "notLoggedIn";

			if (player == null)
			{
				reply["networkid"] = request["networkid"] == null ? null : request["networkid"].DeepClone();
				reply["networktype"] = request["networktype"] == null ? null : request["networktype"].DeepClone();
				return "noSuchUser";
			}

			foreach (KeyValuePair<string, JsonNode> field in player)
			{
				if (field.Key != "password")
					reply[field.Key] = field.Value == null ? null : field.Value.DeepClone();
			}
			// The player's own info names the network they logged in through, as the client files it under that.
			if (player == session.Player && session.Network != null)
			{
				reply["networktype"] = session.Network[0];
				reply["networkid"] = session.Network[1];
			}
			PremiumLeft(player);
			reply["isPremium"] = player["isPremium"].DeepClone();
			reply["premiumLeft"] = player["premiumLeft"].DeepClone();
			reply["infoUID"] = player["id"].DeepClone();
			if (session.Player != null && player != session.Player)
				reply["garageDisabled"] = GarageDisabled(session.Player, player);
			reply["level"] = Level(Int(player["reputation"]));

			JsonObject car = player["cars"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => Int(c["id"]) == Int(player["currentCarID"]));
			if (car != null)
			{
				// Installed parts add their power and moment to the car's own and take their mass off it.
				CountDown(car);
				JsonArray items = car["items"].AsArray();
				double power = Num(car["enginePower"]) + items.Sum(i => Num(i["attrs"]["enginePower"]));
				double moment = Num(car["engineMoment"]) + items.Sum(i => Num(i["attrs"]["engineMoment"]));
				reply["carID"] = car["modelID"].DeepClone();
				reply["carName"] = car["name"].DeepClone();
				reply["carPower"] = Float(power);
				reply["carMoment"] = Float(moment);
				reply["carMass"] = Int(car["mass"]) - items.Sum(i => Int(i["attrs"]["mass"]));
				reply["carMaxSpeed"] = car["maxSpeed"].DeepClone();
				reply["carColorID"] = car["colorID"].DeepClone();
				reply["carDiskID"] = car["diskID"].DeepClone();
				reply["carVinylID"] = car["vinylID"].DeepClone();
				reply["carVinylSet"] = car["vinylSet"].DeepClone();
				reply["carRating"] = (int)Math.Round(power);
				reply["carMaxRating"] = ShopItem(Int(car["itemid"]))["maxRating"].DeepClone();
				reply["carItems"] = items.DeepClone();
			}
			// The client never asks for the calendar, and its garage screens read it as soon as the player's
			// first own info is in: it goes out ahead of that reply.
			if (player == session.Player && !session.CalendarSent)
			{
				session.CalendarSent = true;
				session.Send(new JsonObject { ["type"] = "calendar.events", ["errorCode"] = "ok", ["list"] = mData["calendar"].DeepClone() }.ToJsonString());
			}
			return "ok";
		}

		private string SetInfo(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			session.Player["info"] = request["data"] == null ? null : request["data"].DeepClone();
			return "ok";
		}

		//-----------------------------------------------------
		// Shop
		//-----------------------------------------------------
		/// <summary>Without a group the groups; with one, its items from offset on.</summary>
		private string ShopGet(Session session, JsonObject request, JsonObject reply)
		{
			int group = Int(request["groupID"]);
			if (group == 0)
			{
				reply["itemGroups"] = mData["groups"].DeepClone();
				return "ok";
			}
			reply["groupID"] = group;
			reply["shopItems"] = new JsonArray(mData["items"].AsArray().Where(i => Int(i["groupID"]) == group)
				.Skip(Int(request["offset"])).Select(i => i.DeepClone()).ToArray());
			// A car's lock is the player's own.
			foreach (JsonNode car in reply["shopItems"].AsArray().Where(i => session.Player != null && i["attrs"]["minReputationLevel"] != null))
				car["isLocked"] = Locked(session.Player, car);
			return "ok";
		}

		private JsonObject ShopItem(int id)
		{
			return mData["items"].AsArray().Select(i => i.AsObject()).First(i => Int(i["id"]) == id);
		}

		/// <summary>A player's car made from a shop car: its model's figures, no parts yet.</summary>
		private JsonObject NewCar(JsonObject shop_car)
		{
			JsonObject attrs = shop_car["attrs"].AsObject();
			return new JsonObject
			{
				["id"] = mNextID++, ["itemid"] = shop_car["id"].DeepClone(), ["modelID"] = attrs["carID"].DeepClone(),
				["name"] = shop_car["name"].DeepClone(), ["mass"] = shop_car["mass"].DeepClone(),
				["enginePower"] = shop_car["enginePower"].DeepClone(), ["engineMoment"] = shop_car["engineMoment"].DeepClone(),
				["maxSpeed"] = shop_car["maxSpeed"].DeepClone(), ["modelMaxSpeed"] = shop_car["maxSpeed"].DeepClone(),
				["rpmMax"] = shop_car["rpmMax"].DeepClone(), ["rpmMaxModel"] = shop_car["rpmMax"].DeepClone(), ["rpmMaxMax"] = 0,
				["momentBase"] = shop_car["engineMoment"].DeepClone(), ["momentModel"] = shop_car["engineMoment"].DeepClone(), ["momentBonus"] = Float(0),
				["momentMax"] = shop_car["momentMax"].DeepClone(), ["momentAbsoluteMax"] = shop_car["momentAbsoluteMax"].DeepClone(),
				["priceRU"] = attrs["priceRU"].DeepClone(), ["priceEU"] = attrs["priceEU"].DeepClone(),
				["colorID"] = attrs["colorID"].DeepClone(), ["diskID"] = 0, ["vinylID"] = 0, ["hasVinyl"] = false, ["vinylSet"] = false,
				["items"] = new JsonArray(),
			};
		}

		/// <summary>A part installed on a player's car, made from a shop part: new, fully whole; its id is the shop part's, as the client looks it up by either.</summary>
		private JsonObject NewItem(JsonObject shop_part)
		{
			JsonObject item = new JsonObject { ["id"] = shop_part["id"].DeepClone(), ["itemid"] = shop_part["id"].DeepClone() };
			foreach (string key in new[] { "name", "stringID", "typeID", "slotID", "groupID", "grade", "isBreakable", "attrs" })
				item[key] = shop_part[key] == null ? null : shop_part[key].DeepClone();
			item["life"] = 100;
			item["lvl"] = 1;
			item["exp"] = 0;
			item["mexp"] = 100;
			item["timeLeft"] = 0;
			item["repairPrice"] = 0;
			return item;
		}

		//-----------------------------------------------------
		// Helpers
		//-----------------------------------------------------
		private JsonObject FindPlayer(string key, string value)
		{
			return mPlayers.FirstOrDefault(p => Str(p[key]) == value);
		}

		private JsonObject FindByNetwork(string network_type, string network_id)
		{
			// A merged account is found through each of its networks.
			return mPlayers.FirstOrDefault(p => Str(p["networktype"]) == network_type && Str(p["networkid"]) == network_id
				|| p["linkedNetworks"] != null && Str(p["linkedNetworks"][network_type]) == network_id);
		}

		/// <summary>The level is the count of level thresholds the reputation has reached.</summary>
		private int Level(int reputation)
		{
			return mData["levels"].AsArray().Count(threshold => Int(threshold) <= reputation);
		}

		private static string Str(JsonNode node)
		{
			return node == null ? string.Empty : node.ToString();
		}

		private static int Int(JsonNode node)
		{
			return (int)Num(node);
		}

		private static double Num(JsonNode node)
		{
			return node == null ? 0 : double.Parse(node.ToString(), CultureInfo.InvariantCulture);
		}

		/// <summary>A fraction is written with its decimal point (30.0), as the client casts such fields to float.</summary>
		private static JsonNode Float(double value)
		{
			return JsonNode.Parse(value.ToString("0.0##", CultureInfo.InvariantCulture));
		}
	}
}
