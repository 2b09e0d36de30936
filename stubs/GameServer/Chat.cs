// Stand-in for the game server's group chat: the channels from data/game.json, each channel's latest messages, the players' network info and the moderators' mutes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>The channel each chat connection has joined.</summary>
		private readonly Dictionary<Session, int> mChatChannels = new Dictionary<Session, int>();
		/// <summary>Each channel's messages, oldest first, with their senders' network info.</summary>
		private readonly Dictionary<int, List<JsonObject>> mChatMessages = new Dictionary<int, List<JsonObject>>();
		/// <summary>A muted player's chat.muted message, with the time the mute ends.</summary>
		private readonly Dictionary<JsonObject, KeyValuePair<DateTime, JsonObject>> mChatMutes = new Dictionary<JsonObject, KeyValuePair<DateTime, JsonObject>>();

		private string ChatGetChannels(Session session, JsonObject request, JsonObject reply)
		{
			reply["channels"] = mData["chat"]["channels"].DeepClone();
			return "ok";
		}

		/// <summary>Joins the channel; the reply carries its latest messages.</summary>
		private string ChatSetChannel(Session session, JsonObject request, JsonObject reply)
		{
			int id = Int(request["id"]);
			if (session.Player == null)
				return "notLoggedIn";
			if (!mData["chat"]["channels"].AsArray().Any(c => Int(c["id"]) == id))
				return "noSuchChannel";

			mChatChannels[session] = id;
			reply["id"] = id;
			reply["messages"] = new JsonArray(ChatMessages(id).Select(m => m.DeepClone()).ToArray());
			return "ok";
		}

		/// <summary>The line goes to every chat connection in the sender's channel, the sender's own too, unless a moderator has muted the sender.</summary>
		private string ChatSay(Session session, JsonObject request, JsonObject reply)
		{
			int channel;
			if (session.Player == null)
				return "notLoggedIn";
			if (!mChatChannels.TryGetValue(session, out channel))
				return "notInChannel";
			KeyValuePair<DateTime, JsonObject> mute;
			if (mChatMutes.TryGetValue(session.Player, out mute) && mute.Key > DateTime.UtcNow)
			{
				JsonObject muted = mute.Value.DeepClone().AsObject();
				muted["time"] = (int)(mute.Key - DateTime.UtcNow).TotalSeconds;
				Push(session.Player, "chat.muted", muted);
				return "userMuted";
			}

			JsonObject message = new JsonObject
			{
				["isKing"] = false, ["isMod"] = (bool)session.Player["isModerator"], ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				["text"] = Str(request["text"]), ["nt"] = Str(session.Player["networktype"]), ["nid"] = Str(session.Player["networkid"]), ["remove"] = false,
			};
			foreach (Session listener in mSessions.Where(s => s.Player != null && !s.Common && mChatChannels.ContainsKey(s) && mChatChannels[s] == channel))
				Push(listener, "chat.add", message.DeepClone().AsObject());

			List<JsonObject> messages = ChatMessages(channel);
			message["networkInfo"] = session.Player["info"] == null ? null : session.Player["info"].DeepClone();
			messages.Add(message);
			if (messages.Count > Int(mData["chat"]["history"]))
				messages.RemoveAt(0);
			return "ok";
		}

		/// <summary>The network info a player's client sent at login, found by network id and type.</summary>
		private string ChatGetNetworkInfo(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = FindByNetwork(Str(request["networktype"]), Str(request["id"]));
			if (player == null)
				return "noSuchUser";
			reply["networkInfo"] = player["info"] == null ? null : player["info"].DeepClone();
			return "ok";
		}

		/// <summary>A moderator mutes a player (name is the network id) for the data's time; the muted player is told why.</summary>
		private string ChatMute(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			if (!(bool)session.Player["isModerator"])
				return "notModerator";
			JsonObject player = FindByNetwork(Str(request["networktype"]), Str(request["name"]));
			if (player == null)
				return "noSuchUser";

			string note = Str(request["msg"]);
			JsonObject muted = new JsonObject
			{
				["msg"] = note != string.Empty ? note : Str(mData["chat"]["muteMessage"]),
				["nid"] = Str(player["networkid"]), ["nt"] = Str(player["networktype"]), ["time"] = Int(mData["chat"]["muteSeconds"]),
			};
			mChatMutes[player] = new KeyValuePair<DateTime, JsonObject>(DateTime.UtcNow.AddSeconds(Int(muted["time"])), muted);
			foreach (KeyValuePair<string, JsonNode> field in muted)
				reply[field.Key] = field.Value.DeepClone();
			Push(player, "chat.muted", muted.DeepClone().AsObject());
			return "ok";
		}

		private List<JsonObject> ChatMessages(int channel)
		{
			if (!mChatMessages.ContainsKey(channel))
				mChatMessages[channel] = new List<JsonObject>();
			return mChatMessages[channel];
		}
	}
}
