// Stand-in for the game server's styling: colours and disks bought for the current car (shop.buy takes the price), and the key that graffiti uploads and deletes carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>Each player's last key from customize.getKey, by player id.</summary>
		private readonly Dictionary<int, string> mKeys = new Dictionary<int, string>();

		/// <summary>shop.buy's colours and disks: a colour paints the current car; disks join the player's carDisks and go on the current car.</summary>
		private string BuyStyling(Session session, JsonObject player, JsonObject shop_item, JsonObject reply)
		{
			JsonObject attrs = shop_item["attrs"].AsObject();
			JsonObject car = player["cars"].AsArray().Select(c => c.AsObject()).First(c => Int(c["id"]) == Int(player["currentCarID"]));
			if (attrs["colorID"] != null)
				car["colorID"] = attrs["colorID"].DeepClone();
			else
			{
				car["diskID"] = attrs["diskID"].DeepClone();
				if (!player["carDisks"].AsArray().Any(d => Int(d) == Int(attrs["diskID"])))
					player["carDisks"].AsArray().Add(Int(attrs["diskID"]));
			}
			return "ok";
		}

		private string GetKey(Session session, JsonObject request, JsonObject reply)
		{
			if (session.Player == null)
				return "notLoggedIn";
			string key = Guid.NewGuid().ToString("N");
			mKeys[Int(session.Player["id"])] = key;
			reply["key"] = key;
			return "ok";
		}

		/// <summary>The web host's check of an upload's or delete's key: the one last given to that player.</summary>
		public bool KeyValid(string user_id, string key)
		{
			lock (this)
			{
				int id;
				return int.TryParse(user_id, out id) && mKeys.ContainsKey(id) && mKeys[id] == key;
			}
		}
	}
}
