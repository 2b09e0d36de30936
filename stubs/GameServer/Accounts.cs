// Stand-in for the game server's account merge: one player's two networks joined into the account the player keeps.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLifeServer
{
	public partial class Game
	{
		/// <summary>
		/// The primary (kept) account takes newNetworkType with that network's id and stays reachable through the
		/// other network too; the secondary account is dropped. Refused while either is logged in on a connection.
		/// </summary>
		private string MoveUser(Session session, JsonObject request, JsonObject reply)
		{
			JsonObject primary = FindByNetwork(Str(request["primaryNetworkType"]), Str(request["primaryNetworkID"]));
			JsonObject secondary = FindByNetwork(Str(request["secondaryNetworkType"]), Str(request["secondaryNetworkID"]));
			if (primary == null || secondary == null || primary == secondary)
				return "userNotFound";
			if (Str(primary["password"]) != Str(request["primaryPassword"]))
				return "wrongPassword";
			if (mSessions.Any(s => s.Common && (s.Player == primary || s.Player == secondary)))
				return "errorUserOnline";

			bool to_secondary = Str(request["newNetworkType"]) == Str(request["secondaryNetworkType"]);
			primary["linkedNetworks"] = new JsonObject
			{
				[Str(request["primaryNetworkType"])] = Str(request["primaryNetworkID"]),
				[Str(request["secondaryNetworkType"])] = Str(request["secondaryNetworkID"]),
			};
			primary["networktype"] = Str(request["newNetworkType"]);
			primary["networkid"] = Str(request[to_secondary ? "secondaryNetworkID" : "primaryNetworkID"]);
			if (Str(request["useSecondaryPassword"]) == "true")
				primary["password"] = Str(secondary["password"]);
			mPlayers.Remove(secondary);
			Console.WriteLine("moveUser " + Str(primary["name"]) + " now " + Str(primary["networktype"]) + Str(primary["networkid"]) + ", " + Str(secondary["name"]) + " dropped");
			return "ok";
		}
	}
}
