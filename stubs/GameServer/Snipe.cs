// Stand-in for the game server's network side: the Snipe wire format, a JSON object per message, over TCP with its 4-byte big-endian length in front, over a web socket as one text frame.
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace TunerLifeServer
{
	public static class Snipe
	{
		public static void ServeTcp(Game game, TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			Session session = new Session(delegate(string json)
			{
				byte[] body = Encoding.UTF8.GetBytes(json);
				byte[] head = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
				lock (stream)
				{
					stream.Write(head, 0, 4);
					stream.Write(body, 0, body.Length);
				}
			});

			byte[] length = new byte[4];
			try
			{
				while (true)
				{
					stream.ReadExactly(length, 0, 4);
					byte[] body = new byte[length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3]];
					stream.ReadExactly(body, 0, body.Length);
					game.Handle(session, Encoding.UTF8.GetString(body));
				}
			}
			finally
			{
				game.Disconnect(session);
			}
		}

		public static void ServeWebSocket(Game game, TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			string key = null;
			foreach (string line in Http.ReadHead(stream).Split("\r\n"))
			{
				if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
					key = line.Substring(18).Trim();
			}
			string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));

			WebSocket socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
			Session session = new Session(delegate(string json)
			{
				lock (socket)
					socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
			});

			byte[] buffer = new byte[8192];
			try
			{
				while (true)
				{
					MemoryStream message = new MemoryStream();
					WebSocketReceiveResult result;
					do
					{
						result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
						if (result.MessageType == WebSocketMessageType.Close)
							return;
						message.Write(buffer, 0, result.Count);
					}
					while (!result.EndOfMessage);
					game.Handle(session, Encoding.UTF8.GetString(message.ToArray()));
				}
			}
			finally
			{
				game.Disconnect(session);
			}
		}
	}
}
