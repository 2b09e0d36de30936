/*
 * Runs the client Server class against the stub game server started from the data folder. In the
 * first test, a first login fails with userNotFound; the failure handler registers the player,
 * which ends in a successful login, and then user.info and shop.get are checked. In the second
 * test, a player is registered and then logs in again on a new connection with another password,
 * which is refused with wrongPassword. The static helpers connect, queue replies, wait for a typed
 * reply and find the data folder.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class GameServerTests
	{
		private const int WAIT = 5000;

		[Fact]
		public void FirstLoginRegistersThenUserInfoGivesOwnStateAndShopGetGivesGroupsAndItems()
		{
			// A fresh server for each test, serving the stub data.
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, DataFolder());
			MainApp.userProfile = new SocialUserProfile("2001", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));
			// Registration and login both use this one password, derived from the id "2001".
			string password = UILogin.GeneratePassword("2001");
			Server server = Connect(game);
			BlockingCollection<ExpandoObject> replies = Collect(server);
			string login_error = null;
			ManualResetEvent logged_in = new ManualResetEvent(false);
			// Registration happens inside the failure handler, and the test then sees
			// LoginSucceeded fire for the new account.
			server.LoginFailed += delegate(DataEventArgs e)
			{
				login_error = (string)e.Data["errorCode"];
				// As MainApp.OnLoginFailed does for an unknown player.
				if (login_error == "userNotFound")
					server.RegisterUser("AN2001", password, true, "2001");
			};
			server.LoginSucceeded += delegate { logged_in.Set(); };

			// As MainApp.Login: the network's name with the player's network id.
			server.LoginMD5("$AN$", password, "2001");

			Assert.True(logged_in.WaitOne(WAIT));
			Assert.Equal("userNotFound", login_error);
			Assert.True(server.Pers.JustRegistered);
			Assert.Equal("AN2001", server.MyLoginName);

			// Update asks for user.info, and its reply is read from the queue.
			server.Pers.Update();
			ExpandoObject info = Next(replies, "user.info");
			Assert.Equal("AN2001", info["name"]);
			Assert.Equal("2001", info["networkid"]);
			// The first car in the list is the current one, matched by id and by name.
			ExpandoObject car = (ExpandoObject)((ArrayList)info["cars"])[0];
			Assert.Equal(car["id"], info["currentCarID"]);
			Assert.Equal(car["name"], info["carName"]);
			Assert.IsType<float>(info["carPower"]);
			Assert.Equal("AN2001", server.Pers.Info["name"]);
			Assert.True(server.Pers.HasCar);

			// Without arguments the reply lists the groups. Each group is then fetched from offset
			// 0, and SetData adds its items to the shop's lists.
			server.Request("shop.get");
			DC_ShopData shop = new DC_ShopData();
			shop.SetData(Next(replies, "shop.get"));
			Assert.Contains(shop.groups, g => g.name == ShopGroups.VINYLS);
			// Loops over a copy of the groups, so the SetData calls inside the loop never
			// enumerate the live list.
			foreach (DC_ShopGroup group in shop.groups.ToArray())
			{
				ExpandoObject args = new ExpandoObject();
				args["offset"] = 0;
				args["groupID"] = group.id;
				server.Request("shop.get", args);
				ExpandoObject items = Next(replies, "shop.get");
				Assert.NotEmpty((ArrayList)items["shopItems"]);
				shop.SetData(items);
			}
			// The shop has to sell the player's car model and parts for it.
			Assert.Contains(shop.cars, c => c.id == (int)car["itemid"]);
			Assert.Contains(shop.parts, p => p.attrs.carID == (int)car["modelID"]);
			Assert.NotEmpty(shop.gadgets);
			Assert.NotEmpty(shop.vinyls);
			server.Disconnect();
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, DataFolder());
			MainApp.userProfile = new SocialUserProfile("2002", new SocialNetworkType(SocialNetworkType.UNITY_SOCIAL_API));
			Server server = Connect(game);
			ManualResetEvent logged_in = new ManualResetEvent(false);
			server.LoginSucceeded += delegate { logged_in.Set(); };
			server.RegisterUser("AN2002", UILogin.GeneratePassword("2002"), false, "2002");
			Assert.True(logged_in.WaitOne(WAIT));
			server.Disconnect();

			// A new connection with new handlers, so the earlier LoginSucceeded handler plays no
			// part here.
			server = Connect(game);
			string login_error = null;
			ManualResetEvent failed = new ManualResetEvent(false);
			server.LoginFailed += delegate(DataEventArgs e) { login_error = (string)e.Data["errorCode"]; failed.Set(); };
			// A password derived from "another", which differs from the one registered for "2002".
			server.LoginMD5("$AN$", UILogin.GeneratePassword("another"), "2002");

			Assert.True(failed.WaitOne(WAIT));
			Assert.Equal("wrongPassword", login_error);
			Assert.False(server.LoggedIn);
			server.Disconnect();
		}

		/// <summary>
		/// Fails the test if the connection is not made within WAIT.
		/// </summary>
		internal static Server Connect(TunerLifeServer.Game game)
		{
			ServerParameters parameters = new ServerParameters();
			parameters.Host = "127.0.0.1";
			parameters.Port = game.TcpPort;
			parameters.Locale = "en";
			parameters.NetworkType = SocialNetworkType.UNITY_SOCIAL_API;
			Server server = new Server(parameters);
			ManualResetEvent connected = new ManualResetEvent(false);
			server.ConnectionSucceeded += delegate { connected.Set(); };
			server.Connect();
			Assert.True(connected.WaitOne(WAIT));
			return server;
		}

		internal static BlockingCollection<ExpandoObject> Collect(Server server)
		{
			BlockingCollection<ExpandoObject> replies = new BlockingCollection<ExpandoObject>();
			// Every reply from this server is queued, whatever its type.
			server.DataReceived += delegate(DataEventArgs e) { replies.Add(e.Data); };
			return replies;
		}

		/// <summary>The next reply of this type; the chat connection's replies come in between.</summary>
		internal static ExpandoObject Next(BlockingCollection<ExpandoObject> replies, string type)
		{
			ExpandoObject reply;
			// Replies of other types are taken and dropped. Each TryTake waits up to WAIT, so the
			// overall wait can be longer while other replies keep arriving.
			while (replies.TryTake(out reply, WAIT))
			{
				if ((string)reply["type"] == type)
				{
					// The wanted reply also has to report errorCode "ok".
					Assert.Equal("ok", reply["errorCode"]);
					return reply;
				}
			}
			throw new TimeoutException("no " + type + " reply");
		}

		internal static string DataFolder()
		{
			// Walks up from the test's base directory until stubs/GameServer/data exists, and
			// throws once the root has been passed.
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string data = Path.Combine(dir.FullName, "stubs", "GameServer", "data");
				if (Directory.Exists(data))
					return data;
			}
			throw new DirectoryNotFoundException("stubs/GameServer/data");
		}
	}
}
