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
				PlayerWhoRollsFree(game.Server, "2114", "Anna");
				PlayerWhoRollsFree(game.Server, "2214", "Oleg");
				game.Play();
				game.Tap("SceneSet Party");
				UIParty party = Object.FindObjectOfType<UIParty>();
				UIPartyGroup races1 = party.groupItems[4];
				Assert.True(game.RunUntil(() => races1.partyItems[5].labelName.text != string.Empty));

				Assert.Equal("Anna\nTest", party.kingItem.labelName.text);
				Assert.Equal("1", party.kingItem.labelPlace.text);
				// Reputation: Anna, then the player before Oleg with the same; then rows that pad the list show no one.
				UIPartyItem[] rows = party.groupItems[2].partyItems;
				Assert.Equal(new[] { "Anna\nTest", "Lena\nOrlova", "Oleg\nTest", "", "", "" }, System.Array.ConvertAll(rows, row => row.labelName.text));
				Assert.Equal("50", rows[0].labelTypes[2].GetComponentInChildren<UIPartyLabel>().label.text);
				// No one has a race time: the player's own row is the sixth, without a place.
				Assert.Equal("Lena\nOrlova", races1.partyItems[5].labelName.text);
				Assert.Equal("0.0", races1.partyItems[5].labelTypes[4].GetComponentInChildren<UIPartyLabel>().label.text);
			}
		}

		/// <summary>Another player on their own connection, registered as the game registers one, who takes the free roll.</summary>
		private static void PlayerWhoRollsFree(TunerLifeServer.Game game, string id, string first_name)
		{
			MainApp.userProfile = new SocialUserProfile(id, new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API)) { first_name = first_name, last_name = "Test" };
			Server server = GameServerTests.Connect(game);
			ManualResetEvent rolled = new ManualResetEvent(false);
			server.LoginSucceeded += delegate
			{
				ExpandoObject args = new ExpandoObject();
				args["type"] = 2;
				server.Request("gamble.roll", args);
			};
			server.DataReceived += delegate(DataEventArgs e) { if ((string)e.Data["type"] == "gamble.roll") rolled.Set(); };
			server.RegisterUser("AN" + id, UILogin.GeneratePassword(id), true, id);
			Assert.True(rolled.WaitOne(5000));
			server.Disconnect();
		}
	}
}
