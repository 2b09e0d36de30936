// Stand-in for the game server's reward for a social wall post: once a day, the fields its `get` names.
using System;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>user.postWall {get:[field…]}: each named field raised by data/game.json's postWall amount, on the first post of a (UTC) day.</summary>
		private string PostWall(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if (Str(player["wallPostDay"]) == today)
				return "ok";

			player["wallPostDay"] = today;
			foreach (JsonNode field in request["get"].AsArray())
			{
				if (Str(field) == "reputation")
					Reputation(player, Int(mData["postWall"]["reputation"]));
				else
					player[Str(field)] = Int(player[Str(field)]) + Int(mData["postWall"][Str(field)]);
				reply[Str(field)] = player[Str(field)].DeepClone();
			}
			return "ok";
		}
	}
}
