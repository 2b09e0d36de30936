/*
 * Wraps a SnipeClient connection to the game server. Init stores the socket and WebSocket
 * endpoints, and Connect tries a plain socket; if no connection succeeds within ten seconds, a
 * timer switches to the WebSocket endpoint. Client events go into private handlers that keep the
 * connected, logged-in and logging-in flags and the measured lag, and are then raised again as
 * this class's own events. Commands go through Request, which sends only while connected and
 * restarts a 15-second ping timer so that idle, logged-in sessions send user.ping. Reading
 * Connected also detects a silently dropped link and reports it through ConnectionFailed.
 */
using System;
using CyroNor;
using CyroNor.Snipe;
using System.Timers;

namespace CyroNor.TunerLife.Net
{
	public class ServerCommunicator
	{
		public delegate void ServerCommunicatorEventHandler(object sender, DataEventArgs data);

		public event ServerCommunicatorEventHandler ConnectionSucceeded;
		public event ServerCommunicatorEventHandler ConnectionFailed;
		public event ServerCommunicatorEventHandler DataReceived;

		/// <summary>
		/// Key added to request args to carry the send time. OnServerData turns it into Lag when a
		/// message comes back carrying it.
		/// </summary>
		private const string CLIENT_TIME_KEY = "_clientTime";
		
		private string mServerAddress;
		private int mServerPort;
		private string mWebSocketServerAddress;
		private int mWebSocketServerPort;
		
		private SnipeClient mClient;
		private bool mConnected;
		/// <summary>
		/// mLoggedIn is set only by a user.login reply whose errorCode is "ok". mLogining blocks a
		/// second Login until that reply or a disconnection.
		/// </summary>
		private bool mLoggedIn;
		private bool mLogining;
		
		private Timer mConnectTimer;

		private bool mPingAlive;
		private Timer mPingAliveTimer;
		
		/// <summary>
		/// Round-trip time in milliseconds from Environment.TickCount: a request stamped at 1000
		/// whose reply arrives at 1250 gives 250. OnConnection resets it to 0 for each new
		/// connection.
		/// </summary>
		public int Lag { get; private set; }
		/// <summary>
		/// When true, requests sent while logged in with non-null args carry the client time, and
		/// pings send an empty args object so that they can be stamped.
		/// </summary>
		public bool MesureLag;


		public ServerCommunicator()
		{
			mConnected = false;
			mLoggedIn = false;
			
			mClient = new SnipeClient();

			// Creates the ping timer, which isn't started until the first request sent while
			// connected.
			this.PingAlive = true;
		}
		
		public void Init(string address, int port)
		{
			// Without separate WebSocket settings, the fallback uses the same host on port 80.
			this.Init(address, port, address, 80);
		}
		
		public void Init(string address, int port, string ws_address, int ws_port)
		{
			mServerAddress = address;
			mServerPort = port;

			mWebSocketServerAddress = ws_address;
			mWebSocketServerPort = ws_port;
			
			// Only the flags are reset here and the client is left as it is, so calling Init on a
			// live connection doesn't close it.
			mConnected = false;
			mLoggedIn = false;
		}
		
		public void Connect()
		{
			Debug.Log("[ServerCommunicator] Connect called. Connected = " + this.Connected.ToString() );
			
			// The Connected getter can itself report a dropped link through ConnectionFailed
			// before a new attempt starts.
			if(!this.Connected)
			{
				Debug.Log("[ServerCommunicator] Trying to connect to " + mServerAddress + ":" + mServerPort.ToString());
				
				// The client's events are joined once, also when Connect is called again after a
				// failure or while still connecting; Disconnect removes them.
				mClient.ConnectionSucceeded -= new SnipeClient.SnipeServerEventHandler(OnConnection);
				mClient.ConnectionFailed -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.ConnectionLost -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.DataReceived -= new SnipeClient.SnipeServerEventHandler(OnServerData);
				mClient.ConnectionSucceeded += new SnipeClient.SnipeServerEventHandler(OnConnection);
				mClient.ConnectionFailed += new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.ConnectionLost += new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.DataReceived += new SnipeClient.SnipeServerEventHandler(OnServerData);
				
				mClient.Connect(mServerAddress, mServerPort);
				
				//Запускаем таймер, чтобы иметь возможность перейти на вебсокеты, если с сокетами проблемы
				if(mConnectTimer == null)
				{
					//Создаем его, если еще не был создан
					mConnectTimer = new Timer(10000);
					// One-shot, so each Connect call leads to at most one WebSocket fallback
					// attempt.
					mConnectTimer.AutoReset = false;
					mConnectTimer.Elapsed += new ElapsedEventHandler(OnConnectTimerComplete);
				}
				
				// Stopping and starting again gives the full ten seconds if Connect is called
				// again before the timer fires.
				mConnectTimer.Stop();
				mConnectTimer.Start();
			}
		}
		
		public void ConnectWebSocket()
		{
			if(!mConnected)
			{
				// A live timer means Connect already joined the handlers; stopping it keeps the
				// timer from starting a second WebSocket attempt.
				if(mConnectTimer != null)
				{
					mConnectTimer.Stop();
				}
				else
				{
					// Not come from Connect: the client's events are joined here, once, also on a reconnect.
					mClient.ConnectionSucceeded -= new SnipeClient.SnipeServerEventHandler(OnConnection);
					mClient.ConnectionFailed -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
					mClient.ConnectionLost -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
					mClient.DataReceived -= new SnipeClient.SnipeServerEventHandler(OnServerData);
					mClient.ConnectionSucceeded += new SnipeClient.SnipeServerEventHandler(OnConnection);
					mClient.ConnectionFailed += new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
					mClient.ConnectionLost += new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
					mClient.DataReceived += new SnipeClient.SnipeServerEventHandler(OnServerData);
				}
				
				mClient.ConnectWebSocket(mWebSocketServerAddress, mWebSocketServerPort);
			}
		}
		
		public void Request(string cmd)
		{
			Request(cmd, null);
		}

		public void Request(string cmd, ExpandoObject args)
		{
			if(mConnected)
			{
				// Requests with null args are never stamped and so never update Lag.
				if(MesureLag && this.LoggedIn && args != null)
				{
					args[CLIENT_TIME_KEY] = Environment.TickCount;
				}
				
				mClient.SendRequest(cmd, args);
				
				// Each sent request restarts the 15-second countdown, so pings go out only after
				// 15 seconds without other requests.
				if(mPingAliveTimer != null)
				{
					mPingAliveTimer.Stop();
					mPingAliveTimer.Start();
				}
			}
		}
		
		public void Login(ExpandoObject args)
		{
			if(mLogining)
			{
				// Предотвращаем дополнительный логин
				return;
			}

			// Set only when the request goes out (Request sends nothing while not connected);
			// cleared by OnLogin or by a disconnection, until then further Login calls are dropped.
			mLogining = mConnected;
			this.Request("user.login", args);
		}
	
		public void Logout()
		{
			// Only the local flag is cleared; nothing is sent to the server.
			mLoggedIn = false;
		}
		
		public void Disconnect()
		{
			if(mClient != null)
			{
				mClient.ConnectionSucceeded -= new SnipeClient.SnipeServerEventHandler(OnConnection);
				mClient.ConnectionFailed -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.ConnectionLost -= new SnipeClient.SnipeServerEventHandler(OnConnectionFailed);
				mClient.DataReceived -= new SnipeClient.SnipeServerEventHandler(OnServerData);
				// The logout command goes straight to the client, bypassing Request's connected
				// check. Because the handlers are removed first, no client event reaches this
				// class while disconnecting; ConnectionFailed is raised below with null data
				// instead.
				mClient.SendRequest("common/user.logout");
				mClient.Disconnect();
			}
			
			mLoggedIn = false;
			mConnected = false;
			
			if(mConnectTimer != null)
			{
				mConnectTimer.Stop();
				mConnectTimer.Dispose();
				mConnectTimer = null;
			}
			
			if(ConnectionFailed != null)
			{
				ConnectionFailed(this, null);
			}
		}
		
		#region Private methods
		
		private void OnConnectTimerComplete(System.Object sender, ElapsedEventArgs e)
		{
			// If a connection arrived in the meantime, no fallback is tried.
			if(!mConnected)
			{
				Debug.Log("[ServerCommunicator] OnConnectTimerComplete... trying connect via WebSocket...");
				mClient.ConnectWebSocket(mWebSocketServerAddress, mWebSocketServerPort);
			}
		}
		
		/// <summary>
		/// Stopping and disposing the fallback timer keeps a plain-socket success from being
		/// followed by a WebSocket attempt.
		/// </summary>
		protected void OnConnection(DataEventArgs args)
		{
			Debug.Log("[ServerCommunicator] Connection succeeded");
			mConnected = true;

			if(mConnectTimer != null)
			{
				mConnectTimer.Stop();
				mConnectTimer.Dispose();
				mConnectTimer = null;
			}
			
			this.Lag = 0;

			if(ConnectionSucceeded != null)
			{
				ConnectionSucceeded(this, args);
			}
		}
		
		protected void OnConnectionFailed(DataEventArgs args)
		{
			Debug.Log("[ServerCommunicator] Connection failed");
			// Also joined to ConnectionLost, so failed attempts and dropped links both clear every
			// session flag before listeners hear of it.
			this.HandleDisconnection();

			if(ConnectionFailed != null)
			{
				ConnectionFailed(this, args);
			}
		}
		
		protected void HandleDisconnection()
		{
			mConnected = false;
			mLoggedIn = false;
			mLogining = false;
		}
		
		protected void OnLogin(ExpandoObject data)
		{
			mLogining = false;
			// Any other errorCode, or null data, leaves the user logged out but still allows a new
			// Login.
			if(data != null && data["errorCode"] as string == "ok")
			{
				mLoggedIn = true;
			}
		}
		
		protected void OnLogout(ExpandoObject data)
		{
			mLoggedIn = false;
		}
		
		protected void OnServerData(DataEventArgs e)
		{
			if(e != null && e.Data != null)
			{
				if( e.Data.HasMember(ServerCommunicator.CLIENT_TIME_KEY) )
				{
					int client_tm = Convert.ToInt32(e.Data[ServerCommunicator.CLIENT_TIME_KEY]);
					
					this.Lag = Environment.TickCount - client_tm;
				}
				
				// Only user.login and user.logout change session state here; every message, even a
				// null one, is still passed on through DataReceived.
				string type = (string)e.Data["type"];
				
				switch(type)
				{
					case "user.login":
						this.OnLogin(e.Data);
					break;
					
					case "user.logout":
						this.OnLogout(e.Data);
					break;
				}
			}
			
			if(DataReceived != null)
			{
				DataReceived(this, e);
			}
		}
		
		#endregion
		
		#region Props
		
		public bool Connected
		{
			get 
			{
				// mConnected is set only by OnConnection, so all three conditions are needed.
				bool is_conn = mClient != null && mClient.Connected && mConnected;
				
				// Because mConnected becomes false, a given drop is reported only once.
				if(mConnected && !is_conn)
				{
					// mConnected == true, а связи на самом деле нет
					Debug.Log("<b>[ServerCommunicator] DISCONNECT detected</b>");
					this.HandleDisconnection();
					if(this.ConnectionFailed != null)
					{
						this.ConnectionFailed(this, null);
					}
				}
				
				return is_conn;
			}
		}
		
		public bool LoggedIn
		{
			// Goes through Connected, so reading LoggedIn can also trigger the drop detection.
			get { return mLoggedIn && this.Connected; }
		}
		
		public bool ConnectedViaWebSocket
		{
			// Reads the raw flag, so this property never runs the drop detection.
			get { return mConnected && mClient != null && mClient.ConnectedViaWebSocket; }
		}
		
		public string ServerAddress
		{
			get { return mServerAddress; }
		}
		
		public int ServerPort
		{
			get { return mServerPort; }
		}
		
		public string WebSocketServerAddress
		{
			get { return mWebSocketServerAddress; }
		}
		
		public int WebSocketServerPort
		{
			get { return mWebSocketServerPort; }
		}
		
		public bool PingAlive
		{
			get { return mPingAlive; }
			set
			{
				mPingAlive = value;

				// Each set to true builds a new timer with the ping handler. Setting false only
				// detaches the handler from the current timer, which keeps running if it was
				// started.
				if(mPingAlive)
				{
					mPingAliveTimer = new Timer(15000.0);
					mPingAliveTimer.Elapsed += new ElapsedEventHandler(OnPingAliveTimer);
				}
				else if( mPingAliveTimer != null )
				{
					mPingAliveTimer.Elapsed -= new ElapsedEventHandler(OnPingAliveTimer);
				}
			}
		}
		
		private void OnPingAliveTimer(System.Object sender, ElapsedEventArgs e)
		{
			// LoggedIn's check may itself report a dropped link instead of sending a ping.
			if(this.LoggedIn)
			{
				this.Request("user.ping", this.MesureLag? new ExpandoObject() : null);
			}
		}
		
		#endregion
	}
	
	
	
	/// <summary>
	/// Plain settings holder: strings start empty rather than null, and numbers start at 0.
	/// </summary>
	public class ServerParameters
	{
		public string Host = "";
		public string HttpTunnelURLSuffix = "";
		public int Port;
		public string Locale = "";
		public int NetworkType;
		
		public ServerParameters()
		{
			
		}
	}
}
