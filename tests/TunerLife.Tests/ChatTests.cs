/*
 * Runs the game client and a second player on the same server, and checks two things: chat lines
 * from both players show in the chat window in the order they were sent, and after a moderator
 * mutes the client its next line is refused while the moderator can still speak. RawPlayer opens
 * two ServerCommunicator connections. It registers and logs in on the common one, then logs in on
 * the chat one with the id taken from the first login reply. Messages from both connections go
 * into one queue per message type, and Next blocks until a message of the asked type arrives. Args
 * builds an ExpandoObject from alternating name and value arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using CyroNor;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class ChatTests
	{
		/// <summary>
		/// Milliseconds allowed for each connection or reply wait before the test fails.
		/// </summary>
		private const int WAIT = 5000;

		[Fact]
		public void TwoPlayersSeeBothPlayersLinesInOrderAndAModeratorsMuteRefusesTheOthersNextLine()
		{
			// The game's own player, who shows in the chat rows as "Anna Smirnova".
			using (TestGame game = new TestGame("1002;Anna;Smirnova;female"))
			{
				game.Play();
				RawPlayer moderator = new RawPlayer(game.Server, "1001", "Ivan", "Petrov");
				game.Tap("SceneSet Chat");
				UIChat chat = UnityEngine.Object.FindObjectOfType<UIChat>();
				// Waits for the chat window to open on its first channel before anything is said.
				Assert.True(game.RunUntil(() => chat.labelChannel.text == "Street"));
				Assert.Equal("Street, Garage talk, Trade", chat.labelChannels.text);
				moderator.Chat("chat.setChannel", Args("id", 0));
				// Only a moderator mutes: this player's try leaves the moderator's lines coming.
				Request.ChatMute("1001", "AN", "");

				// The client says "one" and "three" by tapping, and the moderator says the other
				// two. Waiting for the moderator's chat.add echo after each line means the next
				// line is only sent once the previous one has gone round.
				foreach (string line in new[] { "one", "two", "three", "four" })
				{
					if (line == "one" || line == "three")
						game.Tap("UIChat Say " + line);
					else
						moderator.Chat("chat.say", Args("text", line));
					Assert.Equal(line, moderator.Next("chat.add")["text"]);
				}
				// If the wait times out, the current rows become the failure message.
				Assert.True(game.RunUntil(() => Rows() == "Anna Smirnova: one|Ivan Petrov: two|Anna Smirnova: three|Ivan Petrov: four"), Rows());

				// The mute goes over the common connection and names the client by its id "1002",
				// and the client shows the given text in labelMuted.
				moderator.Common("chat.mute", Args("name", "1002", "networktype", "AN", "msg", "Flooding"));
				Assert.True(game.RunUntil(() => chat.labelMuted.text == "Flooding"));
				// Clearing the label means the next wait only passes on a fresh refusal of "five",
				// not on the earlier mute notice.
				chat.labelMuted.text = string.Empty;
				game.Tap("UIChat Say five");
				Assert.True(game.RunUntil(() => chat.labelMuted.text == "Flooding"));
				moderator.Chat("chat.say", Args("text", "six"));
				Assert.Equal("six", moderator.Next("chat.add")["text"]);
				// The rows go from "four" straight to "six", so "five" never reached the channel.
				Assert.True(game.RunUntil(() => Rows().EndsWith("four|Ivan Petrov: six")), Rows());
				moderator.Disconnect();
			}
		}

		/// <summary>The chat window's rows as `name: text`, in order.</summary>
		private static string Rows()
		{
			// Each row reads as name label, ": ", message label, and rows are joined with "|". An
			// empty window gives "".
			return string.Join("|", UnityEngine.Object.FindObjectsOfType<UIChatMessageItem>().Select(r => r.labelName.text + ": " + r.labelMessage.text));
		}

		private static ExpandoObject Args(params object[] pairs)
		{
			ExpandoObject args = new ExpandoObject();
			// Reads pairs two at a time, name then value. For example Args("id", 0) gives one
			// member id = 0. An odd count fails on reading pairs[i + 1].
			for (int i = 0; i < pairs.Length; i += 2)
				args[(string)pairs[i]] = pairs[i + 1];
			return args;
		}

		/// <summary>A second player as the game's connection classes make one: registered and logged in on the common connection, then by id on the chat connection.</summary>
		private sealed class RawPlayer
		{
			private readonly ServerCommunicator mCommon;
			private readonly ServerCommunicator mChat;
			/// <summary>
			/// Filled by the DataReceived handlers of both connections, so messages of the same
			/// type queue in arrival order whichever connection they came on.
			/// </summary>
			private readonly ConcurrentDictionary<string, BlockingCollection<ExpandoObject>> mMessages = new ConcurrentDictionary<string, BlockingCollection<ExpandoObject>>();

			public RawPlayer(TunerLifeServer.Game game, string network_id, string first_name, string last_name)
			{
				mCommon = Connect(game);
				// The account name is "AN" plus the network id, for example "AN1001".
				Common("user.register", Args("name", "AN" + network_id, "password", "secret", "networktype", "AN", "networkid", network_id));
				mCommon.Login(Args("name", "AN" + network_id, "password", "secret", "info", Args("id", network_id, "networktype", "AN", "first_name", first_name, "last_name", last_name)));
				ExpandoObject login = Next("user.login");
				mChat = Connect(game);
				// Chat login uses the numeric id from the common login's reply, as a string, with
				// the same password.
				mChat.Login(Args("id", login["id"].ToString(), "password", "secret"));
				// Waiting for the second user.login reply means the constructor returns only once
				// both connections are logged in.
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

			public void Disconnect()
			{
				mChat.Disconnect();
				mCommon.Disconnect();
			}

			/// <summary>The next message of this type from either connection.</summary>
			public ExpandoObject Next(string type)
			{
				ExpandoObject message;
				// Messages of other types stay queued for their own later Next calls.
				if (!Messages(type).TryTake(out message, WAIT))
					throw new TimeoutException("no " + type);
				return message;
			}

			private BlockingCollection<ExpandoObject> Messages(string type)
			{
				// Either the reader or a handler may ask first, so a message that arrives before
				// Next asks for it is still kept.
				return mMessages.GetOrAdd(type, delegate { return new BlockingCollection<ExpandoObject>(); });
			}

			private ServerCommunicator Connect(TunerLifeServer.Game game)
			{
				ServerCommunicator communicator = new ServerCommunicator();
				ManualResetEvent connected = new ManualResetEvent(false);
				// Handlers are attached before Connect so that the success signal cannot be
				// missed.
				communicator.ConnectionSucceeded += delegate { connected.Set(); };
				communicator.DataReceived += delegate(object sender, DataEventArgs e) { Messages((string)e.Data["type"]).Add(e.Data); };
				communicator.Init("127.0.0.1", game.TcpPort);
				communicator.Connect();
				// Fails the test if the connection is not made within WAIT.
				Assert.True(connected.WaitOne(WAIT));
				return communicator;
			}
		}
	}
}
