using System.Linq;
using com.playGenesis.VkUnityPlugin;
using CyroNor.Social;
using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class WallPostTests
	{
		private static DC_UserInfo Info { get { return global::Player.UserInfo; } }

		/// <summary>`UILogin SetVK` once the login buttons open (after the Game Center profile's wait), with the VK token
		/// of an earlier test's player dropped; returns in the garage.</summary>
		internal static void SignInVK(TestGame game)
		{
			VKToken.ResetToken();
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILogin>() != null && !Object.FindObjectOfType<UILogin>().loginLock.activeSelf));
			game.Tap("UILogin SetVK");
			Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName.StartsWith("VK") && ListGUI.curScene == GarageSceneType.CarFront && Info != null));
		}

		// A bought car told on the wall earns the day's reward; the magazine's post (album, its four photos, wall) on the same day earns nothing.
		// A plain upload after it saves its photo and posts nothing; a post's text keeps its '&', '=', '+' and '#'.
		[Fact]
		public void TheFirstVkWallPostOfTheDayIsRewardedAndTheMagazinePostsItsPhotoForNothing()
		{
			using (TestGame game = new TestGame("1616;Vera;Lis;female"))
			{
				try
				{
					SignInVK(game);
					int posts = VkApi.WallPosts.Count;
					game.Tap("UIUserCarsPanel ShowUserCars");
					game.Tap("UIUserCarsWindow BuyCar");
					game.Tap("UICarShop Next");
					game.Tap("UICarShop Buy");
					game.Tap("UICarShopWindowBuy Buy");
					Assert.True(game.RunUntil(() => Info.moneyRU == 2000));
					game.Tap("Root/UICarShopWindowBuyed(Clone)/chkBoast OnClick");
					game.Tap("UICarShopWindowBuyed Hide");
					Assert.True(game.RunUntil(() => Info.moneyRU == 2500));
					Assert.Equal(new[] { 6, 10 }, new[] { Info.moneyEU, Info.reputation });
					Assert.Equal(posts + 1, VkApi.WallPosts.Count);

					int photos = VkApi.Photos.Count;
					game.Tap("UIRotatePanel ShowPhotoMagazine");
					game.Tap("Magazine OnButtonShareClick");
					Assert.True(game.RunUntil(() => VkApi.WallPosts.Count == posts + 2));
					Assert.Equal(string.Join(",", Enumerable.Range(photos + 1, 4).Select(id => "photo1616_" + id)), VkApi.WallPosts[posts + 1]["attachments"]);
					game.RunUntil(() => false, 3);
					Assert.Equal(2500, Info.moneyRU);

					VKProvider vk = (VKProvider)SocialNetwork.Provider;
					vk.UploadImageToAppAlbum(new Texture2D(4, 4));
					Assert.True(game.RunUntil(() => VkApi.Photos.Count == photos + 5));
					game.RunFrames(10);
					Assert.Equal(posts + 2, VkApi.WallPosts.Count);
					vk.WallPost(string.Empty, "Tom & Jerry: 1+1=2 #1");
					Assert.Equal("Tom & Jerry: 1+1=2 #1", VkApi.WallPosts.Last()["message"]);
				}
				finally
				{
					VKToken.ResetToken();
					PlayerPrefs.DeleteKey(UILogin.LAST_LOGIN_NETWORK_KEY);
					PlayerPrefs.Save();
				}
			}
		}
	}
}
