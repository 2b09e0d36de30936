/*
 * Plays the parts and tuning screens through taps. Each paid step goes through Confirm, which
 * taps, checks the price shown in the dialog, answers Yes and waits for the server's change.
 * Running totals of the money and gold check what each step charged. A part dearer than the gold
 * left is refused with the not-enough-money message.
 */
using System;
using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class PartsTests
	{
		[Fact]
		public void PartIsBoughtDeliveredFastInstalledUpgradedAndRepairedForThePricesTheDialogsShow()
		{
			using (TestGame game = new TestGame("4004;Petr;Sidorov;male"))
			{
				game.Play();
				game.SkipTutorial();
				// Starting balances, kept so each charge can be checked against a running total.
				int money = global::Player.UserInfo.moneyRU, gold = global::Player.UserInfo.moneyEU;
				game.Tap("SceneSet CarUnder");
				game.Tap("UIUnderhood GoToShop");
				game.Tap("UIPartsShop Group_Injection");

				// Bought: the car item has the shop part's id, and its delivery shows the timer window.
				Confirm(game, "injection_1 Select", "150 $", () => global::Player.UserInfo.GetCarItemByID(202) != null);
				Assert.Equal(money - 150, global::Player.UserInfo.moneyRU);
				Assert.True(global::Player.UserInfo.GetCarItemByID(202).timeLeft > 0);
				Assert.Equal("Part ordered", Label("Root/UIPartTimerWindow(Clone)/labelTitle"));

				// A second tap on the part being delivered offers fast delivery for 1 gold, which
				// ends its timer.
				Confirm(game, "injection_1 Select", "1 gold", () => global::Player.UserInfo.GetCarItemByID(202).timeLeft == 0);
				Assert.Equal(gold - 1, global::Player.UserInfo.moneyEU);
				Assert.Equal("Part installed", Label("Root/UIPartDeliveryWindow(Clone)/labelTitle"));

				// A third tap upgrades it to grade 1 for 75 $, bringing the total spent to 225.
				Confirm(game, "injection_1 Select", "75 $", () => global::Player.UserInfo.GetCarItemByID(202).grade == 1);
				Assert.Equal(money - 225, global::Player.UserInfo.moneyRU);

				// Repairs come back without a user.info: the reply's parts and money are the player's.
				game.Tap("SceneSet CarUnder");
				game.Tap("UIUnderhood Group_Crash");
				// The repair of part 201 costs 187, added to the running total.
				Confirm(game, "engine_1 OnItemClick", "187 $", () => global::Player.UserInfo.GetCarItemByID(201).life == 100);
				Assert.Equal(money - 225 - 187, global::Player.UserInfo.moneyRU);
				Confirm(game, "UIUnderhood RepairAll", "562 $", () => global::Player.UserInfo.carItems.TrueForAll(i => i.life == 100));
				Assert.Equal(money - 225 - 187 - 562, global::Player.UserInfo.moneyRU);
			}
		}

		[Fact]
		public void TuningChargesTheCalendarsPricesAndAPartBeyondTheMoneyIsRefused()
		{
			using (TestGame game = new TestGame("5005;Anna;Orlova;female"))
			{
				game.Play();
				game.SkipTutorial();
				game.Tap("SceneSet CarUnder");
				// Buying the third RPM item raises the ceiling to 7000; selecting it afterwards is
				// free.
				Confirm(game, "UIRPMItem#3 Buy", "2 gold", () => global::Player.instance.currentCar.rpmMaxMax == 7000);
				Confirm(game, "UIRPMItem#3 Select", "Free", () => global::Player.instance.currentCar.rpmMax == 7000);

				// The gear handle dragged 20 to the left of the model's top speed, where 40 take off 10%: 150 becomes 143.
				game.Tap("UIUnderhood ShowGear");
				// Pressing, moving and releasing the gear handle opens a dialog for the new top
				// speed.
				game.Tap("Press Root/UIUnderhood(Clone)/objGear/heandler");
				game.Tap("Move -20");
				game.Tap("Release");
				Assert.Equal("Free", Label("UIDialogWindow/labelPrice"));
				game.Tap("UIDialogWindow Yes");
				Assert.True(game.RunUntil(() => global::Player.instance.currentCar.maxSpeed == 143));

				game.Tap("UIUnderhood ShowECU");
				// The chip costs 2 gold and adds 25 to the moment bonus.
				Confirm(game, "objECU Chip", "2 gold", () => global::Player.instance.currentCar.momentBonus == 25f);
				// After two 2-gold charges, 1 gold is left.
				Assert.Equal(1, global::Player.UserInfo.moneyEU);
				Confirm(game, "objECU Revert", "Free", () => global::Player.instance.currentCar.momentBonus == 0f);

				game.Tap("SceneSet Styling");
				game.Tap("UIStyling Disks");
				// Releasing on the disks picks disk 1.
				game.Tap("Release");
				Assert.True(game.RunUntil(() => global::Player.UserInfo.carDiskID == 1));

				game.Tap("SceneSet PartsShop");
				game.Tap("UIPartsShop Group_Exclusive");
				// The exclusive part costs 2 gold but only 1 is left, so the refusal message is
				// awaited instead.
				Confirm(game, "exclusive_1 Select", "2 gold", () => Label("UIMessageWindow/labelMessage") == "Not enough money.");
				// The refused part leaves the gold untouched.
				Assert.Equal(1, global::Player.UserInfo.moneyEU);
			}
		}

		// The tap opens a dialog showing the price; Yes, then the game runs until the server's answer is in.
		private static void Confirm(TestGame game, string tap, string price, Func<bool> done)
		{
			// EndsWith allows text in front of the price in the dialog's label.
			game.Tap(tap);
			Assert.EndsWith(price, Label("UIDialogWindow/labelPrice"));
			game.Tap("UIDialogWindow Yes");
			// The tap string is the failure message, so a timeout names the step that failed.
			Assert.True(game.RunUntil(done), tap);
		}

		private static string Label(string path)
		{
			// Throws if no object has that path or it has no UILabel.
			return GameObject.Find(path).GetComponent<UILabel>().text;
		}
	}
}
