using System;
using System.IO;
using System.Text.RegularExpressions;
using CyroNor.TunerLife;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class PushAnalyticsRateTests
	{
		// The push tag and the analytics go to the log at sign-in; after the third race win in a row the garage asks for a rating.
		[Fact]
		public void SignInTagsThePlayerAndTheThirdWinInARowOpensTheRateWindowWhoseRateOpensTheStore()
		{
			TextWriter output = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(log));
			try
			{
				using (TestGame game = new TestGame("2324;Vera;Orlova;female"))
				{
					game.Play();
					Assert.Contains("[OneSignal] SendTag userID = AN2324", log.ToString());
					Assert.Contains("[GATracker] SetUserID AN2324", log.ToString());
					Assert.Contains("Page Login AN2324", log.ToString());

					// RaceScript counts the wins in a row.
					Global.RepetiteveRaceWinsCount = 2;
					game.Tap("SceneSet Lottery");
					Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.Lottery));
					game.Tap("SceneSet CarFront");
					Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront));
					Assert.Null(GameObject.Find("RateWindow(Clone)"));
					// The return from a race (here one that nothing started, which quits at once) opens one window.
					Global.RepetiteveRaceWinsCount = 3;
					SceneLoader.Load(SceneLoader.SCENE_RACE);
					Assert.True(game.RunUntil(() => GameObject.Find("RateWindow(Clone)") != null));
					game.RunFrames(60);
					Assert.Single(UnityEngine.Object.FindObjectsOfType<RateGameWindow>());
					game.Tap("RateWindow GoRate");
					Assert.Equal(1, PlayerPrefs.GetInt(RateGameWindow.RATE_GAME_PERFORMED));
					SceneLoader.Load(SceneLoader.SCENE_RACE);
					Assert.True(game.RunUntil(() => SceneLoader.loadedSceneName == SceneLoader.SCENE_MAIN && ListGUI.curScene == GarageSceneType.CarFront));
					Assert.Empty(UnityEngine.Object.FindObjectsOfType<RateGameWindow>());
					Assert.Single(Regex.Matches(log.ToString(), "OpenURL market://details\\?id=com.cyronor.tunerlife"));
					Assert.DoesNotContain("Exception", log.ToString());
				}
			}
			finally
			{
				Console.SetOut(output);
				PlayerPrefs.DeleteKey(RateGameWindow.RATE_GAME_PERFORMED);
				PlayerPrefs.Save();
			}
		}
	}
}
