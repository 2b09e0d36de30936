using System;
using System.IO;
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
					Global.RepetiteveRaceWinsCount = 3;
					game.Tap("SceneSet Lottery");
					Assert.True(game.RunUntil(() => ListGUI.curScene == GarageSceneType.Lottery));
					game.Tap("SceneSet CarFront");
					Assert.True(game.RunUntil(() => GameObject.Find("RateWindow(Clone)") != null));
					game.Tap("RateWindow GoRate");
					Assert.Equal(1, PlayerPrefs.GetInt(RateGameWindow.RATE_GAME_PERFORMED));
					Assert.Contains("[Application] OpenURL market://details?id=com.cyronor.tunerlife", log.ToString());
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
