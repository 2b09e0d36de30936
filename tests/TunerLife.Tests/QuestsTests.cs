/*
 * Four tests drive the game through TestGame, or the TunerLifeServer game directly. They cover
 * tutorial tips finishing a quest with its reward and a level, a login after days away showing the
 * daily bonus, comeback money and paged news, the server's money pushes across shifted days, and
 * the client's new-level event. Money sums start from the new player's 5000, as the bonus test's
 * sum implies. Pushes logs in, then collects money pushes until the reply to its own ping marks
 * the end.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
		public void TheQuestPageShowsTheProgressAndTheSecondTutorialTipCompletesTheQuestWithItsRewardAndANewLevelAndKeepsTheStage()
		{
			using (TestGame game = new TestGame("1911;Pavel;Orlov;male"))
			{
				// The tutorial's per-run state, as a new run has it: no panel open, no step shown.
				typeof(UITutorialPanel).GetField("shown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
				// A new empty ExpandoObject drops every step an earlier test in the process marked
				// as shown, so the garage's tip appears again.
				typeof(Tutorial).GetField("mShownState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ExpandoObject());
				// The garage's first tip is the first of the two.
				game.Play();
				game.Tap("UIPDAQuests Show");
				// RunUntil gives the label up to 20 seconds of frames, and the list is rebuilt
				// from every live UIPDAQuestTask on each try.
				Assert.True(game.RunUntil(() => Labels<UIPDAQuestTask>().Contains("Take tips from the tutorial 1/2")));

				// The tip's panel takes a tap after two seconds; the parts shop's tip is the second.
				Assert.True(game.RunUntil(() => { game.Tap("Press TutorialLeft"); return Object.FindObjectOfType<UITutorialPanel>() == null; }));
				game.Tap("Release");
				game.Tap("SceneSet PartsShop");
				Assert.True(game.RunUntil(() => GameObject.Find("Label QuestName") != null));
				Assert.Equal("First steps", GameObject.Find("Label QuestName").GetComponent<UILabel>().text);
				Assert.Equal("1000 $", GameObject.Find("Label Reward Value").GetComponent<UILabel>().text);
				// 6000 is the starting 5000 plus the quest's 1000 reward, credited after the quest
				// window's labels show.
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 6000));
				// Its reputation passes level 2's limit: the new level with its energy.
				Assert.Equal("2", Object.FindObjectOfType<UINewLevelWindow>().labelLevel.text);
				Assert.Equal(110, global::Player.UserInfo.energy);
				// The completed quest's task drops out and the next tutorial quest's count takes
				// its place.
				Assert.True(game.RunUntil(() => !Labels<UIPDAQuestTask>().Contains("Take tips from the tutorial 1/2")));
				Assert.Contains("Tutorial tips 2/4", Labels<UIPDAQuestTask>());

				// The next login has the stages the tips reached.
				Server server = GameServerTests.Connect(game.Server);
				BlockingCollection<ExpandoObject> replies = GameServerTests.Collect(server);
				server.LoginMD5("$AN$", UILogin.GeneratePassword("1911"), "1911");
				ExpandoObject login = GameServerTests.Next(replies, "user.login");
				// The chat connection's login comes too.
				while (!login.HasMember("tutorialStage"))
					login = GameServerTests.Next(replies, "user.login");
				ExpandoObject stages = (ExpandoObject)login["tutorialStage"];
				Assert.Equal(2, stages["garage"]);
				Assert.Equal(1, stages["shop"]);
				server.Disconnect();

				// A step that points where the step before it did: its arrow is hidden and shown again in one frame.
				TutorialArrowHolder holder = new GameObject("TutorialArrowHolder").AddComponent<TutorialArrowHolder>();
				holder.place = TutorialArrowPlace.Underhood;
				TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
				TutorialArrowHolder.HideAll();
				TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
				// One frame later there is exactly one arrow child under the holder: not none, and
				// not a second copy from the first Show.
				game.RunFrames(1);
				Assert.Equal(1, holder.transform.childCount);
			}
		}

		[Fact]
		public void ALoginAfterTheAbsenceShowsTheDailyBonusAndTheComebackMoneyAndTheNewsPageByPage()
		{
			using (TestGame game = new TestGame("1912;Olga;Sokolova;female"))
			{
				MainApp.userProfile = new SocialUserProfile("1912", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));
				Server server = GameServerTests.Connect(game.Server);
				ManualResetEvent registered = new ManualResetEvent(false);
				server.LoginSucceeded += delegate { registered.Set(); };
				// Registering here makes the account exist before Play, so Play logs in an
				// existing player instead of creating one; five seconds are allowed for the login
				// event.
				server.RegisterUser("AN1912", UILogin.GeneratePassword("1912"), false, "1912");
				Assert.True(registered.WaitOne(5000));
				server.Disconnect();
				// Three days of ClockShift make Play's login come three days after registration.
				// The streak restarts at day one with 500, and the absence earns the comeback
				// money.
				game.Server.ClockShift = 3 * game.Server.DaySeconds;

				game.Play();
				UIDailyBonus bonus = Object.FindObjectOfType<UIDailyBonus>();
				Assert.Equal("500 $", bonus.labelBonus.text);
				Assert.Equal(1f, bonus.panel.alpha);
				// Only the first of the three day markers is active, as a restarted streak is on
				// day one.
				Assert.Equal(new[] { true, false, false }, bonus.days.Select(day => day.gameObject.activeSelf));
				UIComebackWindow comeback = Object.FindObjectOfType<UIComebackWindow>();
				Assert.Equal("5 000 $", comeback.labelBonusRUR.text);
				Assert.Equal("2 gold", comeback.labelBonusEUR.text);
				Assert.Equal(1f, comeback.panel.alpha);
				// The starting 5000, the 500 daily bonus and the 5000 comeback money.
				Assert.Equal(5000 + 500 + 5000, global::Player.UserInfo.moneyRU);

				// The calendar's three news entries, a page each.
				game.RunFrames(3);
				game.Tap("UINews Show");
				UINews news = Object.FindObjectOfType<UINews>();
				// Titles are sorted because the test checks only which three pages exist, not
				// their order.
				Assert.Equal(new[] { "Car sale", "More gold", "VIP for less" }, news.rootList.GetComponentsInChildren<UINewsItem>().Select(item => item.labelTitle.text).OrderBy(title => title));
				game.Tap("UINews Next");
				game.Tap("UINews Next");
				// Two Next taps move from the first page to the third and last, where Next is
				// disabled.
				Assert.False(news.buttonNext.enabled);
				game.Tap("UINewsItem#1 OnClick");
				// Item #1 turns back to the first page, so Prev is off and Next is on again.
				Assert.False(news.buttonPrev.enabled);
				Assert.True(news.buttonNext.enabled);

				// In the PDA, a calendar with no list and a window with no blank page: no page, and Next turns to none.
				global::Player.instance.calendar = new DC_Calendar();
				news.blankItem = null;
				GameEventDispatcher.GameEvent(ClientEvent.WindowNewsShow, true);
				// Raising WindowNewsShow again rebuilds the list from the new calendar, and Next
				// is then called with nothing to turn to.
				news.Next();
				Assert.Empty(news.rootList.GetComponentsInChildren<UINewsItem>());
			}
		}

		[Fact]
		public void TheDailyBonusComesOnceADayByTheConsecutiveDaysAndTheComebackAfterTheAbsence()
		{
			// The server runs alone here, with no TestGame; ports of 0 let it take free ones.
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			MainApp.userProfile = new SocialUserProfile("1950", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));

			// Registering, then logging in again on the same day, brings no daily or comeback
			// push.
			Assert.Empty(Pushes(game, true));
			Assert.Empty(Pushes(game, false));

			// One day later the streak reaches day 2: 1000 is credited, and 5000 + 1000 = 6000.
			game.ClockShift += game.DaySeconds;
			ExpandoObject daily = Pushes(game, false).Single(m => (string)m["type"] == "user.dailyMoney");
			Assert.Equal(2, daily["day"]);
			Assert.Equal(1000, daily["amountRU"]);
			Assert.Equal(6000, daily["moneyRU"]);

			// Three more days break the streak and count as an absence.
			game.ClockShift += 3 * game.DaySeconds;
			List<ExpandoObject> pushes = Pushes(game, false);
			Assert.Equal(new[] { "user.dailyMoney", "user.moneyOnReturn" }, pushes.Select(m => (string)m["type"]));
			Assert.Equal(1, pushes[0]["day"]);
			Assert.Equal(5000, pushes[1]["amountRU"]);
			Assert.Equal(6000 + 500 + 5000, pushes[1]["moneyRU"]);
		}

		[Fact]
		public void AUserInfoWithAHigherLevelThanTheStoredOneRaisesTheNewLevel()
		{
			Server server = new Server(new ServerParameters { Host = "127.0.0.1", Port = 1 });
			List<object> levels = new List<object>();
			server.PersNewLevel += e => levels.Add(e.Data["level"]);
			// The first load (no level known yet) raises nothing; 4 to 5 does; the same level again does not.
			foreach (int level in new[] { 4, 5, 5 })
				server.Pers.UpdateInfo(new ExpandoObject { ["name"] = "AN1913", ["level"] = level });
			Assert.Equal(new object[] { 5 }, levels);
			server.Disconnect();
		}

		private static string[] Labels<T>() where T : Component
		{
			// Each live T's own labels and its children's are read, so a task's name and its count
			// text are both found.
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
			// A login that doesn't succeed within five seconds fails the test here.
			Assert.True(logged_in.WaitOne(5000));
			// The ping is sent after the login, so its reply follows the pushes sent ahead of it
			// and marks where to stop.
			server.Request("user.ping");
			List<ExpandoObject> pushes = new List<ExpandoObject>();
			ExpandoObject message;
			// The loop also ends when no reply comes for five seconds; other message types are
			// skipped.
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
