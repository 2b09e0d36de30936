/*
 * Plays the garage and car shop through taps on the UI, checking the player's cars, money and gold
 * after each server reply. Every tap that reaches the server is followed by RunUntil, which keeps
 * running frames until the new state is in. A second test feeds shop JSON straight into the shop
 * data and checks that whole numbers land in the car's float fields.
 */
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class GarageTests
	{
		/// <summary>
		/// Reads the current player info on every use, so each assertion sees the latest reply
		/// rather than a copy taken earlier.
		/// </summary>
		private static DC_UserInfo Info { get { return global::Player.UserInfo; } }

		private static string Message()
		{
			// Takes the first message window found, so one must already exist in the scene.
			return Object.FindObjectOfType<UIMessageWindow>().labelMessage.text;
		}

		// A new player: the Lada, 5 000 $, 5 gold, two slots; the shop's cars cheapest first: Lada, Golf, locked Skyline.
		[Fact]
		public void CarShopBuysUnlocksAndRefusesAndTheGarageSwitchesBuysASlotWhenFullAndSells()
		{
			using (TestGame game = new TestGame("1313;Gleb;Orlov;male"))
			{
				game.Play();
				// The starting car's id, kept so selecting it again can be checked later.
				int lada = Info.currentCarID;
				game.Tap("UIUserCarsPanel ShowUserCars");
				game.Tap("UIUserCarsWindow BuyCar");
				Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.CarShop));
				// Next moves from the cheapest car to the second one, which is the one bought.
				game.Tap("UICarShop Next");
				game.Tap("UICarShop Buy");
				game.Tap("UICarShopWindowBuy Buy");
				Assert.True(game.RunUntil(() => Info.cars.Count == 2 && global::Player.instance.currentCar.name == "VW Golf"));
				// 5 000 at the start minus the price leaves 2 000, so the second car costs 3 000.
				Assert.Equal(2000, Info.moneyRU);
				game.Tap("UICarShopWindowBuyed Hide");
				Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront));

				// The list is dearest first.
				game.Tap("UIUserCarsPanel ShowUserCars");
				// With the dearest first, item #2 of the two is the starting car.
				game.Tap("UIUserCarItem#2 Select");
				Assert.True(game.RunUntil(() => Info.currentCarID == lada && global::Player.instance.currentCar.name == "Lada 2107"));

				// Both slots are taken: the too-many-cars message leads to the slot's dialog.
				game.Tap("UIUserCarsPanel ShowUserCars");
				game.Tap("UIUserCarsWindow BuyCar");
				Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.CarShop));
				game.Tap("UICarShop Buy");
				game.Tap("UICarShopWindowBuy Buy");
				// With both slots taken, the buy ends in the garage-full message instead of a
				// purchase.
				Assert.True(game.RunUntil(() => Message() == "Your garage is full. Buy one more car slot?"));
				game.Tap("UIMessageWindow Hide");
				game.Tap("UIDialogWindow Yes");
				Assert.True(game.RunUntil(() => Info.carSlots == 3));
				// The slot is paid in gold: 5 down to 3, so it costs 2.
				Assert.Equal(3, Info.moneyEU);
				// Buying the slot does not complete the car purchase that led to it.
				Assert.Equal(2, Info.cars.Count);

				game.Tap("UIUserCarsPanel ShowUserCars");
				// Item #2 is still the starting car, so the second car becomes current after the
				// sale.
				game.Tap("UIUserCarItem#2 Sell");
				game.Tap("UIUserCarsWindowSell Sell");
				Assert.True(game.RunUntil(() => Info.cars.Count == 1 && global::Player.instance.currentCar.name == "VW Golf"));
				// 2 000 plus the sale gives 3 500, so the sale pays 1 500.
				Assert.Equal(3500, Info.moneyRU);

				game.Tap("UIUserCarsPanel ShowUserCars");
				game.Tap("UIUserCarsWindow BuyCar");
				game.Tap("UICarShop Prev");
				game.Tap("UICarShop Buy");
				game.Tap("UICarShopWindowUnlock Unlock");
				Assert.True(game.RunUntil(() => Info.moneyEU == 1));
				// Index 2 in the shop data is the locked third car; unlocking it cost the other 2
				// gold.
				Assert.True(game.RunUntil(() => !Object.FindObjectOfType<ShopModule>().data.cars[2].isLocked));
				game.Tap("UICarShop Buy");
				game.Tap("UICarShopWindowBuy Buy");
				Assert.True(game.RunUntil(() => Message() == "Not enough money."));
				// Extra frames give a late purchase time to appear before the count and gold are
				// checked.
				game.RunFrames(30);
				Assert.Single(Info.cars);
				Assert.Equal(1, Info.moneyEU);
			}
		}

		[Fact]
		public void ACarWithWholeNumbersForItsFiguresReachesTheShop()
		{
			DC_ShopData shop = new DC_ShopData();
			// The figures are JSON integers, which must still be read into the float fields
			// checked below.
			shop.SetData(CyroNor.ExpandoObject.FromJSONString("{\"itemGroups\":[{\"id\":1,\"name\":\"cars\"}],\"shopItems\":[{\"id\":102,\"groupID\":1," +
				"\"name\":\"VW Golf\",\"timeTo100kph\":9,\"enginePower\":150,\"engineMoment\":200,\"maxSpeed\":210}]}"));
			DC_ShopCar car = Assert.Single(shop.cars);
			Assert.Equal(9f, car.timeTo100kph);
			Assert.Equal(150f, car.enginePower);
			Assert.Equal(200f, car.engineMoment);
			Assert.Equal(210, car.maxSpeed);
		}
	}
}
