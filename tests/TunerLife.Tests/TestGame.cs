using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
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
			ResetStatics();
			TunerLife.Host.Program.LoadStartScene();
		}

		/// <summary>`UILogin Play` once the login screen is up; returns when the garage shows the player's car.</summary>
		public void Play()
		{
			Assert(RunUntil(() => GameObject.Find("UILogin") != null && SocialNetwork.Initialized), "login screen");
			Tap("UILogin Play");
			Assert(RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront && global::Player.instance != null && global::Player.instance.currentCar != null), "garage");
		}

		/// <summary>
		/// The player's tutorial stages stored as disabled (a negative index), as a player who has put it by:
		/// its quests then give no money in the middle of a test that counts the player's money.
		/// </summary>
		public void SkipTutorial()
		{
			CyroNor.ExpandoObject stages = CyroNor.TunerLife.Global.Server.Pers.Info["tutorialStage"] as CyroNor.ExpandoObject;
			foreach (string stage in stages.GetDynamicMemberNames().ToList())
				stages[stage] = -1;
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
			// The game's objects go while its server is still there (their OnDestroy leave it), not in the next test's log.
			EngineLoop.Reset();
			// The game's connection goes with it, so a later test's scenes find no server (RaceScript starts a race with one).
			CyroNor.TunerLife.Global.Server.Disconnect();
			CyroNor.TunerLife.Global.Server = null;
		}

		private static List<KeyValuePair<FieldInfo, object>> sStatics;

		/// <summary>
		/// The game's statics (its scripts and the stand-ins compiled with them) as a fresh process has them, taken as
		/// the tests load, every class initialised.
		/// </summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void TakeStatics()
		{
			Type[] types = typeof(SceneLoader).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
			foreach (Type type in types)
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			sStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral).Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();
		}

		/// <summary>Puts the statics back for a new game; the collections they held empty then are emptied again.</summary>
		internal static void ResetStatics()
		{
			foreach (KeyValuePair<FieldInfo, object> field in sStatics)
			{
				object value = field.Value;
				bool empty = !(value is Array) && (value is ICollection collection && collection.Count == 0
					|| value is CyroNor.ExpandoObject expando && !expando.GetDynamicMemberNames().Any());
				if (!field.Key.IsInitOnly)
					field.Key.SetValue(null, empty ? Activator.CreateInstance(value.GetType()) : value);
				else if (empty)
				{
					(value as IList)?.Clear();
					(value as IDictionary)?.Clear();
				}
			}
		}

		private static void Assert(bool condition, string what)
		{
			if (!condition)
				throw new Xunit.Sdk.XunitException("the game did not reach the " + what);
		}
	}
}
