using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class QuestsTests
	{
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
