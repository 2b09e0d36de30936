using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class LotteryTests
	{
		[Fact]
		public void FreeRollThenTwoGoldRollsPayTheirPrizesAndARollWithTooLittleMoneyGivesItsMessage()
		{
			using (TestGame game = new TestGame("2013;Lena;Orlova;female"))
			{
				game.Play();
				game.Tap("SceneSet Lottery");
				UILottery lottery = Object.FindObjectOfType<UILottery>();
				Assert.True(game.RunUntil(() => lottery.labelLever2.text == "Free"));

				// A fresh server draws game.json's prizes in the same order.
				UILotteryWinWindow window = Object.FindObjectOfType<UILotteryWinWindow>();
				string[] prizes = { "50 reputation", "Nitro", "50 reputation" };
				string[] levers = { "Lever2", "Lever1", "Lever1" };
				for (int i = 0; i < levers.Length; i++)
				{
					window.labelPrice.text = string.Empty;
					game.Tap("UILottery " + levers[i]);
					Assert.True(game.RunUntil(() => window.labelPrice.text != string.Empty));
					Assert.Equal(prizes[i], window.labelPrice.text);
					game.Tap("UILotteryWinWindow OnButtonCloseClick");
				}
				Assert.Equal("$10000", lottery.labelLever2.text);
				Assert.True(game.RunUntil(() => lottery.gambleGet.winnersList.Count == 3));
				Assert.Equal("Lena", lottery.gambleGet.winnersList[0].networkinfo.first_name);

				// $5000 is too little for the money lever; the client takes the price at once, the server's info puts it back.
				UILabel message = GameObject.Find("UIMessageWindow").GetComponent<UIMessageWindow>().labelMessage;
				game.Tap("UILottery Lever2");
				Assert.True(game.RunUntil(() => message.text == "Not enough money."));
				Request.GetUserInfo();
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 5000));
				Assert.Equal(3, global::Player.UserInfo.moneyEU);
				Assert.Equal(100, global::Player.UserInfo.reputation);
				Assert.Contains(global::Player.UserInfo.inventory, item => item.stringID == "gadget_nitro" && item.amount == 1);
			}
		}
	}
}
