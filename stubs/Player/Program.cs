// Stand-in for the Unity player: it builds the first scenes' scripted objects (scenes and prefabs are not
// written), runs the frame loop, and reads typed lines as the player's taps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyroNor;
using CyroNor.Analytics;
using CyroNor.TunerLife;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace TunerLife.Host
{
	public static class Program
	{
		// A tap waits until the game has printed nothing (but labels) for this long, as a player waits for the screen to settle.
		const double SETTLE_SECONDS = 1.5;

		static GameObject sMainApp;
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

		// `<object name> <method> [argument]`, sent to the named active object (see Find); `SceneSet <screen>`
		// does what the garage's menu buttons, wired in the scene, do; `Press <object>`, `Move <dx>` and `Release`
		// touch, drag and let go with the pointer.
		public static void Deliver(string tap)
		{
			string[] words = tap.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			GarageSceneType screen;
			if (words.Length == 2 && words[0] == "SceneSet" && Enum.TryParse(words[1], out screen))
			{
				Console.WriteLine("> " + tap);
				GameEventDispatcher.GameEvent(ClientEvent.SceneSet, screen);
				return;
			}
			// `PopUpShow <network id>` does what a player's row in a list does: the pop-up for that player of the local network.
			if (words.Length == 2 && words[0] == "PopUpShow")
			{
				Console.WriteLine("> " + tap);
				GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, User.GetUser(words[1], CyroNor.Social.SocialNetwork.NetworkType.StringID));
				return;
			}
			float dx = 0f;
			if (tap == "Release" || words.Length == 2 && words[0] == "Move" && float.TryParse(words[1], out dx))
			{
				Console.WriteLine("> " + tap);
				if (tap == "Release")
				{
					EngineLoop.Release();
				}
				else
				{
					EngineLoop.Move(dx);
				}
				return;
			}
			GameObject target = words.Length < 2 ? null : Find(words[words[0] == "Press" ? 1 : 0]);
			if (target == null)
			{
				Console.WriteLine("> " + tap + ": no such object, or no method named");
				return;
			}
			Console.WriteLine("> " + tap);
			if (words[0] == "Press")
			{
				EngineLoop.Press(target);
			}
			else if (words.Length > 2)
			{
				target.SendMessage(words[1], words[2]);
			}
			else
			{
				target.SendMessage(words[1]);
			}
		}

		// An active object by name or path, or a copy of the prefab of that name ("UIParty" finds "UIParty(Clone)");
		// `<script>#n` is the n-th active object holding that script, as the rows of a list (`UIUserCarItem#2`).
		static GameObject Find(string name)
		{
			int hash = name.LastIndexOf('#'), n;
			if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out n))
			{
				return GameObject.Find(name) ?? GameObject.Find(name + "(Clone)");
			}
			name = name.Substring(0, hash);
			MonoBehaviour[] found = Object.FindObjectsOfType<MonoBehaviour>().Where(script => script.GetType().Name == name).ToArray();
			return n >= 1 && n <= found.Length ? found[n - 1].gameObject : null;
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

		// The first scene: the version check; the next ones are built as they load (the builder joined once, also
		// when a test starts the game again).
		public static void LoadStartScene()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneLoaded += OnSceneLoaded;
			BuildStart();
		}

		static void BuildStart()
		{
			InitialCheckConnection check = Create<InitialCheckConnection>("InitialCheckConnection", null, false);
			check.noConnectionSign = new GameObject("noConnectionSign");
			check.panelNewVersion = new GameObject("panelNewVersion");
			check.labelVersion = Create<UILabel>("labelVersion", check.transform, true);
			check.gameObject.SetActive(true);
		}

		// The scripts that each scene holds, each on an object named after its class (the first scene's
		// InitialCheckConnection is built above). The settings windows are the Main scene's: the kept sound setting is
		// read before the garage's tutorial first speaks.
		static readonly Dictionary<string, Type[]> sScenes = new Dictionary<string, Type[]>
		{
			{ "Main", new[] {
				typeof(LoaderFade), typeof(UIFaderClose), typeof(UIScreenLoader), typeof(UILoading), typeof(UIConnectWindow), typeof(UIMessageWindow),
				typeof(UIDialogWindow), typeof(UIDailyBonus), typeof(UIComebackWindow), typeof(UINewLevelWindow), typeof(GATracker), typeof(OneSignalController),
				typeof(PhotoMagazineRoot), typeof(RadioStream), typeof(OdnoklassnikiFader), typeof(UISoundOptions), typeof(SettingsWindow) } },
			{ "Loader", new[] { typeof(SceneLoader) } },
			{ "Race", new[] { typeof(ResultWindow), typeof(RaceScript), typeof(ParallaxBackground), typeof(ThrottlePedal), typeof(UIMessageWindow), typeof(UINewLevelWindow) } },
			{ "MergeAccounts", new[] { typeof(MergeAccounts) } },
		};

		// The garage's screens: prefabs in the Main screen's list, which ListGUI adds under Root once the
		// player's info is in, each a copy named after its script with "(Clone)".
		static readonly Type[] sGarage =
		{
			typeof(UITopPanelLeft), typeof(UITopPanelRight), typeof(TopPanelWalletSaleIcon),
			typeof(UIRotatePanel), typeof(UIUserCarsPanel), typeof(UIUserCarsWindow), typeof(UIUserCarsWindowSell), typeof(UIFriendCarsWindow),
			typeof(UICarShop), typeof(UICarShopWindowBuy), typeof(UICarShopWindowBuyed), typeof(UICarShopWindowUnlock),
			typeof(UIUnderhood), typeof(UIPartsShop), typeof(UIPartDeliveryWindow), typeof(UIPartTimerWindow),
			typeof(UIStyling), typeof(UIStylingWindow), typeof(UIGraffiti), typeof(UIGraffitiPanel),
			typeof(UIFriendList), typeof(UIPopUp), typeof(UIUserActionPanel), typeof(UIGadgets), typeof(UIGadgetWindow), typeof(UIVipWindow), typeof(UIWallet),
			typeof(UILottery), typeof(UILotteryWinWindow), typeof(UIWinnersWindow), typeof(UIParty),
			typeof(UIRaceChallenge), typeof(UIRaceBetList), typeof(UIRaceSelector),
			typeof(UINews), typeof(UIMuteWindow), typeof(UIChat),
			typeof(UIPDANewFriends), typeof(UIPDAFriendInactive), typeof(UIInviteWindow), typeof(UIFBInviteWindow), typeof(UIPDAQuests),
			typeof(UIRadio), typeof(UIBubbles), typeof(Tutorial),
		};
		static readonly List<GameObject> sGaragePrefabs = new List<GameObject>();

		// Each scene's objects as its load makes them; "Main" also has Root with a ListGUI a screen, and the
		// first time the MainApp prefab, the login screen and the prefabs that the code loads from Resources.
		static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			Type[] scripts;
			// Logging out loads the first scene again: the version check, then the login screen.
			if (scene.name == "Login")
			{
				BuildStart();
			}
			if (!sScenes.TryGetValue(scene.name, out scripts))
			{
				return;
			}
			List<Component> created = new List<Component>();
			foreach (Type type in scripts)
			{
				created.Add(Create(type, type.Name, null, false));
			}
			// Made before the login screen, they start first: OneSignalController hears the sign-in's profiles.
			if (scene.name == "Main")
			{
				BuildMain();
			}
			foreach (Component script in created)
			{
				EngineLoop.SetReferences(script);
			}
			if (scene.name == "Race")
			{
				BuildRace(created.OfType<RaceScript>().First());
			}
			// The daily bonus's days, from the first on.
			foreach (UIDailyBonus bonus in created.OfType<UIDailyBonus>())
			{
				bonus.days.ForEach(day => day.dayID = bonus.days.IndexOf(day) + 1);
			}
			foreach (Component script in created)
			{
				script.gameObject.SetActive(true);
			}
		}

		// The race's objects that its scripts look for by name: the player's car (the pedal's), the countdown, the
		// avatars and the road's themes.
		static void BuildRace(RaceScript race)
		{
			race.car_player_go.name = "CarPlayer";
			foreach (string name in new[] { "StartText", "WaitScreenLeftAvatarBack", "WaitScreenRightAvatarBack", "ResultLeftAvatarBack", "ResultRightAvatarBack" })
			{
				EngineLoop.CreatePlaceholder(name);
			}
			for (int i = 0; i < 5; i++)
			{
				EngineLoop.CreatePlaceholder("BackgroundTopContainer" + i);
				EngineLoop.CreatePlaceholder("BackgroundBottomContainer" + i);
			}
		}

		static void BuildMain()
		{
			MainApp mainApp = Object.FindObjectOfType<MainApp>();
			if (sMainApp == null)
			{
				sMainApp = EngineLoop.CreatePrefab("MainApp");
				MainApp prefabApp = sMainApp.AddComponent<MainApp>();
				prefabApp.bgRace = new GameObject("bgRace");
				prefabApp.bgRace.transform.parent = sMainApp.transform;
				sMainApp.AddComponent<Request>();
				sMainApp.AddComponent<Response>();
				sMainApp.AddComponent<global::Player>();
				sMainApp.AddComponent<User>();
				sMainApp.AddComponent<ShopModule>();
				sMainApp.AddComponent<Wallet>();
				sMainApp.AddComponent<ImageLoader>();
				AddResources();
				sGaragePrefabs.Clear();
				foreach (Type type in sGarage)
				{
					sGaragePrefabs.Add(AddResource(null, type));
				}
				// The underhood's RPM, gear and ECU panels are its children; the speed slider's track: four segments, the model's top speed at 0.
				sGaragePrefabs[sGarage.ToList().IndexOf(typeof(UIUnderhood))].GetComponent<UIUnderhood>().objGear.GetComponent<UIGear>().sectors = Enumerable.Range(1, 4)
					.Select(i => new UIGear.Sector { x1 = 20 * i - 60, x2 = 20 * i - 40, y = 10 * i }).ToList();
				// The graffiti editor's textures: the spray's colour strip and the blank drawing, shown once the editor opens.
				UIGraffiti graffiti = sGaragePrefabs[sGarage.ToList().IndexOf(typeof(UIGraffiti))].GetComponent<UIGraffiti>();
				graffiti.rainbow = new Texture2D(700, 1);
				graffiti.graffitiClear = new Texture2D(512, 256);
				graffiti.graffiti.gameObject.SetActive(false);
				// The slot machine's last reel stops the roll; the party has five groups of six rows, a label each rating.
				sGaragePrefabs[sGarage.ToList().IndexOf(typeof(UILottery))].GetComponent<UILottery>().tweenSlots[2].onFinished
					.Add(new EventDelegate(() => Object.FindObjectOfType<UILottery>().EndRoll()));
				UIParty party = sGaragePrefabs[sGarage.ToList().IndexOf(typeof(UIParty))].GetComponent<UIParty>();
				Array.ForEach(party.groupItems, old => Object.DestroyImmediate(old.gameObject));
				party.groupItems = null;
				EngineLoop.SetReferences(party, 5);
				foreach (UIPartyGroup group in party.groupItems)
				{
					Array.ForEach(group.partyItems, old => Object.DestroyImmediate(old.gameObject));
					group.partyItems = null;
					EngineLoop.SetReferences(group, 6);
					foreach (UIPartyItem item in group.partyItems)
					{
						item.labelTypes.ForEach(old => Object.DestroyImmediate(old));
						item.labelTypes = null;
						EngineLoop.SetReferences(item, 5);
					}
				}
				// The gadget bar: a button for each gadget that UIGadgets names, named and set to its stringID, as in the scene.
				UIGadgets gadgets = sGaragePrefabs[sGarage.ToList().IndexOf(typeof(UIGadgets))].GetComponent<UIGadgets>();
				gadgets.buttons.ForEach(old => Object.DestroyImmediate(old.gameObject));
				gadgets.buttons = new[] { "vip", UIGadgets.STRINGID_NITRO, UIGadgets.STRINGID_FUEL, UIGadgets.STRINGID_CROWBAR, UIGadgets.STRINGID_SPRAY,
					UIGadgets.STRINGID_COFFEE, UIGadgets.STRINGID_TOOLBOX }.Select(id => Create<UIGadgetButton>(id, gadgets.transform, true)).ToList();
				gadgets.buttons.ForEach(button => { button.stringID = button.name; EngineLoop.SetReferences(button); });
			}

			Root root = Create<Root>("Root", null, false);
			root.mainApp = sMainApp.GetComponent<MainApp>();
			// A serialized list is never null: empty, as the scene file holds it.
			root.listGUI = new List<GameObject>();
			root.rootCenter = root.rootTop = root.rootBottom = root.rootLeft = root.rootRight = root.transform;
			root.rootTopLeft = root.rootTopRight = root.rootBottomLeft = root.rootBottomRight = root.transform;
			root.rootBackGUI = new GameObject("rootBackGUI").transform;
			root.rootVinyls = new GameObject("rootVinyls").transform;
			root.rootBackGUI.parent = root.rootVinyls.parent = root.transform;
			foreach (GarageSceneType type in Enum.GetValues(typeof(GarageSceneType)))
			{
				ListGUI screen = root.gameObject.AddComponent<ListGUI>();
				screen.scene = type;
				screen.list = type == GarageSceneType.Main ? sGaragePrefabs : new List<GameObject>();
				// The garage's views have a backdrop, named after the view.
				screen.backName = type <= GarageSceneType.Styling ? type.ToString() : string.Empty;
			}
			root.gameObject.SetActive(true);
			// The UI camera, whose touches the garage's sliders and pop-ups read, and the music, looked for by the
			// two sound settings windows under these names.
			Create<UICamera>("UICamera", null, true);
			Create<AudioSource>("Music", null, true);
			Create<AudioSource>("AmbientSound", null, true);
			if (mainApp != null)
			{
				return;
			}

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

		// The prefabs that the code loads from Resources: the garage's backdrops and the windows, each holding its script.
		static void AddResources()
		{
			foreach (GarageSceneType type in Enum.GetValues(typeof(GarageSceneType)))
			{
				if (type <= GarageSceneType.Styling)
				{
					GarageScene back = AddResource("UI/Backs/" + type, typeof(GarageScene)).GetComponent<GarageScene>();
					back.sceneType = type;
					// The hood's tween ends in the shown backdrop's EndMoving.
					back.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(() => Object.FindObjectOfType<GarageScene>().EndMoving()));
					// The graffiti layer has its own holder, which the backdrop hides until a graffiti loads.
					Transform graffiti = EngineLoop.CreatePlaceholder("graffiti").transform;
					graffiti.SetParent(back.transform, false);
					back.textureGraffiti.transform.SetParent(graffiti, false);
				}
			}
			AddResource("UI/_Panels/Ask Energy Window", typeof(NotEnoughEnergyWindow));
			AddResource("UI/_Panels/ChooseAccount", typeof(UIChooseAccountWindow));
			// The magazine's page, whose corners its camera crops the page's photo to.
			PhotoMagazineWindow magazine = AddResource("UI/_Panels/Magazine", typeof(PhotoMagazineWindow)).GetComponent<PhotoMagazineWindow>();
			magazine.content.mCamera.GetComponent<PhotoMagazineCameraSize>().corner2.position = new Vector3(4f, 5f, 0f);
			AddResource("UI/_Panels/MergeAccountsConfirmWindow", typeof(MergeAccountsConfirmWindow));
			// The labels that the quest and tutorial windows find by name; the quest window's dialog has no localized ones.
			CyroNor.UIDialogWindow questWindow = AddResource("UI/_Panels/QuestCompleteWindow", typeof(QuestCompleteWindow)).GetComponent<CyroNor.UIDialogWindow>();
			questWindow.labels = new LabelTextPair[0];
			foreach (string label in new[] { "Label QuestName", "Label Reward", "Label Reward Value" })
			{
				Create<UILabel>(label, questWindow.panel.transform, true);
			}
			AddResource("UI/_Panels/RateWindow", typeof(RateGameWindow));
			AddResource("UI/_Panels/ReloginWindow", typeof(SocialAuthNeededWindow));
			AddResource("UI/_Panels/VKCreatePhotoAlbumConfirmWindow", typeof(VKCreatePhotoAlbumConfirmWindow));
			AddResource("UI/_Panels/TutorialArrow", null);
			Create<UILabel>("Label", AddResource("UI/_Panels/TutorialLeft", null).transform, true);
			Create<UILabel>("Label", AddResource("UI/_Panels/TutorialRight", null).transform, true);
			foreach (PhotoMagazineCar.CarView view in Enum.GetValues(typeof(PhotoMagazineCar.CarView)))
			{
				// The magazine's car views, each with its backdrop, whose size the photo takes.
				PhotoMagazineCar car = AddResource("PhotoMagazine/PhotoMagazineCar " + view, typeof(PhotoMagazineCar)).GetComponent<PhotoMagazineCar>();
				car.view = view;
				car.textureBack.mainTexture = new Texture2D(64, 32);
			}
		}

		// A placeholder prefab holding the script (named after it), put under the path if there is one.
		static GameObject AddResource(string path, Type script)
		{
			GameObject prefab = EngineLoop.CreatePlaceholder(path == null ? script.Name : path.Substring(path.LastIndexOf('/') + 1), true);
			if (script != null)
			{
				prefab.AddComponent(script);
				// The script and the scripts it requires (a window's UIDialogWindow).
				foreach (MonoBehaviour c in prefab.GetComponents<MonoBehaviour>())
				{
					EngineLoop.SetReferences(c);
				}
			}
			if (path != null)
			{
				EngineLoop.AddResource(path, prefab);
			}
			return prefab;
		}

		// A new object holding one component; an inactive one wakes when its references are set.
		static T Create<T>(string name, Transform parent, bool active) where T : Component
		{
			return (T)Create(typeof(T), name, parent, active);
		}

		static Component Create(Type type, string name, Transform parent, bool active)
		{
			GameObject go = EngineLoop.CreatePlaceholder(name);
			go.SetActive(active);
			go.transform.parent = parent;
			return go.AddComponent(type);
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

			// A label's new text (a running timer, say) is the screen, not the game going on; so are a live race's
			// reports of the cars' positions.
			public override void WriteLine(string value)
			{
				if (value == null || !value.StartsWith("[UILabel]") && !value.Contains("race.report"))
				{
					sLastOutput = DateTime.Now;
				}
				mOut.WriteLine(value);
				mOut.Flush();
			}
		}
	}
}
