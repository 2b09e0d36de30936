/*
 * Race tests. A bot race on 402 m is played through the UI frame by frame, shifting at each gear's
 * shift point, and its result window and bet are checked. The bot's shown distance is interpolated
 * between its log points, and the road picks its theme when there are fewer containers than
 * themes. A challenge is sent to an offline player, then refused, then accepted and raced, against
 * an in-process game server. The challenger uses the game's Server while the challenged player
 * uses raw SnipeClient connections; the helpers read user info, turn server events into wait
 * handles and keep raw messages in order.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using CyroNor;
using CyroNor.Snipe;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class RaceTests
	{
		/// <summary>
		/// Milliseconds allowed for every wait in this class.
		/// </summary>
		private const int WAIT = 5000;

		[Fact]
		public void AnOpenRaceWithNoOneWaitingIsRacedAgainstTheBotByFramesAndItsResultMovesTheBet()
		{
			using (TestGame game = new TestGame("5001;Anna;Smirnova;female"))
			{
				game.Play();
				game.RunFrames(10);
				int money = global::Player.UserInfo.moneyRU, reputation = global::Player.UserInfo.reputation;
				// A shift lamp among the car's parts (the stand-in's shop sells none).
				((IList)Global.Server.Pers.Info["carItems"]).Add(new ExpandoObject { ["stringID"] = "exclusive12" });
				game.Tap("UIRaceSelector Show");
				// The bet list is opened and its third item, a bet of 100, is chosen.
				game.Tap("UIRaceSelector ClickList");
				game.Tap("UIRaceBetListItem#3 Select");
				game.Tap("UIRaceSelector Race402");
				// The race can start without a second player only against the bot.
				Assert.True(game.RunUntil(() => RaceState.mRaceStarted && Global.Server.Race.OpponentIsBot, 30));
				game.Tap("ThrottlePedal OnButtonDown");
				CarPlayerController car = UnityEngine.GameObject.Find("CarPlayer").GetComponent<CarPlayerController>();
				// Eight lamp objects are given to the controller so the lamp states can be read.
				car.mShiftLampSprites = Enumerable.Range(0, 8).Select(i => new UnityEngine.GameObject("ShiftLamp" + i)).ToArray();
				// The pedal is let up for each shift, at the gear's shift point, as the shift lamp shows it.
				Assert.True(game.RunUntil(() =>
				{
					RaceCarParameters p = car.CarParams;
					// ShiftRPMs is indexed by gear minus one; the top gear has no shift point.
					if (RaceState.mRaceStarted && p.Gear < p.NumGears && p.RPM >= p.ShiftRPMs[p.Gear - 1])
					{
						// At the shift point the lamp shows the perfect shift (5) or past it (6, 7), first gear too.
						Assert.True(car.mShiftLampSprites.Skip(5).Any(lamp => lamp.activeSelf), "shift lamp in gear " + p.Gear);
						game.Tap("ThrottlePedal OnButtonUp");
						game.Tap("CarPlayer GearUp");
						game.Tap("ThrottlePedal OnButtonDown");
					}
					// Frames keep running until the race has fully ended.
					return RaceState.mRaceFullyEnded;
				}, 90));

				ResultWindow result = UnityEngine.Object.FindObjectOfType<ResultWindow>();
				Assert.True(result.IsShown);
				// Its avatar backs receive both players' avatars.
				Assert.True(game.RunUntil(() => new[] { "ResultLeftAvatarBack", "ResultRightAvatarBack" }.All(back => UnityEngine.GameObject.Find(back).GetComponent<UI2DSprite>().sprite2D != null)));
				// A win count above zero means the race just run was won.
				bool won = Global.RepetiteveRaceWinsCount > 0;
				Assert.Equal(won ? "+100" : "-100", Label("ResultsLeftRurValueLabel"));
				// The pre-results show the same 0-100 km/h time as the results.
				string acceleration = Label("ResultsLeftAccelerationLabel");
				result.FillPreresults();
				// The third word of the label is the time, compared to within 0.01.
				Assert.Equal(float.Parse(acceleration.Split(' ')[2]), float.Parse(Label("ResultsLeftAccelerationLabel").Split(' ')[2]), 0.01);
				// A finish the server leaves undecided (isWinner null) shows as lost; a reputation of 10000 or more,
				// a whole number, in thousands.
				result.FillResults(new ExpandoObject { ["isWinner"] = null, ["betCurrency"] = 0, ["cars"] = new ArrayList { "Lada 2107", "Lada 2107" },
					["enginePower"] = new ArrayList { 87, 75 }, ["resultTime"] = new ArrayList { 40233, 17680 }, ["finishSpeed"] = new ArrayList { 30.8f, 30.8f },
					["bet"] = new ArrayList { 100, 100 }, ["betCommission"] = new ArrayList { 0, 0 }, ["reputation"] = new ArrayList { 12600, 10000 } });
				Assert.Equal("-100", Label("ResultsLeftRurValueLabel"));
				// 12 600 rounds to 13 thousand, shown as +13K; 10 000 gives +10K.
				Assert.Equal("+13K", Label("ResultsLeftReputationValueLabel"));
				Assert.Equal("+10K", Label("ResultsRightReputationValueLabel"));
				game.Tap("RaceScript OnButtonExit");
				// Leaving the race brings the new balance in.
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU != money));
				Assert.Equal(money + (won ? 100 : -100), global::Player.UserInfo.moneyRU);
				// Reputation rises whether the race was won or lost.
				Assert.True(global::Player.UserInfo.reputation > reputation);
			}
		}

		private static string Label(string name)
		{
			return UnityEngine.GameObject.Find(name).GetComponent<UILabel>().text;
		}

		[Fact]
		public void TheBotIsShownBetweenTwoOfItsLogPointsByTheirTimesInMilliseconds()
		{
			UnityEngine.EngineLoop.Reset();
			BotController bot = new UnityEngine.GameObject("CarOpponent").AddComponent<BotController>();
			// Writes BotController's private fields by reflection, so its interpolation can be set
			// up without a race.
			Action<string, object> set = (field, value) => typeof(BotController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bot, value);
			set("mCurrentBotLogRecord", new ExpandoObject { ["time"] = 4000, ["distance"] = 100f });
			set("mNextBotLogRecord", new ExpandoObject { ["time"] = 6000, ["distance"] = 160f });
			set("mResultTime", 40f);
			RaceState.mDistanceLimit = 402;
			RaceState.mOpponentDistance = 110;
			RaceState.mOpponentVisualDistance = 0;
			// The race started 4.2 s ago on the engine clock.
			RaceState.mStartTime = UnityEngine.Time.time - 4.2f;
			// 4.2 s is a tenth of the way from 100 m at 4 s to 160 m at 6 s: 106 m weighs 0.64 against the 150 m
			// shown, 121.84 m, which the result time's line at 40 s then pulls by 1%.
			Assert.InRange(bot.CalculateWeightedDistance(150), 120.5f, 121.5f);
		}

		[Fact]
		public void TheRoadTakesItsThemeWhenTheSceneHasFewerContainersThanThemes()
		{
			UnityEngine.EngineLoop.Reset();
			// Three top containers stand against more themes.
			UnityEngine.GameObject[] tops = Enumerable.Range(0, 3).Select(i => new UnityEngine.GameObject("BackgroundTopContainer" + i)).ToArray();
			new UnityEngine.GameObject("Background").AddComponent<ParallaxBackground>();
			// One frame lets the background start and become the active instance.
			UnityEngine.EngineLoop.RunFrame();
			ParallaxBackground.ActiveInstance.SetTheme(1);
			// Theme 1 switches on only container 1.
			Assert.Equal(new[] { false, true, false }, tops.Select(top => top.activeSelf));
			Assert.Equal(1, ParallaxBackground.ActiveInstance.ThemeIndex);
		}

		[Fact]
		public void ChallengeToAnOfflinePlayerOrRefusedFailsAnAcceptedOneRacesOverTheRaceConnectionAndMovesTheBet()
		{
			// Starts a game server in process with the test data folder.
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			// The challenged player, on raw connections: there is one Server a process.
			Raw b = new Raw(game);
			b.Send("user.register", "name", "AN4002", "password", "pw", "networktype", "AN", "networkid", "4002");
			b.Next("user.register");
			b.Send("user.login", "name", "AN4002", "password", "pw");
			// Player b's id, needed to log in on the race connection.
			int b_id = (int)b.Next("user.login")["id"];
			// Player a's network identity comes from this profile, which b later sees in
			// race.start.
			MainApp.userProfile = new SocialUserProfile("4001", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));
			Server a = GameServerTests.Connect(game);
			// The handles are attached before the requests, so no event can be missed.
			ManualResetEvent logged_in = Wait(ref a.LoginSucceeded), offline = Wait(ref a.RaceChallengeOffline), refused = Wait(ref a.RaceChallengeRefused);
			a.RegisterUser("AN4001", UILogin.GeneratePassword("4001"), true, "4001");
			Assert.True(logged_in.WaitOne(WAIT));
			Info(a, "moneyRU");

			// No player 4999 is registered, so the challenge fails as offline.
			a.Race.Challenge(false, 100, false, "4999", "AN");
			Assert.True(offline.WaitOne(WAIT));
			a.Race.Challenge(false, 100, false, "4002", "AN");
			// b refuses, quoting the challenger id from its own challenged message.
			b.Send("race.refuse", "challengerID", b.Next("race.challenged")["challengerID"]);
			Assert.True(refused.WaitOne(WAIT));

			ManualResetEvent initialized = Wait(ref a.RaceInitialized), go = Wait(ref a.RaceStarted), a_report = Wait(ref a.RaceReport);
			DataEventArgs result = null;
			a.RaceFinished += delegate(DataEventArgs e) { result = e; };
			a.Race.Challenge(false, 100, false, "4002", "AN");
			b.Send("race.accept", "challengerID", b.Next("race.challenged")["challengerID"]);
			ExpandoObject start = b.Next("race.start");
			Assert.Equal("4001", ((ExpandoObject)start["otherNetworkInfo"])["id"]);
			// The race runs on a second connection, logged in with the race's id.
			Raw b_race = new Raw(game);
			b_race.Send("user.login", "id", b_id, "password", "pw", "raceID", start["raceID"]);
			b_race.Next("user.login");
			Assert.True(initialized.WaitOne(WAIT) && a.RaceConnected);
			// Both sides report ready before the server sends go.
			a.Race.Ready();
			b_race.Send("race.ready");
			b_race.Next("race.go");
			Assert.True(go.WaitOne(WAIT));
			// The opponent's car as the race scene has it.
			Global.Server = a;
			UnityEngine.EngineLoop.Reset();
			new UnityEngine.GameObject("CarOpponent").AddComponent<CarOpponentController>();
			UnityEngine.EngineLoop.RunFrame();
			RaceState.mRaceStarted = true;
			RaceState.mOpponentAcceleration = 0;

			a.Race.Report(1.5f, 12.34f, 10.5f, 3.25f, 5000, false);
			// Distances travel in hundredths of a metre: 12.34 m is sent as 1234.
			Assert.Equal(1234, b_race.Next("race.report")["distance"]);
			b_race.Send("race.report", "time", 1500, "distance", 1200, "speed", 1000, "accel", 300);
			Assert.True(a_report.WaitOne(WAIT));
			// b's 1200 arrives as 12 m.
			Assert.Equal(12f, Convert.ToSingle(a.Race.CarOpponent["distance"]));
			// From 0 at the start to 3 m/s² in the report's 1.5 s: the acceleration grows by 2 m/s³.
			Assert.True(SpinWait.SpinUntil(() => { UnityEngine.EngineLoop.RunFrame(); return RaceState.mOpponentAcceleration != 0; }, WAIT));
			Assert.Equal(2f, RaceState.mOpponentAccelAccel, 0.001);
			Global.Server = null;
			UnityEngine.EngineLoop.Reset();
			// a finishes in 20.5 s and b in 21 250 ms, so a wins.
			a.Race.Finish(new ArrayList(), 20.5f, 30f, 9.5f);
			b_race.Send("race.finish", "time", 21250, "speed", 28.0f, "timeTo100kph", 10.0f, "log", new ArrayList());
			ExpandoObject b_result = b_race.Next("race.finished");
			Assert.True(SpinWait.SpinUntil(() => result != null, WAIT));

			Assert.True((bool)result.Data["isWinner"]);
			Assert.False((bool)b_result["isWinner"]);
			// Result times come back in milliseconds, with the receiving player's own time first.
			Assert.Equal(new object[] { 21250, 20500 }, ((ArrayList)b_result["resultTime"]).ToArray());
			// timeTo100kph must come through as a float.
			Assert.IsType<float>(((ArrayList)result.Data["timeTo100kph"])[1]);
			// The expected money and reputation are read from the game data: the bet of 100 moves
			// from b to a.
			JsonObject data = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(GameServerTests.DataFolder(), "game.json"))).AsObject();
			int money = (int)data["newPlayer"]["moneyRU"];
			Assert.Equal(money + 100, Info(a, "moneyRU"));
			b.Send("user.info");
			Assert.Equal(money - 100, b.Next("user.info")["moneyRU"]);
			Assert.Equal((int)data["race"]["reputationWin"], Info(a, "reputation"));
			a.Disconnect();
		}

		/// <summary>
		/// Subscribes to user.info, asks for a refresh, and returns the key's value once the reply
		/// arrives.
		/// </summary>
		private static int Info(Server server, string key)
		{
			ManualResetEvent info = new ManualResetEvent(false);
			int value = 0;
			server.DataReceived += delegate(DataEventArgs e) { if ((string)e.Data["type"] == "user.info") { value = (int)e.Data[key]; info.Set(); } };
			server.Pers.Update();
			Assert.True(info.WaitOne(WAIT));
			return value;
		}

		/// <summary>
		/// Takes the event by ref, so the subscription lands on the event itself and not on a copy
		/// of the delegate.
		/// </summary>
		private static ManualResetEvent Wait(ref Server.ServerEventHandler handler)
		{
			ManualResetEvent raised = new ManualResetEvent(false);
			handler += delegate { raised.Set(); };
			return raised;
		}

		/// <summary>A connection with the game's own SnipeClient, its messages kept in order.</summary>
		private class Raw
		{
			private readonly SnipeClient mClient = new SnipeClient();
			private readonly BlockingCollection<ExpandoObject> mMessages = new BlockingCollection<ExpandoObject>();

			public Raw(TunerLifeServer.Game game)
			{
				ManualResetEvent connected = new ManualResetEvent(false);
				mClient.ConnectionSucceeded += delegate { connected.Set(); };
				mClient.DataReceived += delegate(DataEventArgs e) { mMessages.Add(e.Data); };
				// Connects to the game server's TCP port and blocks until the connection succeeds.
				mClient.Connect("127.0.0.1", game.TcpPort);
				Assert.True(connected.WaitOne(WAIT));
			}

			/// <summary>
			/// args alternates name and value; an odd count throws at the last name.
			/// </summary>
			public void Send(string type, params object[] args)
			{
				ExpandoObject data = new ExpandoObject();
				for (int i = 0; i < args.Length; i += 2)
					data[(string)args[i]] = args[i + 1];
				mClient.SendRequest(type, data);
			}

			/// <summary>The next message of this type, which must be ok.</summary>
			public ExpandoObject Next(string type)
			{
				ExpandoObject message;
				// Messages of other types are dropped; each take waits up to WAIT, and a timeout
				// ends in TimeoutException.
				while (mMessages.TryTake(out message, WAIT))
				{
					if ((string)message["type"] == type)
					{
						Assert.Equal("ok", message["errorCode"]);
						return message;
					}
				}
				throw new TimeoutException("no " + type);
			}
		}
	}
}
