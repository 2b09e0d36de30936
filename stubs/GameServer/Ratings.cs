// Stand-in for the game server's ratings: the party screen's groups ranked from the players' stored state.
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>The party screen's rows a group.</summary>
		private const int RATING_ROWS = 6;

		/// <summary>The king (the most reputation), each group's first players and the player's own figures.</summary>
		private string Rating(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject player = session.Player;
			if (player == null)
				return "notLoggedIn";
			mPlayers.ForEach(ReputationDay);
			JsonArray ratings = Ranked(player, "reputation", true);
			reply["king"] = ratings[0].DeepClone();
			reply["eloRatings"] = Ranked(player, "eloRating", true);
			reply["euroRatings"] = Ranked(player, "reputationGainedToday", true);
			reply["ratings"] = ratings;
			reply["races0"] = Ranked(player, "bestRaceResult0", false);
			reply["races1"] = Ranked(player, "bestRaceResult1", false);
			foreach (string key in new[] { "eloRating", "reputationGainedToday", "bestRaceResult0", "bestRaceResult1" })
				reply[key] = Int(player[key]);
			return "ok";
		}

		/// <summary>
		/// The players with the highest figure first, or for race times (ms) the lowest of those who have one; the asking
		/// player before others with the same figure, as the screen puts the player in the first row not above them.
		/// </summary>
		private JsonArray Ranked(JsonObject player, string key, bool highest)
		{
			IOrderedEnumerable<JsonObject> ranked = highest ? mPlayers.OrderByDescending(p => Num(p[key]))
				: mPlayers.Where(p => Num(p[key]) > 0).OrderBy(p => Num(p[key]));
			return new JsonArray(ranked.ThenBy(p => p != player).Take(RATING_ROWS).Select(p => (JsonNode)new JsonObject
			{
				["name"] = Str(p["name"]), ["networkid"] = Str(p["networkid"]), ["rating"] = Int(p[key]), ["userid"] = Int(p["id"]),
				["networkinfo"] = NetworkInfoOf(p),
			}).ToArray());
		}

		/// <summary>The social profile the player's client sent at login, with photos the web host serves where it has none.</summary>
		private JsonObject NetworkInfoOf(JsonObject player)
		{
			JsonObject info = player["info"] == null ? new JsonObject { ["id"] = Str(player["networkid"]), ["networktype"] = Str(player["networktype"]),
				["first_name"] = Str(player["name"]), ["last_name"] = string.Empty } : player["info"].DeepClone().AsObject();
			foreach (string photo in new[] { "photo_small", "photo_medium", "photo_big" })
			{
				if (Str(info[photo]) == string.Empty)
					info[photo] = "http://127.0.0.1:" + HttpPort + "/photos/" + Str(player["networkid"]) + ".png";
			}
			return info;
		}
	}
}
