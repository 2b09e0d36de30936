using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class PartyTests
	{
		[Fact]
		public void PartyShowsTheKingAndEachGroupWithThePlayersInTheirOrderAndThePlayersOwnRow()
		{
			using (TestGame game = new TestGame("2014;Lena;Orlova;female"))
			{
				// A fresh server's first free roll gives 50 reputation, its second a nitro.
				PlayerWhoRollsFree(game.Server, "2114", "Anna", false);
				PlayerWhoRollsFree(game.Server, "2214", "Oleg", true);
				game.Play();
				game.Tap("SceneSet Party");
				UIParty party = Object.FindObjectOfType<UIParty>();
				UIPartyGroup races1 = party.groupItems[4];
				Assert.True(game.RunUntil(() => races1.partyItems[5].labelName.text != string.Empty));

				Assert.Equal("Anna\nTest", party.kingItem.labelName.text);
				Assert.Equal("1", party.kingItem.labelPlace.text);
				// Reputation, and the day's from the roll and the race: Anna, Oleg, the player; then rows that pad the list show no one.
				foreach (int group in new[] { 1, 2 })
				{
					Assert.Equal(new[] { "Anna\nTest", "Oleg\nTest", "Lena\nOrlova", "", "", "" }, Names(party.groupItems[group]));
					Assert.Equal(new[] { "50", "2" }, Figures(party.groupItems[group], group).Take(2));
				}
				// Oleg's race lost to the bot takes a plain Elo step off the start; the player comes first among equals.
				Assert.Equal(new[] { "Lena\nOrlova", "Anna\nTest", "Oleg\nTest" }, Names(party.groupItems[0]).Take(3));
				Assert.Equal(new[] { "1000", "1000", "984" }, Figures(party.groupItems[0], 0).Take(3));
				// His time is the first on 402 m; no one has one on 1600 m: there the player's own row is the sixth, without a place.
				Assert.Equal("Oleg\nTest", party.groupItems[3].partyItems[0].labelName.text);
				Assert.Equal("1", party.groupItems[3].partyItems[0].labelPlace.text);
				Assert.Equal("20.045", Figures(party.groupItems[3], 3)[0]);
				Assert.Equal("Lena\nOrlova", races1.partyItems[5].labelName.text);
				Assert.Equal("0.000", Figures(races1, 4)[5]);

				// Two replies at once (the screen opened twice): the groups show the second, and never the first's rows.
				TextWriter output = System.Console.Out;
				StringWriter log = new StringWriter();
				System.Console.SetOut(TextWriter.Synchronized(log));
				try
				{
					string photo = party.groupItems[1].partyItems[0].networkInfo.photo_small;
					GameEventDispatcher.GameEvent(ClientEvent.ResponseUserRating, Ratings("2914", "Xenia", photo));
					GameEventDispatcher.GameEvent(ClientEvent.ResponseUserRating, Ratings("2915", "Yuri", photo));
					Assert.True(game.RunUntil(() => party.groupItems[1].partyItems[0].labelName.text == "Yuri\nTest"));
				}
				finally
				{
					System.Console.SetOut(output);
				}
				Assert.DoesNotContain("Xenia", log.ToString());
			}
		}

		/// <summary>A ratings reply with one player, the first in the day's reputation.</summary>
		private static ExpandoObject Ratings(string id, string first_name, string photo)
		{
			return ExpandoObject.FromJSONString("{\"type\":\"user.rating\",\"errorCode\":\"ok\",\"king\":{},\"eloRatings\":[],\"ratings\":[],\"races0\":[],\"races1\":[],"
				+ "\"euroRatings\":[{\"rating\":70,\"networkinfo\":{\"id\":\"" + id + "\",\"first_name\":\"" + first_name + "\",\"last_name\":\"Test\",\"photo_small\":\"" + photo + "\"}}],"
				+ "\"reputationGainedToday\":0,\"eloRating\":1000,\"bestRaceResult0\":0,\"bestRaceResult1\":0}");
		}

		private static string[] Names(UIPartyGroup group)
		{
			return System.Array.ConvertAll(group.partyItems, row => row.labelName.text);
		}

		private static string[] Figures(UIPartyGroup group, int index)
		{
			return System.Array.ConvertAll(group.partyItems, row => row.labelTypes[index].GetComponentInChildren<UIPartyLabel>().label.text);
		}

		/// <summary>
		/// Another player on their own connection, registered as the game registers one, who takes the free roll and,
		/// when races, then races a bot on 402 m in 20.045 s (the bot's Lada takes less).
		/// </summary>
		private static void PlayerWhoRollsFree(TunerLifeServer.Game game, string id, string first_name, bool races)
		{
			MainApp.userProfile = new SocialUserProfile(id, new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API)) { first_name = first_name, last_name = "Test" };
			Server server = GameServerTests.Connect(game);
			ManualResetEvent rolled = new ManualResetEvent(false), finished = new ManualResetEvent(false);
			server.RaceInitialized += delegate { server.Race.Ready(); };
			server.RaceStarted += delegate { server.Race.Finish(new ArrayList(), 20.045f, 30f, 9.5f); };
			server.RaceFinished += delegate { finished.Set(); };
			server.LoginSucceeded += delegate
			{
				ExpandoObject args = new ExpandoObject();
				args["type"] = 2;
				server.Request("gamble.roll", args);
			};
			server.DataReceived += delegate(DataEventArgs e) { if ((string)e.Data["type"] == "gamble.roll") rolled.Set(); };
			server.RegisterUser("AN" + id, UILogin.GeneratePassword(id), true, id);
			Assert.True(rolled.WaitOne(5000));
			if (races)
			{
				// The race module names the bot's car after Global.Server's, the game's own.
				Global.Server = server;
				server.Race.StartFreeRace(false);
				Assert.True(finished.WaitOne(15000));
				Global.Server = null;
			}
			server.Disconnect();
		}
	}
}
