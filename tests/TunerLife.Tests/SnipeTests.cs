/*
 * Tests the client network classes against a server that the test plays itself on loopback. The
 * TCP tests accept the client's socket from a TcpListener on a free port and exchange frames
 * through ReadTcp and WriteTcp, each frame a 4-byte big-endian length followed by UTF-8 JSON. The
 * web socket test answers through an HttpListener instead. Client events arrive on other threads,
 * so each test turns them into ManualResetEvent signals or Interlocked counts and waits at most
 * WAIT for them. Connect comes before Accept, and the accepted socket is the client's connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyroNor;
using CyroNor.Snipe;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using Xunit;

namespace TunerLife.Tests
{
	public class SnipeTests
	{
		/// <summary>
		/// Milliseconds, used for every wait and as the receive timeout of accepted sockets, so a
		/// missing message fails the test instead of hanging it.
		/// </summary>
		private const int WAIT = 5000;

		[Fact]
		public void ServerLoginSendsNameMD5PasswordAndPlatformAndOkRaisesLoginSucceeded()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			TcpListener listener = Listen();
			MainApp.userProfile = new SocialUserProfile("1001", null);
			ServerParameters parameters = new ServerParameters();
			parameters.Host = "127.0.0.1";
			parameters.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			parameters.Locale = "en";
			Server server = new Server(parameters);
			ManualResetEvent connected = new ManualResetEvent(false);
			ManualResetEvent logged_in = new ManualResetEvent(false);
			server.ConnectionSucceeded += delegate { connected.Set(); };
			server.LoginSucceeded += delegate { logged_in.Set(); };

			server.Connect();
			using (TcpClient peer = Accept(listener))
			{
				Assert.True(connected.WaitOne(WAIT));
				// Login is only called once ConnectionSucceeded has fired.
				server.Login("VK1001", "secret", "1001");

				ExpandoObject request = ReadTcp(peer);
				Assert.Equal("user.login", request["type"]);
				Assert.Equal("VK1001", request["name"]);
				// The password goes out as the lowercase hex MD5 of its ASCII bytes, 32 characters
				// long, not as given.
				Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes("secret"))), request["password"]);
				Assert.Equal(Platforms.Current, request["platform"]);

				// LoginSucceeded and LoggedIn are checked only after this ok reply.
				WriteTcp(peer, "{\"type\":\"user.login\",\"errorCode\":\"ok\",\"id\":1001,\"name\":\"VK1001\"}");
				Assert.True(logged_in.WaitOne(WAIT));
				Assert.True(server.LoggedIn);
				server.Disconnect();
			}
			listener.Stop();
		}

		[Fact]
		public void ClosedPortRaisesConnectionFailed()
		{
			// Binding a free port and stopping again leaves a port with no listener, so the
			// connect is refused.
			TcpListener listener = Listen();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			SnipeClient client = new SnipeClient();
			int failed = 0, succeeded = 0;
			ManualResetEvent done = new ManualResetEvent(false);
			// The counts use Interlocked because the handlers may run on another thread.
			client.ConnectionFailed += delegate { Interlocked.Increment(ref failed); done.Set(); };
			client.ConnectionSucceeded += delegate { Interlocked.Increment(ref succeeded); done.Set(); };

			client.Connect("127.0.0.1", port);

			Assert.True(done.WaitOne(WAIT));
			Assert.Equal(1, failed);
			Assert.Equal(0, succeeded);
			Assert.False(client.Connected);
		}

		[Fact]
		public void DroppedConnectionRaisesConnectionLostOnce()
		{
			TcpListener listener = Listen();
			SnipeClient client = new SnipeClient();
			int lost = 0, failed = 0;
			ManualResetEvent connected = new ManualResetEvent(false);
			ManualResetEvent dropped = new ManualResetEvent(false);
			client.ConnectionSucceeded += delegate { connected.Set(); };
			client.ConnectionLost += delegate { Interlocked.Increment(ref lost); dropped.Set(); };
			client.ConnectionFailed += delegate { Interlocked.Increment(ref failed); };

			client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			// Accepting and closing at once drops the connection from the server side right after
			// it opens.
			Accept(listener).Close();

			Assert.True(connected.WaitOne(WAIT));
			Assert.True(dropped.WaitOne(WAIT));
			// The pause gives a second ConnectionLost or a late ConnectionFailed time to arrive
			// before the counts are checked.
			Thread.Sleep(100);
			Assert.Equal(1, lost);
			Assert.Equal(0, failed);
			Assert.False(client.Connected);
			listener.Stop();
		}

		[Fact]
		public void LagFromTheEchoedClientTimeIsNotNegative()
		{
			TcpListener listener = Listen();
			ServerCommunicator communicator = new ServerCommunicator();
			communicator.Init("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			// With MesureLag set, the requests carry a _clientTime field that the server echoes
			// back.
			communicator.MesureLag = true;
			ManualResetEvent connected = new ManualResetEvent(false);
			ManualResetEvent login_reply = new ManualResetEvent(false);
			ManualResetEvent ping_reply = new ManualResetEvent(false);
			communicator.ConnectionSucceeded += delegate { connected.Set(); };
			// Replies are told apart by type, so the login reply and the ping reply each release
			// only their own wait.
			communicator.DataReceived += delegate(object sender, DataEventArgs e)
			{
				(e.Data["type"] as string == "user.login" ? login_reply : ping_reply).Set();
			};

			communicator.Connect();
			using (TcpClient peer = Accept(listener))
			{
				Assert.True(connected.WaitOne(WAIT));
				communicator.Login(new ExpandoObject());
				Assert.Equal("user.login", ReadTcp(peer)["type"]);
				WriteTcp(peer, "{\"type\":\"user.login\",\"errorCode\":\"ok\"}");
				Assert.True(login_reply.WaitOne(WAIT));

				communicator.Request("user.ping", new ExpandoObject());
				ExpandoObject ping = ReadTcp(peer);
				Assert.True(ping.HasMember("_clientTime"));
				// The echoed _clientTime goes back unchanged, Lag is worked out from it on the
				// reply, and it must not be negative.
				WriteTcp(peer, "{\"type\":\"user.ping\",\"errorCode\":\"ok\",\"_clientTime\":" + ping["_clientTime"] + "}");
				Assert.True(ping_reply.WaitOne(WAIT));
				Assert.True(communicator.Lag >= 0);
				communicator.Disconnect();
			}
			listener.Stop();
		}

		[Fact]
		public void ConnectAgainAfterAFailureHandsOnEachReplyOnce()
		{
			// The first Connect goes to a closed port and fails; then a listener opens on that
			// same port for a second Connect on the same communicator.
			TcpListener free = Listen();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			ServerCommunicator communicator = new ServerCommunicator();
			communicator.Init("127.0.0.1", port);
			ManualResetEvent failed = new ManualResetEvent(false);
			ManualResetEvent pinged = new ManualResetEvent(false);
			List<string> replies = new List<string>();
			communicator.ConnectionFailed += delegate { failed.Set(); };
			communicator.DataReceived += delegate(object sender, DataEventArgs e)
			{
				// The lock is needed because DataReceived may run off the test thread while the
				// test reads the list.
				lock (replies)
					replies.Add((string)e.Data["type"]);
				if ((string)e.Data["type"] == "user.ping")
					pinged.Set();
			};
			communicator.Connect();
			Assert.True(failed.WaitOne(WAIT));

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			communicator.Connect();
			using (TcpClient peer = Accept(listener))
			{
				// The login reply is sent without a request, followed by a ping reply.
				WriteTcp(peer, "{\"type\":\"user.login\",\"errorCode\":\"ok\"}");
				WriteTcp(peer, "{\"type\":\"user.ping\",\"errorCode\":\"ok\"}");
				Assert.True(pinged.WaitOne(WAIT));
				// Each type must appear exactly once and in order, so a reply handed on twice
				// after the reconnect shows as a duplicate.
				lock (replies)
					Assert.Equal(new[] { "user.login", "user.ping" }, replies);
				communicator.Disconnect();
			}
			listener.Stop();
		}

		[Fact]
		public void WebSocketCarriesTheLoginExchange()
		{
			// The same free-port step, then an HttpListener on that port takes the web socket
			// upgrade.
			TcpListener free = Listen();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			ServerCommunicator communicator = new ServerCommunicator();
			// The same host and port go to both pairs of Init's arguments.
			communicator.Init("127.0.0.1", port, "127.0.0.1", port);
			ManualResetEvent connected = new ManualResetEvent(false);
			ManualResetEvent login_reply = new ManualResetEvent(false);
			communicator.ConnectionSucceeded += delegate { connected.Set(); };
			communicator.DataReceived += delegate { login_reply.Set(); };

			// As Server connects the chat and race when the common connection went over a web socket.
			communicator.ConnectWebSocket();
			Task<HttpListenerContext> context = http.GetContextAsync();
			Assert.True(context.Wait(WAIT));
			// Passing null accepts with no subprotocol, which completes the handshake that
			// ConnectWebSocket began.
			WebSocket peer = context.Result.AcceptWebSocketAsync(null).Result.WebSocket;
			Assert.True(connected.WaitOne(WAIT));
			Assert.True(communicator.ConnectedViaWebSocket);

			ExpandoObject login = new ExpandoObject();
			login["name"] = "VK1001";
			communicator.Login(login);
			byte[] buffer = new byte[65536];
			Task<WebSocketReceiveResult> received = peer.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
			Assert.True(received.Wait(WAIT));
			// EndOfMessage shows that the login came as one whole message within the 64 KiB
			// buffer.
			Assert.True(received.Result.EndOfMessage);
			ExpandoObject request = ExpandoObject.FromJSONString(Encoding.UTF8.GetString(buffer, 0, received.Result.Count));
			Assert.Equal("user.login", request["type"]);
			Assert.Equal("VK1001", request["name"]);

			byte[] reply = Encoding.UTF8.GetBytes("{\"type\":\"user.login\",\"errorCode\":\"ok\"}");
			peer.SendAsync(new ArraySegment<byte>(reply), WebSocketMessageType.Text, true, CancellationToken.None).Wait(WAIT);
			Assert.True(login_reply.WaitOne(WAIT));
			Assert.True(communicator.LoggedIn);
			communicator.Disconnect();
			http.Stop();
		}

		private static TcpListener Listen()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			return listener;
		}

		/// <summary>
		/// Waits up to WAIT for the client; the receive timeout makes a later ReadTcp throw instead
		/// of blocking when nothing is sent.
		/// </summary>
		private static TcpClient Accept(TcpListener listener)
		{
			Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
			Assert.True(accepted.Wait(WAIT));
			accepted.Result.ReceiveTimeout = WAIT;
			return accepted.Result;
		}

		/// <summary>
		/// Reads one frame: four bytes of big-endian length, then that many bytes of UTF-8 JSON.
		/// For example, head bytes 00 00 01 02 give 256 + 2 = 258. ReadExactly throws if the stream
		/// ends first.
		/// </summary>
		private static ExpandoObject ReadTcp(TcpClient peer)
		{
			byte[] head = new byte[4];
			peer.GetStream().ReadExactly(head, 0, 4);
			byte[] body = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
			peer.GetStream().ReadExactly(body, 0, body.Length);
			return ExpandoObject.FromJSONString(Encoding.UTF8.GetString(body));
		}

		private static void WriteTcp(TcpClient peer, string json)
		{
			byte[] body = Encoding.UTF8.GetBytes(json);
			// Uses the same framing: a 300-byte body gives the head 00 00 01 2C, and each cast
			// keeps the low eight bits of the shifted length.
			byte[] head = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
			peer.GetStream().Write(head, 0, 4);
			peer.GetStream().Write(body, 0, body.Length);
		}
	}
}
