using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace CyroNor.Snipe
{
	/// <summary>
	/// The game server's client. A message is a JSON object; over TCP it goes with its UTF-8 length
	/// as 4 big-endian bytes in front, over a web socket as one text frame. Each connection has its
	/// own thread: it connects, raises ConnectionSucceeded or ConnectionFailed, then reads and raises
	/// DataReceived for every message and ConnectionLost when the connection breaks.
	/// </summary>
	public class SnipeClient
	{
		public delegate void SnipeServerEventHandler(DataEventArgs e);

		public event SnipeServerEventHandler ConnectionSucceeded;
		public event SnipeServerEventHandler ConnectionFailed;
		public event SnipeServerEventHandler ConnectionLost;
		public event SnipeServerEventHandler DataReceived;

		private readonly object mLock = new object();
		private TcpClient mTcp;
		private NetworkStream mStream;
		private ClientWebSocket mWebSocket;
		private volatile bool mConnected;
		// Counts connection attempts; a thread whose attempt is no longer the current one stays silent.
		private volatile int mAttempt;

		public void Connect(string host, int port)
		{
			TcpClient tcp = new TcpClient();
			Start(tcp, null, delegate
			{
				tcp.Connect(host, port);
			}, delegate
			{
				NetworkStream stream = tcp.GetStream();
				byte[] head = new byte[4];
				stream.ReadExactly(head, 0, 4);
				byte[] body = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
				stream.ReadExactly(body, 0, body.Length);
				return Encoding.UTF8.GetString(body);
			});
		}

		public void ConnectWebSocket(string host, int port)
		{
			ClientWebSocket ws = new ClientWebSocket();
			byte[] buffer = new byte[8192];
			Start(null, ws, delegate
			{
				ws.ConnectAsync(new Uri("ws://" + host + ":" + port + "/"), CancellationToken.None).GetAwaiter().GetResult();
			}, delegate
			{
				MemoryStream message = new MemoryStream();
				WebSocketReceiveResult result;
				do
				{
					result = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
					if (result.MessageType == WebSocketMessageType.Close)
						throw new IOException("closed by the server");
					message.Write(buffer, 0, result.Count);
				}
				while (!result.EndOfMessage);
				return Encoding.UTF8.GetString(message.ToArray());
			});
		}

		public void SendRequest(string cmd)
		{
			SendRequest(cmd, null);
		}

		/// <summary>
		/// Sends args (left as they are) with "type" set to cmd; an argument of its own named "type" (the
		/// period of premium.buy, the kind of gamble.roll) goes as "_type". Dropped when not connected.
		/// </summary>
		public void SendRequest(string cmd, ExpandoObject args)
		{
			ExpandoObject message = new ExpandoObject();
			if (args != null)
			{
				foreach (string name in args.GetDynamicMemberNames())
				{
					message[name == "type" ? "_type" : name] = args[name];
				}
			}
			message["type"] = cmd;
			byte[] json = Encoding.UTF8.GetBytes(message.ToJSONString());

			lock (mLock)
			{
				if (!mConnected)
				{
					Debug.LogWarning("[SnipeClient] Not connected, request dropped: " + cmd);
					return;
				}

				try
				{
					if (mWebSocket != null)
					{
						mWebSocket.SendAsync(new ArraySegment<byte>(json), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
					}
					else
					{
						byte[] head = { (byte)(json.Length >> 24), (byte)(json.Length >> 16), (byte)(json.Length >> 8), (byte)json.Length };
						mStream.Write(head, 0, 4);
						mStream.Write(json, 0, json.Length);
					}
				}
				catch (Exception e)
				{
					// The reader thread then fails too and reports the lost connection.
					Debug.LogWarning("[SnipeClient] Send failed: " + e.Message);
					CloseSockets();
				}
			}
		}

		/// <summary>Closes the connection (or the attempt) without raising any event.</summary>
		public void Disconnect()
		{
			lock (mLock)
			{
				mAttempt++;
				mConnected = false;
				CloseSockets();
			}
		}

		public bool Connected
		{
			get { return mConnected; }
		}

		public bool ConnectedViaWebSocket
		{
			get { return mConnected && mWebSocket != null; }
		}

		private void Start(TcpClient tcp, ClientWebSocket ws, Action connect, Func<string> read)
		{
			int attempt;
			lock (mLock)
			{
				// A new attempt replaces whatever was there, e.g. the socket attempt when the web socket
				// fallback starts.
				attempt = ++mAttempt;
				mConnected = false;
				CloseSockets();
				mTcp = tcp;
				mWebSocket = ws;
			}

			Thread thread = new Thread(delegate()
			{
				try
				{
					connect();
				}
				catch (Exception e)
				{
					End(attempt, e);
					return;
				}

				lock (mLock)
				{
					if (attempt != mAttempt)
						return;
					mStream = tcp != null ? tcp.GetStream() : null;
					mConnected = true;
				}
				Raise(ConnectionSucceeded, null);

				while (true)
				{
					string json;
					try
					{
						json = read();
					}
					catch (Exception e)
					{
						End(attempt, e);
						return;
					}

					ExpandoObject data = ExpandoObject.FromJSONString(json);
					if (attempt != mAttempt)
						return;
					if (data == null)
						Debug.LogWarning("[SnipeClient] Not a JSON object: " + json);
					else
						Raise(DataReceived, data);
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private void End(int attempt, Exception e)
		{
			bool was_connected;
			lock (mLock)
			{
				if (attempt != mAttempt)
					return;
				mAttempt++;
				was_connected = mConnected;
				mConnected = false;
				CloseSockets();
			}

			Debug.Log("[SnipeClient] " + (was_connected ? "Connection lost: " : "Connection failed: ") + e.Message);
			Raise(was_connected ? ConnectionLost : ConnectionFailed, null);
		}

		private void Raise(SnipeServerEventHandler handler, ExpandoObject data)
		{
			if (handler == null)
				return;
			try
			{
				handler(new DataEventArgs(data));
			}
			catch (Exception e)
			{
				// A handler's error must not end the reader thread (nor the process).
				Debug.LogError("[SnipeClient] Event handler failed: " + e);
			}
		}

		private void CloseSockets()
		{
			if (mTcp != null)
				mTcp.Close();
			if (mWebSocket != null)
				mWebSocket.Abort();
		}
	}
}
