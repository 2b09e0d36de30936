using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Text.Json.Nodes;
using CyroNor.Social;
using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstRunFromTheLoginScreenRegistersTheNewPlayerAndShowsTheirInfo()
		{
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			IWebProxy proxy = HttpClient.DefaultProxy;
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + game.HttpPort);
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", "3003;Olga;Ivanova;female");
			try
			{
				EngineLoop.Reset();
				SocialNetwork.Provider = null;
				TunerLife.Host.Program.LoadStartScene();
				Assert.True(RunUntil(() => GameObject.Find("UILogin") != null && SocialNetwork.Initialized));

				GameObject.Find("UILogin").SendMessage("Play");

				// Response's last step on this path: user.info after the shop, then the garage.
				Assert.True(RunUntil(() => global::Player.instance != null && global::Player.instance.data != null && global::Player.UserInfo != null));
				Assert.True(Response.userNotFound);
				Assert.Equal("AN3003", global::Player.UserInfo.name);
				Assert.Equal("3003", global::Player.UserInfo.networkid);
				JsonNode start = JsonNode.Parse(File.ReadAllText(Path.Combine(GameServerTests.DataFolder(), "game.json")));
				Assert.Equal((int)start["newPlayer"]["moneyRU"], global::Player.UserInfo.moneyRU);
				Assert.Equal("Lada 2107", global::Player.UserInfo.cars[0].name);
			}
			finally
			{
				EngineLoop.Quit();
				HttpClient.DefaultProxy = proxy;
			}
		}

		// Runs frames, in real time since the web and the server answer in real time, until the condition holds.
		private static bool RunUntil(Func<bool> condition)
		{
			for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; System.Threading.Thread.Sleep(10))
			{
				EngineLoop.RunFrame();
				if (condition())
					return true;
			}
			return false;
		}
	}
}
