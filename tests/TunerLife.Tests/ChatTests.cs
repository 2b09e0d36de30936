using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using CyroNor;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class ChatTests
	{
		private const int WAIT = 5000;

		[Fact]
		public void ScratchServer()
		{
			TunerLifeServer.Game game = TunerLifeServer.Program.Start(0, 0, 0, GameServerTests.DataFolder());
			RawPlayer mod = new RawPlayer(game, "1001", "Ivan", "Petrov");
			RawPlayer other = new RawPlayer(game, "1002", "Anna", "Smirnova");
			Assert.Equal(3, ((ArrayList)mod.Chat("chat.getChannels", null)["channels"]).Count);
			mod.Chat("chat.setChannel", Args("id", 0));
			other.Chat("chat.setChannel", Args("id", 0));
			mod.Chat("chat.say", Args("text", "one"));
			other.Chat("chat.say", Args("text", "two"));
			Assert.Equal("one", mod.Next("chat.add")["text"]);
			Assert.Equal("two", mod.Next("chat.add")["text"]);
			Assert.Equal("one", other.Next("chat.add")["text"]);
			Assert.Equal("two", other.Next("chat.add")["text"]);
			ExpandoObject info = mod.Chat("chat.getNetworkInfo", Args("id", "1002", "networktype", "AN"));
			Assert.Equal("Anna", ((ExpandoObject)info["networkInfo"])["first_name"]);
			Assert.Equal("notModerator", other.Common("chat.mute", Args("name", "1001", "networktype", "AN", "msg", ""))["errorCode"]);
			mod.Common("chat.mute", Args("name", "1002", "networktype", "AN", "msg", ""));
			Assert.Equal("Muted by a moderator for flooding.", other.Next("chat.muted")["msg"]);
			Assert.Equal("userMuted", other.Chat("chat.say", Args("text", "three"))["errorCode"]);
			ArrayList messages = (ArrayList)mod.Chat("chat.setChannel", Args("id", 0))["messages"];
			Assert.Equal(2, messages.Count);
		}

		private static ExpandoObject Args(params object[] pairs)
		{
			ExpandoObject args = new ExpandoObject();
			for (int i = 0; i < pairs.Length; i += 2)
				args[(string)pairs[i]] = pairs[i + 1];
			return args;
		}

		/// <summary>A second player as the game's connection classes make one: registered and logged in on the common connection, then by id on the chat connection.</summary>
		private sealed class RawPlayer
		{
			private readonly ServerCommunicator mCommon;
			private readonly ServerCommunicator mChat;
			private readonly ConcurrentDictionary<string, BlockingCollection<ExpandoObject>> mMessages = new ConcurrentDictionary<string, BlockingCollection<ExpandoObject>>();

			public RawPlayer(TunerLifeServer.Game game, string network_id, string first_name, string last_name)
			{
				mCommon = Connect(game);
				Common("user.register", Args("name", "AN" + network_id, "password", "secret", "networktype", "AN", "networkid", network_id));
				mCommon.Login(Args("name", "AN" + network_id, "password", "secret", "info", Args("id", network_id, "networktype", "AN", "first_name", first_name, "last_name", last_name)));
				ExpandoObject login = Next("user.login");
				mChat = Connect(game);
				mChat.Login(Args("id", login["id"].ToString(), "password", "secret"));
				Next("user.login");
			}

			public ExpandoObject Common(string type, ExpandoObject args)
			{
				mCommon.Request(type, args);
				return Next(type);
			}

			public ExpandoObject Chat(string type, ExpandoObject args)
			{
				mChat.Request(type, args);
				return Next(type);
			}

			/// <summary>The next message of this type from either connection.</summary>
			public ExpandoObject Next(string type)
			{
				ExpandoObject message;
				if (!Messages(type).TryTake(out message, WAIT))
					throw new TimeoutException("no " + type);
				return message;
			}

			private BlockingCollection<ExpandoObject> Messages(string type)
			{
				return mMessages.GetOrAdd(type, delegate { return new BlockingCollection<ExpandoObject>(); });
			}

			private ServerCommunicator Connect(TunerLifeServer.Game game)
			{
				ServerCommunicator communicator = new ServerCommunicator();
				ManualResetEvent connected = new ManualResetEvent(false);
				communicator.ConnectionSucceeded += delegate { connected.Set(); };
				communicator.DataReceived += delegate(object sender, DataEventArgs e) { Messages((string)e.Data["type"]).Add(e.Data); };
				communicator.Init("127.0.0.1", game.TcpPort);
				communicator.Connect();
				Assert.True(connected.WaitOne(WAIT));
				return communicator;
			}
		}
	}
}
