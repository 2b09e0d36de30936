/*
 * Two Unity tests of the sound, music and language settings. The first drives a whole TestGame
 * from the login screen through sign-in, the settings window and logout, while the console is
 * redirected into a log that it reads at the end. The second builds the two settings components by
 * hand on a reset engine loop and runs a single frame. Both remove the PlayerPrefs keys they touch
 * in finally blocks, so later tests start without them.
 */
using System.IO;
using CyroNor.Social;
using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class SettingsTests
	{
		// Russian chosen before sign-in reaches the login and the garage's strings; sound and music off are kept;
		// logout goes back to the login screen, where English and a new sign-in through OK follow: OK's dialogs are
		// covered by the scene's OK fader, and the OK profile's pictures load.
		[Fact]
		public void RussianReachesLoginAndStringsSoundIsKeptAndLogoutSignsInAgain()
		{
			// The console writer is kept so the finally block can put it back; Synchronized makes
			// writes from any thread go into the log one at a time.
			TextWriter output = System.Console.Out;
			StringWriter log = new StringWriter();
			System.Console.SetOut(TextWriter.Synchronized(log));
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
					// Going by the code, the taps on SoundOn and MusicOn store 0 in both keys, and
					// MusicOff then stores 1.
					Assert.Equal(new[] { 0, 0 }, new[] { PlayerPrefs.GetInt("sound"), PlayerPrefs.GetInt("music") });
					game.Tap("SettingsWindow MusicOff");
					Assert.Equal(1, PlayerPrefs.GetInt("music"));

					game.Tap("SettingsWindow Logout");
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILoginLocalization>() != null));
					game.Tap("UILoginLocalization SetEN");
					Assert.True(game.RunUntil(() => Object.FindObjectOfType<UILogin>() != null && !Object.FindObjectOfType<UILogin>().loginLock.activeSelf));
					game.Tap("UILogin SetOD");
					// The new sign-in is recognised by the OD login name with the same id, the
					// CarFront scene and moneyRU at 5000.
					Assert.True(game.RunUntil(() => Global.Server != null && Global.Server.MyLoginName == "OD1717" && ListGUI.curScene == GarageSceneType.CarFront && global::Player.UserInfo.moneyRU == 5000));
					Assert.Equal("en", Global.Server.Locale);
					Assert.Same(OdnoklassnikiFader.Instance.gameObject, ((OdnoklassnikiProvider)SocialNetwork.Provider).fader);
					SocialUserProfile profile = SocialNetwork.ViewerProfile;
					Assert.All(new[] { profile.photo_small, profile.photo_medium, profile.photo_big }, photo => Assert.StartsWith("http://", photo));
					// Thirty frames give the picture loads time to run; any console line naming
					// SimpleImageLoader since the redirect fails the test.
					game.RunFrames(30);
					Assert.DoesNotContain("SimpleImageLoader", log.ToString());
				}
				finally
				{
					System.Console.SetOut(output);
					// The token and the last login network, language and sound keys are cleared
					// and saved, so the next test signs in from a fresh start.
					com.playGenesis.VkUnityPlugin.VKToken.ResetToken();
					foreach (string key in new[] { UILogin.LAST_LOGIN_NETWORK_KEY, "localization", "sound", "music" })
						PlayerPrefs.DeleteKey(key);
					PlayerPrefs.Save();
				}
			}
		}

		// A new start with sound and music kept off: both settings windows show their off buttons and pause their music.
		[Fact]
		public void AStartWithSoundAndMusicKeptOffShowsThemOffAndPausesTheMusic()
		{
			EngineLoop.Reset();
			// Both keys are set to 0 before the components exist, so their start-up reads the off
			// state.
			PlayerPrefs.SetInt("sound", 0);
			PlayerPrefs.SetInt("music", 0);
			try
			{
				// Both sources get a clip and play, so isPlaying after the frame shows whether the
				// windows paused them.
				AudioSource[] music = { new GameObject("Music").AddComponent<AudioSource>(), new GameObject("AmbientSound").AddComponent<AudioSource>() };
				foreach (AudioSource source in music)
				{
					source.clip = new AudioClip();
					source.Play();
				}
				UISoundOptions options = new GameObject("UISoundOptions").AddComponent<UISoundOptions>();
				SettingsWindow settings = new GameObject("SettingsWindow").AddComponent<SettingsWindow>();
				// Each off button is assigned and deactivated first, so activeSelf true afterwards
				// can only come from the components during the frame.
				GameObject[] buttons = { options.buttonSoundOff = new GameObject("SoundOff"), options.buttonMusicOff = new GameObject("MusicOff"),
					settings.buttonSoundOff = new GameObject("SoundOff"), settings.buttonMusicOff = new GameObject("MusicOff") };
				foreach (GameObject button in buttons)
					button.SetActive(false);
				EngineLoop.RunFrame();

				Assert.All(buttons, button => Assert.True(button.activeSelf));
				Assert.All(music, source => Assert.False(source.isPlaying));
				// Both keys are still 0, so start-up reads them without changing them.
				Assert.Equal(new[] { 0, 0 }, new[] { PlayerPrefs.GetInt("sound"), PlayerPrefs.GetInt("music") });
			}
			finally
			{
				PlayerPrefs.DeleteKey("sound");
				PlayerPrefs.DeleteKey("music");
				PlayerPrefs.Save();
			}
		}
	}
}
