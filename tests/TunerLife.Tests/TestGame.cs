using System;
using System.Net;
using System.Net.Http;
using CyroNor.Social;
using UnityEngine;

namespace TunerLife.Tests
{
	/// <summary>
	/// The game as ./start.sh runs it, in the test's process: the stand-in server on free ports, the web
	/// reached through it as the proxy, the host example's scenes, frames run in real time and taps
	/// delivered as the host delivers typed ones.
	/// </summary>
	public sealed class TestGame : IDisposable
	{
		public readonly TunerLifeServer.Game Server;
		private readonly IWebProxy mProxy = HttpClient.DefaultProxy;

		/// <param name="local_player">TUNERLIFE_LOCAL_PLAYER: `id;first name;last name;gender`.</param>
		public TestGame(string local_player)
		{
			Server = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.HttpPort);
			Environment.SetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER", local_player);
			EngineLoop.Reset();
			SocialNetwork.Provider = null;
			// The scene that SceneLoader loaded last is the game's own static: a new game has loaded none.
			typeof(SceneLoader).GetProperty("loadedSceneName").SetValue(null, null);
			TunerLife.Host.Program.LoadStartScene();
		}

		/// <summary>`UILogin Play` once the login screen is up; returns when the garage shows the player's car.</summary>
		public void Play()
		{
			Assert(RunUntil(() => GameObject.Find("UILogin") != null && SocialNetwork.Initialized), "login screen");
			Tap("UILogin Play");
			Assert(RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront && global::Player.instance != null && global::Player.instance.currentCar != null), "garage");
		}

		/// <summary>A tap as typed into ./start.sh: `<object name> <method> [argument]` or `SceneSet <screen>`.</summary>
		public void Tap(string tap)
		{
			TunerLife.Host.Program.Deliver(tap);
			RunFrames(3);
		}

		/// <summary>Runs frames, in real time since the web and the server answer in real time, until the condition holds.</summary>
		public bool RunUntil(Func<bool> condition, double seconds = 20)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; System.Threading.Thread.Sleep(10))
			{
				EngineLoop.RunFrame();
				if (condition())
					return true;
			}
			return false;
		}

		public void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				EngineLoop.RunFrame();
		}

		public void Dispose()
		{
			EngineLoop.Quit();
			HttpClient.DefaultProxy = mProxy;
			// The game's connection goes with it, so a later test's scenes find no server (RaceScript starts a race with one).
			CyroNor.TunerLife.Global.Server.Disconnect();
			CyroNor.TunerLife.Global.Server = null;
		}

		private static void Assert(bool condition, string what)
		{
			if (!condition)
				throw new Xunit.Sdk.XunitException("the game did not reach the " + what);
		}
	}
}
