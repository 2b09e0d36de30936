/*
 * Tests the game's own plumbing. The event dispatcher must reach scripts on inactive objects but
 * not destroyed ones, and the server event queue must take events from several threads and hand
 * each one over once, in each thread's order. Also checked: the text, locale, transliteration and
 * path helpers, and a chat channel request over a real TCP socket. Messages on that socket are
 * framed by a 4-byte big-endian length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using CyroNor.Utils;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class OwnClassesTests
	{
		public OwnClassesTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void EventsReachHiddenWindowsButNotDestroyedScripts()
		{
			// The fader script sits on its own panel, which it switches off once faded out;
			// FaderShow must still reach it to switch the panel back on.
			GameObject faderObject = new GameObject("Fader");
			faderObject.AddComponent<TweenAlpha>();
			UIFaderClose fader = faderObject.AddComponent<UIFaderClose>();
			fader.panel = faderObject.AddComponent<UIPanel>();
			fader.sprite = faderObject.AddComponent<UISprite>();
			CheckCom log = new GameObject("Log").AddComponent<CheckCom>();
			// One frame lets both scripts start and subscribe before the fader's object is
			// switched off.
			EngineLoop.RunFrame();
			faderObject.SetActive(false);

			GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
			GameEventDispatcher.GameEvent(ClientEvent.ComAdd, "user.info");
			// Destroy takes effect at the end of the frame, which is why a frame runs before the
			// second ComAdd.
			Object.Destroy(log.gameObject);
			EngineLoop.RunFrame();
			GameEventDispatcher.GameEvent(ClientEvent.ComAdd, "shop.buy");

			Assert.True(faderObject.activeSelf);
			// Only the first command is logged, each one ending in a newline.
			Assert.Equal("user.info\n", log.addComs);
		}

		[Fact]
		public void ServerEventsRaisedOnSeveralThreadsAtOnceAreEachHandledOnceInEachThreadsOrder()
		{
			// As SnipeClient raises each connection's events on its own reader thread while Update drains the queue.
			EventLog queue = new GameObject("Queue").AddComponent<EventLog>();
			// The listener may be called from any thread; its handler runs only when the queue is
			// processed.
			Server.ServerEventHandler listener = queue.Listener();
			List<System.Exception> errors = new List<System.Exception>();
			// Four threads each raise 20 000 events, tagged with the thread index and a sequence
			// number.
			Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
			{
				try
				{
					for (int n = 0; n < 20000; n++)
						listener(new DataEventArgs(new ExpandoObject { ["thread"] = t, ["n"] = n }));
				}
				catch (System.Exception e)
				{
					// Errors are collected under a lock, because assertions must run on the test
					// thread.
					lock (errors)
						errors.Add(e);
				}
			})).ToArray();
			System.Array.ForEach(threads, thread => thread.Start());
			// Draining while the producers still run mixes reads with writes; the last drain
			// collects whatever was left.
			while (threads.Any(thread => thread.IsAlive))
				queue.Drain();
			queue.Drain();

			Assert.Empty(errors);
			// Each thread's list must be exactly 0 to 19 999, so no event is lost, doubled or
			// reordered.
			foreach (List<int> handled in queue.handled)
				Assert.Equal(Enumerable.Range(0, 20000), handled);
		}

		private class EventLog : ServerEventQueueMonoBehaviour
		{
			/// <summary>
			/// One list per thread index, written only inside Drain on the test thread.
			/// </summary>
			public readonly List<int>[] handled = Enumerable.Range(0, 4).Select(t => new List<int>()).ToArray();

			public Server.ServerEventHandler Listener()
			{
				return CreateQueuedListener(e => handled[(int)e.Data["thread"]].Add((int)e.Data["n"]));
			}

			public void Drain()
			{
				ProcessEventQueue();
			}
		}

		[Fact]
		public void FiguresAndPathsAreBuiltForTheLabelsAndImages()
		{
			LocaleManager.SetLocaleData("MONEY_EUR=EUR\nMONEY_RUR=RUR\nSHOP_SPEED_VALUE=%value% km/h\nRACE_FACTOR=1.25");
			// Thousands are grouped with a space.
			Assert.Equal("12 500 EUR", TextUtil.GetEUR(12500));
			// The locale's point reads the same on a device whose culture writes a decimal comma.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// A clone of the invariant culture with a decimal comma; the finally block restores
			// the current culture.
			System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			System.Globalization.CultureInfo.CurrentCulture = comma;
			try
			{
				Assert.Equal(1.25f, LocaleManager.GetFloat("RACE_FACTOR"));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal("240 km/h", TextUtil.GetMaxSpeed(new DC_CarData { maxSpeed = 240 }));
			// Grade 1 of a 1000 rouble part costs the step from 0.2 to 0.3 of its price.
			Assert.Equal("100 RUR", TextUtil.GetPriceUpgrade(new DC_ShopAttrData { priceRU = 1000 }, 1));
			Assert.Equal(3, Global.CalculateUserLevel(300));

			// Cyrillic letters are transliterated, while Latin letters, digits and punctuation
			// pass through.
			Assert.Equal("Shchukin Yozh-2 (Ivan)", Translit.Transliterate("Щукин Ёж-2 (Ivan)"));

			AppConfig.ResourceServerAddress = "http://127.0.0.1:8080";
			// One address is set with a trailing slash and one without; both paths below come out
			// with single slashes.
			AppConfig.UploadServerAddress = "http://127.0.0.1:8080/";
			Assert.Equal("http://127.0.0.1:8080/client/cars/12/side_3.png", AppConfig.GetCarSpritePath(12, "side", 3, false));
			Assert.Equal("http://127.0.0.1:8080/upload/vinyl/12/123456_7_4.png", AppConfig.GetVinylImagePath("123456", 7, 4));
		}

		[Fact]
		public void ChatAsksForTheChannelAndRaisesTheServerEventOnTheReply()
		{
			// Port 0 lets the system pick a free port, which the Server is then given.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Server server = new Server(new ServerParameters { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
			ManualResetEventSlim connected = new ManualResetEventSlim();
			ManualResetEventSlim changed = new ManualResetEventSlim();
			server.ConnectionSucceeded += e => connected.Set();
			server.ChatChannelChanged += e => changed.Set();
			server.Connect();
			using (TcpClient client = listener.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				// Connection is awaited before the channel is set, so the request goes out on a
				// live socket.
				Assert.True(connected.Wait(5000));

				server.Chat.Channel = 2;
				ExpandoObject request = Read(stream);
				// Setting the channel sends chat.setChannel with the channel number as the id.
				Assert.Equal("chat.setChannel", request["type"]);
				Assert.Equal(2, request["id"]);

				byte[] reply = Encoding.UTF8.GetBytes("{\"type\":\"chat.setChannel\",\"errorCode\":\"ok\",\"id\":2}");
				// The length prefix sets only the low byte, which is enough for a reply under 256
				// bytes.
				stream.Write(new byte[] { 0, 0, 0, (byte)reply.Length }, 0, 4);
				stream.Write(reply, 0, reply.Length);
				Assert.True(changed.Wait(5000));
				server.Disconnect();
			}
			listener.Stop();
		}

		/// <summary>
		/// Reads one framed message: a 4-byte big-endian length, then that many bytes of UTF-8
		/// JSON. For example, a head of 0,0,0,60 reads a 60-byte body.
		/// </summary>
		static ExpandoObject Read(NetworkStream stream)
		{
			byte[] head = new byte[4];
			stream.ReadExactly(head, 0, 4);
			byte[] body = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
			stream.ReadExactly(body, 0, body.Length);
			return ExpandoObject.FromJSONString(Encoding.UTF8.GetString(body));
		}
	}
}
