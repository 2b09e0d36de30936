using System.IO;
using System.Text.Json.Nodes;
using CyroNor.TunerLife;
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
	}
}
