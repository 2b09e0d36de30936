/*
 * Two tests buy from the wallet and the gadget bar of a freshly played game. The first checks the
 * never-paid sale badge's countdown, then a store-approved gold purchase that the receipt check
 * stops. The second buys VIP at the calendar's price and coffee up to the gadget's maximum. Each
 * test refreshes the user info from the server and waits for the balances.
 */
using System.Collections.Generic;
using System.Linq;
using CyroNor.TunerLife;
using UnityEngine;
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
				// The sale badge of a player who never paid counts down a second a second, also after another calendar.
				TopPanelWalletSaleIcon sale = Object.FindObjectOfType<TopPanelWalletSaleIcon>();
				CyroNor.ExpandoObject calendar = new CyroNor.ExpandoObject();
				calendar["list"] = global::Player.instance.calendar.rawList;
				// The player's own calendar list is sent again as a new calendar event, to check
				// that the countdown survives it.
				GameEventDispatcher.GameEvent(ClientEvent.ResponseCalendarEvents, calendar);
				int seconds = sale.seconds;
				game.RunFrames(3 * 60);
				// The range leaves a second of slack for where the countdown stood within its
				// second.
				Assert.InRange(seconds - sale.seconds, 2, 3);

				int gold = global::Player.UserInfo.moneyEU;
				StandardPurchasingModule.TestApprovePurchases(true);

				game.Tap("UITopPanelLeft WalletShow");
				game.Tap("UIWalletItem#7 Select");
				game.RunFrames(30);
				// GetUserInfo reloads the balance from the server, so any credit would show.
				Request.GetUserInfo();
				game.RunFrames(30);

				Assert.False(Response.userLogin.hasPayed);
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyEU == gold));
			}
		}

		[Fact]
		public void VipAndGadgetsAreBoughtForTheirPricesUpToTheGadgetsMaxAmount()
		{
			using (TestGame game = new TestGame("3102;Anna;Orlova;female"))
			{
				game.Play();
				int gold = global::Player.UserInfo.moneyEU, money = global::Player.UserInfo.moneyRU;

				game.Tap("UIGadgets Select_Vip");
				game.Tap("UIVipWindow Buy");
				Assert.True(game.RunUntil(() => global::Player.UserInfo.isPremium));
				Assert.Equal(gold - global::Player.instance.calendar.PremiumPrices[0], global::Player.UserInfo.moneyEU);
				// A day is 86400 seconds, and the lower bound allows for the time spent since the
				// purchase.
				Assert.InRange(global::Player.UserInfo.premiumLeft, 86000, 86400);

				// Coffee's maxAmount is 2: the third is refused, and only two are paid for.
				for (int i = 0; i < 3; i++)
				{
					game.Tap("UIGadgets Select_Coffee");
					game.Tap("UIGadgetWindow Buy");
					game.RunFrames(20);
				}
				Request.GetUserInfo();
				Assert.True(game.RunUntil(() => global::Player.UserInfo.inventory.Exists(g => g.stringID == "gadget_coffee" && g.amount == 2)));
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == money - 2 * 300));
				// The gadget bar shows each gadget owned with its amount: the coffees and a new player's crowbar.
				List<UIGadgetButton> bar = Object.FindObjectOfType<UIGadgets>().buttons;
				Assert.Equal(new[] { "2", "1" }, new[] { "gadget_coffee", "gadget_crowbar" }.Select(id => bar.Find(button => button.stringID == id).labelCount.text));
			}
		}
	}
}
