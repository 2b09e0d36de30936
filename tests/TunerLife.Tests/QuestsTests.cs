using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace TunerLife.Tests
{
	public class QuestsTests
	{
		[Fact]
		public void TheQuestPageShowsTheProgressAndTheSecondTutorialTipCompletesTheQuestWithItsMoneyAndKeepsTheStage()
		{
			using (TestGame game = new TestGame("1911;Pavel;Orlov;male"))
			{
				// The garage's first tip is the first of the two.
				game.Play();
				game.Tap("UIPDAQuests Show");
				Assert.True(game.RunUntil(() => Labels<UIPDAQuestTask>().Contains("Take tips from the tutorial 1/2")));

				// The tip's panel takes a tap after two seconds; the parts shop's tip is the second.
				Assert.True(game.RunUntil(() => { Input.Click(); return Object.FindObjectOfType<UITutorialPanel>() == null; }));
				game.Tap("SceneSet PartsShop");
				Assert.True(game.RunUntil(() => GameObject.Find("Label QuestName") != null));
				Assert.Equal("First steps", GameObject.Find("Label QuestName").GetComponent<UILabel>().text);
				Assert.Equal("1000 $", GameObject.Find("Label Reward Value").GetComponent<UILabel>().text);
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 6000));
				Assert.True(game.RunUntil(() => !Labels<UIPDAQuestTask>().Contains("Take tips from the tutorial 1/2")));
				Assert.Contains("Tutorial tips 2/4", Labels<UIPDAQuestTask>());

				// The next login has the stages the tips reached.
				Server server = GameServerTests.Connect(game.Server);
				BlockingCollection<ExpandoObject> replies = GameServerTests.Collect(server);
				server.LoginMD5("$AN$", UILogin.GeneratePassword("1911"), "1911");
				ExpandoObject stages = (ExpandoObject)GameServerTests.Next(replies, "user.login")["tutorialStage"];
				Assert.Equal(2, stages["garage"]);
				Assert.Equal(1, stages["shop"]);
				server.Disconnect();
			}
		}

		[Fact]
		public void TheDailyBonusComesOnceADayByTheConsecutiveDaysAndTheComebackAfterTheAbsence()
		{
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			MainApp.userProfile = new SocialUserProfile("1950", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));

			Assert.Empty(Pushes(game, true));
			Assert.Empty(Pushes(game, false));

			game.ClockShift += game.DaySeconds;
			ExpandoObject daily = Pushes(game, false).Single(m => (string)m["type"] == "user.dailyMoney");
			Assert.Equal(2, daily["day"]);
			Assert.Equal(1000, daily["amountRU"]);
			Assert.Equal(6000, daily["moneyRU"]);

			game.ClockShift += 3 * game.DaySeconds;
			List<ExpandoObject> pushes = Pushes(game, false);
			Assert.Equal(new[] { "user.dailyMoney", "user.moneyOnReturn" }, pushes.Select(m => (string)m["type"]));
			Assert.Equal(1, pushes[0]["day"]);
			Assert.Equal(5000, pushes[1]["amountRU"]);
			Assert.Equal(6000 + 500 + 5000, pushes[1]["moneyRU"]);
		}

		private static string[] Labels<T>() where T : Component
		{
			return Object.FindObjectsOfType<T>().SelectMany(c => c.GetComponentsInChildren<UILabel>()).Select(l => l.text).ToArray();
		}

		/// <summary>A login (the first one registers) and its daily and comeback money pushes.</summary>
		private static List<ExpandoObject> Pushes(TunerLifeServer.Game game, bool register)
		{
			Server server = GameServerTests.Connect(game);
			BlockingCollection<ExpandoObject> replies = GameServerTests.Collect(server);
			ManualResetEvent logged_in = new ManualResetEvent(false);
			server.LoginSucceeded += delegate { logged_in.Set(); };
			if (register)
				server.RegisterUser("AN1950", UILogin.GeneratePassword("1950"), true, "1950");
			else
				server.LoginMD5("$AN$", UILogin.GeneratePassword("1950"), "1950");
			Assert.True(logged_in.WaitOne(5000));
			server.Request("user.ping");
			List<ExpandoObject> pushes = new List<ExpandoObject>();
			ExpandoObject message;
			while (replies.TryTake(out message, 5000) && (string)message["type"] != "user.ping")
			{
				if ((string)message["type"] == "user.dailyMoney" || (string)message["type"] == "user.moneyOnReturn")
					pushes.Add(message);
			}
			server.Disconnect();
			return pushes;
		}
	}
}
