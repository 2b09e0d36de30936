// Stand-in for the game's servers: the game server (Snipe protocol, common, chat and race connections) and the web hosts (config, server list, locale, version file, images, uploads).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TunerLifeServer
{
	public static class Program
	{
		private const string USAGE = "usage: GameServer [--http PORT] [--tcp PORT] [--ws PORT] [--data DIR] [--day SECONDS]";

		public static int Main(string[] args)
		{
			int http = 8080, tcp = 8001, ws = 8002;
			string data = "stubs/GameServer/data";
			double day = 86400;
			for (int i = 0; i < args.Length; i += 2)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (value == null ? null : args[i])
				{
					case "--http": http = int.Parse(value); break;
					case "--tcp": tcp = int.Parse(value); break;
					case "--ws": ws = int.Parse(value); break;
					case "--data": data = value; break;
					case "--day": day = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
					default: Console.Error.WriteLine(USAGE); return 2;
				}
			}

			Game game = Start(http, tcp, ws, data);
			game.DaySeconds = day;
			Console.WriteLine("GameServer listening on 127.0.0.1: http " + game.HttpPort + ", tcp " + game.TcpPort + ", ws " + game.WsPort + ", data " + data);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>
		/// Opens the three ports on 127.0.0.1 (0 takes a free one) and serves them on background threads;
		/// the game's HttpPort, TcpPort and WsPort tell where.
		/// </summary>
		public static Game Start(int http_port, int tcp_port, int ws_port, string data_dir)
		{
			Game game = new Game(data_dir);
			TcpListener http = Listen(http_port, out game.HttpPort);
			TcpListener tcp = Listen(tcp_port, out game.TcpPort);
			TcpListener ws = Listen(ws_port, out game.WsPort);

			Http web = new Http(game, data_dir);
			Serve(http, web.Serve);
			Serve(tcp, delegate(TcpClient client) { Snipe.ServeTcp(game, client); });
			Serve(ws, delegate(TcpClient client) { Snipe.ServeWebSocket(game, client); });
			return game;
		}

		private static TcpListener Listen(int port, out int bound)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			bound = ((IPEndPoint)listener.LocalEndpoint).Port;
			return listener;
		}

		/// <summary>Accepts connections for ever, each one served on its own thread.</summary>
		private static void Serve(TcpListener listener, Action<TcpClient> serve)
		{
			Run(delegate
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					Run(delegate
					{
						using (client)
						{
							try
							{
								serve(client);
							}
							catch (Exception e)
							{
								// A peer that goes away mid-message ends only its own connection.
								if (!(e is System.IO.IOException || e is SocketException || e is System.Net.WebSockets.WebSocketException))
									Console.WriteLine("connection error: " + e);
							}
						}
					});
				}
			});
		}

		private static void Run(ThreadStart work)
		{
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}
	}
}
