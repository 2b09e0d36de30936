// Stand-in for the Unity player: it builds the first scenes' scripted objects (scenes and prefabs are not
// written), runs the frame loop, and reads typed lines as the player's taps.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using CyroNor.TunerLife;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TunerLife.Host
{
	public static class Program
	{
		// A tap waits until the game has printed nothing for this long, as a player waits for the screen to settle.
		const double SETTLE_SECONDS = 1.5;

		static readonly BlockingCollection<string> sTaps = new BlockingCollection<string>();
		static DateTime sLastOutput = DateTime.Now;

		public static void Main(string[] args)
		{
			Console.SetOut(new TimedWriter(Console.Out));
			new Thread(ReadTaps) { IsBackground = true }.Start();

			LoadStartScene();

			string tap;
			while (true)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(16);
				if ((DateTime.Now - sLastOutput).TotalSeconds >= SETTLE_SECONDS && sTaps.TryTake(out tap))
				{
					if (tap == "quit")
					{
						break;
					}
					Deliver(tap);
				}
			}
			EngineLoop.Quit();
		}

		// `<object name> <method> [argument]`, sent to the named active object.
		public static void Deliver(string tap)
		{
			string[] words = tap.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			GameObject target = words.Length < 2 ? null : GameObject.Find(words[0]);
			if (target == null)
			{
				Console.WriteLine("> " + tap + ": no such object, or no method named");
				return;
			}
			Console.WriteLine("> " + tap);
			if (words.Length > 2)
			{
				target.SendMessage(words[1], words[2]);
			}
			else
			{
				target.SendMessage(words[1]);
			}
		}

		static void ReadTaps()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				sTaps.Add(line.Trim());
			}
			sTaps.Add("quit");
		}

		// The first scene: the version check; the next ones are built as they load.
		public static void LoadStartScene()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
			InitialCheckConnection check = Create<InitialCheckConnection>("InitialCheckConnection", null, false);
			check.noConnectionSign = new GameObject("noConnectionSign");
			check.panelNewVersion = new GameObject("panelNewVersion");
			check.labelVersion = Create<UILabel>("labelVersion", check.transform, true);
			check.gameObject.SetActive(true);
		}

		// The "Main" scene: Root with its MainApp prefab, and the login screen.
		static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (scene.name != "Main")
			{
				return;
			}
			GameObject app = EngineLoop.CreatePrefab("MainApp");
			MainApp mainApp = app.AddComponent<MainApp>();
			mainApp.bgRace = new GameObject("bgRace");
			mainApp.bgRace.transform.parent = app.transform;
			app.AddComponent<Request>();
			app.AddComponent<Response>();
			app.AddComponent<global::Player>();
			app.AddComponent<User>();
			app.AddComponent<ShopModule>();
			app.AddComponent<Wallet>();
			app.AddComponent<ImageLoader>();

			Root root = Create<Root>("Root", null, false);
			root.mainApp = mainApp;
			root.rootCenter = root.rootTop = root.rootBottom = root.rootLeft = root.rootRight = root.transform;
			root.rootTopLeft = root.rootTopRight = root.rootBottomLeft = root.rootBottomRight = root.transform;
			root.rootBackGUI = root.rootVinyls = root.transform;
			root.gameObject.SetActive(true);

			UILogin login = Create<UILogin>("UILogin", null, false);
			login.labelPlay = Create<UILabel>("labelPlay", login.transform, true);
			login.labelLogOut = Create<UILabel>("labelLogOut", login.transform, true);
			login.fader = new GameObject("fader");
			login.panelUserData = Create<UIPanel>("panelUserData", login.transform, true);
			login.avatar = Create<UITexture>("avatar", login.transform, true);
			login.labelUserName = Create<UILabel>("labelUserName", login.transform, true);
			login.iconFB = new GameObject("iconFB");
			login.iconVK = new GameObject("iconVK");
			login.buttonLogOut = Create<TweenPosition>("buttonLogOut", login.transform, true);
			login.loginLock = new GameObject("loginLock");
			login.btnInitGameCenter = Create<UIButton>("btnInitGameCenter", login.transform, true);
			login.panelGPGNeeded = new GameObject("panelGPGNeeded");
			login.gameObject.SetActive(true);

			UILoginLocalization localization = Create<UILoginLocalization>("UILoginLocalization", null, false);
			localization.labelLoc = Create<UILabel>("labelLoc", localization.transform, true);
			localization.gameObject.SetActive(true);
		}

		// A new object holding one component; an inactive one wakes when its references are set.
		static T Create<T>(string name, Transform parent, bool active) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(active);
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}

		// Notes the time of the game's last output line.
		class TimedWriter : TextWriter
		{
			readonly TextWriter mOut;

			public TimedWriter(TextWriter output)
			{
				mOut = output;
			}

			public override Encoding Encoding
			{
				get { return mOut.Encoding; }
			}

			public override void Write(char value)
			{
				mOut.Write(value);
			}

			public override void WriteLine(string value)
			{
				sLastOutput = DateTime.Now;
				mOut.WriteLine(value);
				mOut.Flush();
			}
		}
	}
}
