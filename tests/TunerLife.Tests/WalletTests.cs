using CyroNor.TunerLife;
using UnityEngine.Purchasing;
using Xunit;

namespace TunerLife.Tests
{
	public class WalletTests
	{
		[Fact]
		public void APurchaseTheStoreApprovesIsStoppedByTheReceiptCheckAndNothingIsCredited()
		{
			using (TestGame game = new TestGame("3101;Anna;Orlova;female"))
			{
				game.Play();
				int gold = global::Player.UserInfo.moneyEU;
				StandardPurchasingModule.TestApprovePurchases(true);

				game.Tap("UITopPanelLeft WalletShow");
				game.Tap("UIWalletItem#7 Select");
				game.RunFrames(30);
				Request.GetUserInfo();
				game.RunFrames(30);

				Assert.False(Response.userLogin.hasPayed);
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyEU == gold));
			}
		}

		[Fact]
		public void VipBoughtForGoldMakesThePlayerPremiumForItsDays()
		{
			using (TestGame game = new TestGame("3102;Anna;Orlova;female"))
			{
				game.Play();
				int gold = global::Player.UserInfo.moneyEU;

				game.Tap("UIGadgets Select_Vip");
				game.Tap("UIVipWindow Buy");

				Assert.True(game.RunUntil(() => global::Player.UserInfo.isPremium));
				Assert.Equal(gold - global::Player.instance.calendar.PremiumPrices[0], global::Player.UserInfo.moneyEU);
				Assert.InRange(global::Player.UserInfo.premiumLeft, 86000, 86400);
			}
		}
	}
}
