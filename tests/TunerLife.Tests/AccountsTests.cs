using System.Net;
using System.Net.Sockets;
using CyroNor;
using CyroNor.TunerLife;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TunerLife.Tests
{
	public class AccountsTests
	{
		private static T Find<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		// A player who played on AN signs in through VK, keeps the AN account, and the next login through either network reaches it.
		[Fact]
		public void ChoosingTheAnAccountMergesTheVkOneIntoItAndTheNextLoginThroughEitherNetworkReachesIt()
		{
			using (TestGame game = new TestGame("2323;Lev;Sokolov;male"))
			{
				try
				{
					game.Play();
					game.Tap("UIUserCarsPanel ShowUserCars");
					game.Tap("UIUserCarsWindow BuyCar");
					game.Tap("UICarShop Next");
					game.Tap("UICarShop Buy");
					game.Tap("UICarShopWindowBuy Buy");
					Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 2000));

					// The relogin window goes back to the login screen; there the player signs in through VK.
					SocialAuthNeededWindow.Show();
					game.Tap("ReloginWindow OnButtonAuth");
					// The network buttons answer once the Game Center profile's wait is over.
					Assert.True(game.RunUntil(() => Find<UILogin>() != null && Global.Server == null && !Find<UILogin>().loginLock.activeSelf));
					game.Tap("UILogin SetVK");
					Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName == "VK2323" && ListGUI.curScene == GarageSceneType.CarFront));

					// The choice waits for some reputation on the VK account: the slot machine's first prize, 50.
					game.Tap("SceneSet Lottery");
					Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.Lottery));
					game.Tap("UILottery Lever2");
					Assert.True(game.RunUntil(() => Find<UIChooseAccountWindow>() != null, 30));
					game.RunFrames(2);
					game.Tap("ChooseAccount(Clone)/mAccount2 OnClick");
					Assert.True(Find<UIChooseAccountWindow>().mAccount2.Selected);
					game.Tap("ChooseAccount OnBtnOK");
					game.Tap("MergeAccountsConfirmWindow OnBtnOk");
					Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName == "AN2323" && ListGUI.curScene == GarageSceneType.CarFront, 40));
					Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 2000 && global::Player.UserInfo.networktype == "VK"));
					Assert.Equal(2, global::Player.UserInfo.cars.Count);
					// A coffee (300 $) on the kept account: the AN login below shows it, not what the first AN login left.
					game.Tap("UIGadgets Select_Coffee");
					game.Tap("UIGadgetWindow Buy");
					Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 1700));

					// Through AN (the Game Center) the same account, its info under AN.
					SocialAuthNeededWindow.Show();
					game.Tap("ReloginWindow OnButtonAuth");
					Assert.True(game.RunUntil(() => Find<UILogin>() != null && Global.Server == null && !Find<UILogin>().loginLock.activeSelf));
					game.Tap("UILogin Play");
					Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName == "AN2323" && ListGUI.curScene == GarageSceneType.CarFront, 40));
					Assert.True(game.RunUntil(() => global::Player.UserInfo.moneyRU == 1700 && global::Player.UserInfo.networktype == "AN"));
					Assert.Equal(2, global::Player.UserInfo.cars.Count);
				}
				finally
				{
					// As a new start has them: the network last signed in through is this run's own.
					PlayerPrefs.DeleteKey(UILogin.LAST_LOGIN_NETWORK_KEY);
					PlayerPrefs.Save();
				}
			}
		}

		[Fact]
		public void AMergeWhoseConnectionFailsGoesBackToMain()
		{
			EngineLoop.Reset();
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			AppConfig.serverHost = "127.0.0.1";
			AppConfig.serverPort = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			SceneManager.LoadScene(MergeAccounts.SCENE_NAME);
			EngineLoop.RunFrame();
			new GameObject("MergeAccounts").AddComponent<MergeAccounts>();

			// It connects two seconds after its start.
			System.DateTime end = System.DateTime.Now.AddSeconds(10);
			while (SceneManager.GetActiveScene().name != "Main" && System.DateTime.Now < end)
			{
				EngineLoop.RunFrame();
				System.Threading.Thread.Sleep(10);
			}
			Assert.Equal("Main", SceneManager.GetActiveScene().name);
		}
	}
}
