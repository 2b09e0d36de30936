using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class SettingsTests
	{
		// Russian chosen before sign-in reaches the login and the garage's strings; sound and music off are kept;
		// logout goes back to the login screen, where English and a new sign-in follow.
		[Fact]
		public void RussianReachesLoginAndStringsSoundIsKeptAndLogoutSignsInAgain()
		{
			using (TestGame game = new TestGame("1717;Oleg;Rybin;male"))
			{
				try
				{
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILoginLocalization>() != null));
					game.Tap("UILoginLocalization SetRU");
					WallPostTests.SignInVK(game);
					Assert.Equal("ru", Global.Server.Locale);
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UITopPanelLeft>().labelMoneyEUR.text == "5 зол."));

					game.Tap("UITopPanelRight RadioShow");
					game.Tap("SettingsWindow SoundOn");
					game.Tap("SettingsWindow MusicOn");
					Assert.Equal(new[] { 0, 0 }, new[] { PlayerPrefs.GetInt("sound"), PlayerPrefs.GetInt("music") });
					game.Tap("SettingsWindow MusicOff");
					Assert.Equal(1, PlayerPrefs.GetInt("music"));

					game.Tap("SettingsWindow Logout");
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILoginLocalization>() != null));
					game.Tap("UILoginLocalization SetEN");
					WallPostTests.SignInVK(game);
					Assert.True(game.RunUntil(() => Global.Server.Locale == "en" && Global.Server.LoggedIn && global::Player.UserInfo.moneyRU == 5000));
				}
				finally
				{
					com.playGenesis.VkUnityPlugin.VKToken.ResetToken();
					foreach (string key in new[] { UILogin.LAST_LOGIN_NETWORK_KEY, "localization", "sound", "music" })
						PlayerPrefs.DeleteKey(key);
					PlayerPrefs.Save();
				}
			}
		}
	}
}
