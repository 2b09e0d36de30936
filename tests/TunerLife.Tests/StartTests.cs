using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstRunFromTheLoginScreenRegistersTheNewPlayerAndShowsTheirCarInTheGarage()
		{
			using (TestGame game = new TestGame("3003;Olga;Ivanova;female"))
			{
				game.Play();

				Assert.True(Response.userNotFound);
				Assert.Equal("AN3003", global::Player.UserInfo.name);
				Assert.Equal("3003", global::Player.UserInfo.networkid);
				JsonNode start = JsonNode.Parse(File.ReadAllText(Path.Combine(GameServerTests.DataFolder(), "game.json")));
				Assert.Equal((int)start["newPlayer"]["moneyRU"], global::Player.UserInfo.moneyRU);
				Assert.Equal("Lada 2107", global::Player.instance.currentCar.name);
				Assert.NotNull(global::Player.instance.calendar);
				// The garage's screens are up and read the player's info.
				UILabel car_name = GameObject.Find("Root/UITopPanelLeft(Clone)/labelCarName").GetComponent<UILabel>();
				Assert.True(game.RunUntil(() => car_name.text == "Lada 2107"));

				game.Tap("SceneSet Lottery");
				Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.Lottery));
			}
		}

		// With no Play Games player the login buttons still open, and the player signs in through OK.
		[Fact]
		public void WithoutAPlayGamesPlayerTheLoginButtonsOpenAndOkSignsIn()
		{
			using (TestGame game = new TestGame(string.Empty))
			{
				try
				{
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILogin>() != null && !Object.FindObjectOfType<UILogin>().loginLock.activeSelf));
					System.Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "3004;Oleg;Rybin;male");
					game.Tap("UILogin SetOD");
					Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName == "OD3004" && ListGUI.curScene == GarageSceneType.CarFront));
				}
				finally
				{
					PlayerPrefs.DeleteKey(UILogin.LAST_LOGIN_NETWORK_KEY);
					PlayerPrefs.Save();
				}
			}
		}

		[Fact]
		public void AReplyBesideTheAwaitedOneIsHandledOnceAndAMessageShowsOnlyItsOwnTextAndError()
		{
			EngineLoop.Reset();
			Server server = new Server(new ServerParameters { Host = "127.0.0.1", Port = 1 });
			Global.Server = Request.server = server;
			Response.userLogin = new DC_UserLogin { name = "AN3004", id = 1 };
			global::Player.curFriend = new DC_User("1002", "AN");
			new GameObject("Response").AddComponent<Response>().Init(server);
			Heard heard = new GameObject("Heard").AddComponent<Heard>();
			try
			{
				// A push that comes ahead of the login reply (as a serverNotify entry does) is handled once, not again with the login.
				Reply(server, "{\"type\":\"user.dailyMoney\",\"errorCode\":\"ok\",\"day\":1,\"amountRU\":500}");
				Reply(server, "{\"type\":\"user.login\",\"errorCode\":\"ok\",\"id\":1,\"name\":\"AN3004\",\"loginCount\":2}");
				Assert.Single(heard.runs, run => run.StartsWith("user.dailyMoney"));

				// The message window gets each message's own error (the wallet opens on closing a notEnoughMoney one),
				// and an error code with no text of its own opens none.
				Reply(server, "{\"type\":\"shop.buy\",\"errorCode\":\"notEnoughMoney\"}");
				Reply(server, "{\"type\":\"garage.giveMoney\",\"errorCode\":\"ok\"}");
				Reply(server, "{\"type\":\"shop.buy\",\"errorCode\":\"noSuchItem\"}");
				Assert.Equal(new[] { "notEnoughMoney", null }, heard.windowErrors);
			}
			finally
			{
				Global.Server = null;
				server.Disconnect();
			}
		}

		static void Reply(Server server, string json)
		{
			server.DataReceived(new DataEventArgs(ExpandoObject.FromJSONString(json)));
			EngineLoop.RunFrame();
		}

		private class Heard : GameEvent
		{
			public readonly List<string> runs = new List<string>();
			public readonly List<string> windowErrors = new List<string>();

			public override void OnGameEvent(ClientEvent eName, params object[] args)
			{
				if (eName == ClientEvent.ComRun)
					runs.Add((string)args[0]);
				else if (eName == ClientEvent.WindowMessageShow)
					windowErrors.Add(((DC_Message)args[0]).error);
			}
		}
	}
}
