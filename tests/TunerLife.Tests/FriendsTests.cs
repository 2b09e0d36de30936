using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using CyroNor.Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace TunerLife.Tests
{
	/// <summary>
	/// Ivan (the game, signed in through Facebook) and his friends: Anna plays and is online (a connection of her
	/// own), Oleg has the game but no player here, Pavel doesn't play.
	/// </summary>
	public class FriendsTests : IDisposable
	{
		private readonly TestGame mGame;
		private readonly SnipeClient mAnna;
		private readonly BlockingCollection<ExpandoObject> mAnnaReplies = new BlockingCollection<ExpandoObject>();

		public FriendsTests()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", "1702;Anna;Smirnova;female;app,1703;Oleg;Sidorov;male;app,1704;Pavel;Orlov;male");
			mGame = new TestGame("1001;Ivan;Petrov;male");
			mAnna = Connect(mGame.Server, "1702");

			Assert.True(mGame.RunUntil(() => UnityEngine.GameObject.Find("UILogin") != null && SocialNetwork.Initialized));
			// The login screen takes the tap once its own sign-in is done.
			Assert.True(mGame.RunUntil(() => { mGame.Tap("UILogin SetFB"); mGame.RunFrames(30); return SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK); }));
			Assert.True(mGame.RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront && global::Player.instance != null && global::Player.instance.currentCar != null),
				ListGUI.curScene + " " + (global::Player.instance != null) + " " + SocialNetwork.NetworkType);
		}

		public void Dispose()
		{
			mAnna.Disconnect();
			mGame.Dispose();
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
		}

		[Fact]
		public void FriendListShowsWhoIsOnlineAndThePdaPagesInviteInactiveAndNewFriends()
		{
			Assert.True(mGame.RunUntil(() => FriendButton("1702") != null && FriendButton("1703") != null));
			// A friend's button is named after their level, "off" in front while offline.
			Assert.Equal("99", FriendButton("1702").name);
			Assert.Equal("off99", FriendButton("1703").name);
			// The list's data: the invite slot, Anna and Oleg, then the padding up to the rows shown.
			Assert.Equal(8, Object.FindObjectOfType<UIFriendList>().rootFriends.GetComponentInChildren<UIScrollViewPoolItem>().poolController.dataItemsCount);

			// Oleg has never played here: inactive, and asked back.
			mGame.Tap("UIPDAFriendInactive Show");
			Assert.True(mGame.RunUntil(() => Object.FindObjectOfType<UIPDAFriendInactiveItem>() != null));
			Assert.Equal(new[] { "1703" }, Object.FindObjectsOfType<UIPDAFriendInactiveItem>().Select(i => i.netID));
			mGame.Tap("UIPDAFriendInactiveItem#1 Select");
			mGame.Tap("UIPDAFriendInactive Send");
			ExpandoObject args = new ExpandoObject();
			args["networkid"] = "1001";
			args["networktype"] = "FB";
			Assert.True(mGame.RunUntil(() =>
			{
				mAnna.SendRequest("user.info", args);
				ExpandoObject ivan = Next("user.info");
				return ivan["invited"] != null && ((IList)ivan["invited"]).Contains("1703");
			}));

			// Pavel doesn't play: a new friend, sent the game's request.
			IList to = null;
			SocialNetwork.SocNetEventHandler onSent = e => to = (IList)e.Data["to"];
			SocialNetwork.UsersRequestSentEvent += onSent;
			mGame.Tap("UIPDANewFriends Show");
			Assert.True(mGame.RunUntil(() => Object.FindObjectOfType<UIPDANewFriendsItem>() != null));
			mGame.Tap("UIPDANewFriendsItem#1 Select");
			mGame.Tap("UIPDANewFriends Send");
			SocialNetwork.UsersRequestSentEvent -= onSent;
			Assert.Equal(new[] { "1704" }, to.Cast<string>());
		}

		[Fact]
		public void InAFriendsGarageGiftsAndPranksChangeTheFriendAndAStealTakesTheCrowbar()
		{
			Assert.True(mGame.RunUntil(() => FriendButton("1702") != null));
			mGame.Tap(FriendButton("1702").name + " SetPopUp");
			mGame.Tap("UIPopUp FriendGarage");
			Assert.True(mGame.RunUntil(() => Anna() != null && Anna().cars != null && global::Player.instance.currentCar.id == Anna().currentCarID));
			Assert.Same(Anna(), User.GetUserInfo("1702"));

			mGame.Tap("UIUserActionPanel GiveMoney");
			Assert.True(mGame.RunUntil(() => Anna().moneyRU == 5100 && global::Player.UserInfo.moneyRU == 4900));
			mGame.Tap("UIUserActionPanel GiveBeer");
			Assert.True(mGame.RunUntil(() => Anna().energy == 110));
			mGame.Tap("UIUserActionPanel GiveBeer");
			Assert.True(mGame.RunUntil(() => Message() == LocaleManager.GetString("GARAGE_OTHER_GIVE_BEER_LIMIT")));
			mGame.Tap("UIUserActionPanel PunctureTire");
			Assert.True(mGame.RunUntil(() => Anna().carItems.All(part => part.life == 20)));
			mGame.Tap("UIUserActionPanel CallCops");
			Assert.True(mGame.RunUntil(() => Anna().moneyRU == 4900));
			Assert.Equal(new[] { 1, 2, 5, 10 }, Anna().garageDisabled.OrderBy(code => code));

			// The worn engine: half its price from Anna, with the crowbar; then no crowbar is left.
			mGame.Tap("SceneSet CarUnder");
			mGame.Tap("UIUnderhood Group_Crash");
			mGame.Tap("UIUnderhoodItem#1 OnItemClick");
			Assert.True(mGame.RunUntil(() => global::Player.UserInfo.moneyRU == 4900 + 187));
			Assert.Equal("You stole $187!", Message());
			Assert.Equal(0, global::Player.UserInfo.GetCountGadget("gadget_crowbar"));
			mGame.Tap("UIUnderhoodItem#1 OnItemClick");
			Assert.Equal("Crowbar", Object.FindObjectOfType<UIGadgetWindow>().labelTitle.text);

			// The gadget bar shows Anna's crowbar and the close button, until Ivan is home, whose crowbar went on the steal.
			UIGadgets gadgets = Object.FindObjectOfType<UIGadgets>();
			UIGadgetButton crowbar = gadgets.buttons.Find(button => button.stringID == UIGadgets.STRINGID_CROWBAR);
			Assert.True(crowbar.gameObject.activeSelf && gadgets.friendClose.activeSelf);
			mGame.Tap("UIUnderhood FriendGarageExit");
			Assert.True(mGame.RunUntil(() => global::Player.curFriend == null && ListGUI.curScene == GarageSceneType.CarFront
				&& global::Player.instance.currentCar.id == global::Player.UserInfo.currentCarID));
			Assert.False(crowbar.gameObject.activeSelf || gadgets.friendClose.activeSelf);
		}

		private static UIButtonFriend FriendButton(string network_id)
		{
			return Object.FindObjectsOfType<UIButtonFriend>().FirstOrDefault(b => b.user != null && b.user.networkInfo.id == network_id);
		}

		private static DC_UserInfo Anna()
		{
			return User.GetUser("1702", "FB").userInfo;
		}

		private static string Message()
		{
			return Object.FindObjectOfType<UIMessageWindow>().labelMessage.text;
		}

		private ExpandoObject Next(string type)
		{
			ExpandoObject reply;
			while (mAnnaReplies.TryTake(out reply, 5000))
			{
				if ((string)reply["type"] == type)
					return reply;
			}
			throw new TimeoutException("no " + type + " reply");
		}

		/// <summary>A friend on Facebook, registered and logged in on a connection of their own.</summary>
		private SnipeClient Connect(TunerLifeServer.Game game, string network_id)
		{
			SnipeClient client = new SnipeClient();
			ManualResetEvent connected = new ManualResetEvent(false);
			client.ConnectionSucceeded += delegate { connected.Set(); };
			client.DataReceived += delegate(DataEventArgs e) { mAnnaReplies.Add(e.Data); };
			client.Connect("127.0.0.1", game.TcpPort);
			Assert.True(connected.WaitOne(5000));
			ExpandoObject args = new ExpandoObject();
			args["name"] = "FB" + network_id;
			args["password"] = "friend";
			args["networktype"] = "FB";
			args["networkid"] = network_id;
			client.SendRequest("user.register", args);
			Assert.Equal("ok", Next("user.register")["errorCode"]);
			client.SendRequest("user.login", args);
			Assert.Equal("ok", Next("user.login")["errorCode"]);
			return client;
		}
	}
	/// <summary>
	/// Ivan with nine friends who have the game but never played here (all inactive) and four who don't play.
	/// </summary>
	public class ManyFriendsTests : IDisposable
	{
		private readonly TestGame mGame;

		public ManyFriendsTests()
		{
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", string.Join(",", Enumerable.Range(2801, 9).Select(id => id + ";Friend;Playing;male;app")
				.Concat(Enumerable.Range(2811, 4).Select(id => id + ";Friend;New;female"))));
			mGame = new TestGame("2800;Ivan;Petrov;male");
			Assert.True(mGame.RunUntil(() => UnityEngine.GameObject.Find("UILogin") != null && SocialNetwork.Initialized));
			Assert.True(mGame.RunUntil(() => { mGame.Tap("UILogin SetFB"); mGame.RunFrames(30); return SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK); }));
			Assert.True(mGame.RunUntil(() => ListGUI.curScene == GarageSceneType.CarFront && global::Player.instance != null && global::Player.instance.currentCar != null
				&& Object.FindObjectsOfType<UIButtonFriend>().Any(button => button.user != null)));
		}

		public void Dispose()
		{
			mGame.Dispose();
			Environment.SetEnvironmentVariable("TUNERLIFE_FRIENDS", null);
		}

		[Fact]
		public void EveryInactiveFriendIsAskedForAndListedInWholeRowsAndTheInviteWindowHasARowForEachThree()
		{
			// Seven buttons show, but all nine friends are checked; nine cells fill five rows of two.
			mGame.Tap("UIPDAFriendInactive Show");
			Assert.True(mGame.RunUntil(() => Object.FindObjectsOfType<UIPDAFriendInactiveItem>().Length == 9));
			Assert.Equal(Enumerable.Range(2801, 9).Select(id => id.ToString()), Object.FindObjectsOfType<UIPDAFriendInactiveItem>().Select(item => item.netID).OrderBy(id => id));
			Assert.Equal(5, Object.FindObjectOfType<UIPDAFriendInactiveItem>().transform.parent.GetComponent<UIScrollViewPoolItem>().poolController.dataItemsCount);

			// The four who don't play: two rows of three.
			mGame.Tap("UIPDANewFriends Show");
			Assert.True(mGame.RunUntil(() => Object.FindObjectOfType<UIPDANewFriendsItem>() != null));
			mGame.Tap("UIFBInviteWindow Show");
			UIFBInviteWindow invite = Object.FindObjectOfType<UIFBInviteWindow>();
			Assert.Equal(2, invite.rootItems.childCount);
			Assert.Equal(4, invite.rootItems.GetComponentsInChildren<UIFBInviteWindowItem>().Length);
		}
	}
}
