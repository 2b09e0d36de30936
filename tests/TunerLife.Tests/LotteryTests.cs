/*
 * Plays the lottery through the UI: one free roll on the money lever, then two gold rolls,
 * checking each prize's label and the winners list. A roll without enough money shows its message,
 * and a fresh user info then restores the balance. The second test builds the prize window in
 * code, swaps the global post-image config and the social provider for each network, and checks
 * the image that the window's close posts. Both globals are restored in finally.
 */
using System.Collections.Generic;
using System.Xml;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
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
				game.SkipTutorial();
				game.Tap("SceneSet Lottery");
				UILottery lottery = Object.FindObjectOfType<UILottery>();
				// The money lever reads Free until the free roll is used.
				Assert.True(game.RunUntil(() => lottery.labelLever2.text == "Free"));

				// A fresh server draws game.json's prizes in the same order.
				UILotteryWinWindow window = Object.FindObjectOfType<UILotteryWinWindow>();
				string[] prizes = { "50 reputation", "Nitro", "50 reputation" };
				// The first tap uses the free roll; the other two are the gold rolls.
				string[] levers = { "Lever2", "Lever1", "Lever1" };
				for (int i = 0; i < levers.Length; i++)
				{
					// Cleared so that RunUntil waits for this roll's prize and not the last one's.
					window.labelPrice.text = string.Empty;
					game.Tap("UILottery " + levers[i]);
					Assert.True(game.RunUntil(() => window.labelPrice.text != string.Empty));
					Assert.Equal(prizes[i], window.labelPrice.text);
					game.Tap("UILotteryWinWindow OnButtonCloseClick");
				}
				// Once the free roll is spent, the money lever shows its price.
				Assert.Equal("$10000", lottery.labelLever2.text);
				// Each of the three rolls puts the player in the winners list.
				Assert.True(game.RunUntil(() => lottery.gambleGet.winnersList.Count == 3));
				Assert.Equal("Lena", lottery.gambleGet.winnersList[0].networkinfo.first_name);

				// $5000 is too little for the money lever; the client takes the price at once, the server's info puts it back.
				UILabel message = GameObject.Find("UIMessageWindow").GetComponent<UIMessageWindow>().labelMessage;
				// The $5000 the player holds is below the lever's $10000.
				game.Tap("UILottery Lever2");
				Assert.True(game.RunUntil(() => message.text == "Not enough money."));
				// The fresh user info replaces the price that the client had taken off.
				Request.GetUserInfo();
				Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 5000));
				Assert.Equal(3, global::Player.UserInfo.moneyEU);
				// Two 50-reputation prizes give the 100.
				Assert.Equal(100, global::Player.UserInfo.reputation);
				Assert.Contains(global::Player.UserInfo.inventory, item => item.stringID == "gadget_nitro" && item.amount == 1);
			}
		}

		// The prize window told on the wall: an item prize's image is its item under the network's gamble section, an
		// attribute on OK and the text on the others.
		[Fact]
		public void AnItemPrizeToldOnTheWallTakesItsImageFromTheNetworksGambleSection()
		{
			EngineLoop.Reset();
			XmlDocument config = new XmlDocument();
			// Both networks list the item under the id 361, which is the prize id raised below.
			config.LoadXml("<postimages><OD><gamble><item id='361' ogid='wall/nitro.png'>Nitro</item></gamble></OD>"
				+ "<VK><gamble><item id='361'>-1_361</item></gamble></VK></postimages>");
			// Kept so the finally block can put the shared config back for other tests.
			XmlElement kept = Global.postImagesConfig;
			Global.postImagesConfig = config.DocumentElement;
			GameObject panel = new GameObject("panel");
			// The window's panel gets the same two tweens that NguiTests.Panel gives a window
			// panel.
			panel.AddComponent<TweenAlpha>();
			panel.AddComponent<TweenScale>();
			UILotteryWinWindow window = new GameObject("UILotteryWinWindow").AddComponent<UILotteryWinWindow>();
			window.panel = panel.AddComponent<UIPanel>();
			window.icon = new GameObject("icon").AddComponent<UISprite>();
			window.labelPrice = new GameObject("labelPrice").AddComponent<UILabel>();
			try
			{
				// Each network type is paired with the image its section should give.
				foreach (KeyValuePair<int, string> network in new Dictionary<int, string> { { SocialNetworkType.ODNOKLASSNIKI, "wall/nitro.png" }, { SocialNetworkType.VKONTAKTE, "-1_361" } })
				{
					WallPosts posts = new WallPosts(network.Key);
					// A new provider for each network, so the images list holds only this pass's
					// post.
					SocialNetwork.Provider = posts;
					GameEventDispatcher.GameEvent(ClientEvent.LotteryDialogShow, new DC_LotteryWin { iconName = "nitro", price = "Nitro" }, new DC_GambleRollPrize { type = "item", id = 361 });
					// Closing the window is what makes the wall post.
					window.OnButtonCloseClick();
					// Exactly one post, carrying the expected image.
					Assert.Equal(new[] { network.Value }, posts.images);
				}
			}
			finally
			{
				SocialNetwork.Provider = null;
				Global.postImagesConfig = kept;
			}
		}

		/// <summary>A signed-in network that keeps the image of each wall post.</summary>
		private class WallPosts : SocNetProvider
		{
			public readonly List<string> images = new List<string>();

			public WallPosts(int network_type) : base(network_type)
			{
				// Set so the provider counts as signed in.
				Initialized = true;
			}

			public override void Init(ExpandoObject parameters, string private_key) { }
			protected override void DoRequestAppFriends() { }
			protected override void DoRequestFriends() { }
			public override void ShowPaymentWindow(float price = 0, string id = "", string name = "") { }
			public override void ShowInviteWindow(string text = "") { }

			public override void WallPost(string title, string text, string image = "", ExpandoObject extra_params = null)
			{
				// Records the image in order; the title and text are ignored.
				images.Add(image);
			}
		}
	}
}
