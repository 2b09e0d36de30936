/*
 * Acts as the client-side hub for a game backend, using up to three ServerCommunicator
 * connections. The common connection is created in the constructor. A chat connection opens after
 * a login reply that carries chatHost and chatPort, and a race connection opens on a successful
 * race.start that names a raceHost. Request routes each outgoing command to one of these
 * connections by its name. Every reply from every connection passes through OnResponse, which runs
 * the login, registration and race lifecycle, raises the shared error events, and forwards
 * payloads through DataReceived. The expected call order is: construct, Connect, wait for
 * ConnectionSucceeded, then Login, LoginMD5 or RegisterUser.
 */
using System;
using System.Collections;
using System.Text;
using CyroNor.Social;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Linq;
using System.Timers;

namespace CyroNor.TunerLife.Net
{
	public class Server
	{
		/// <summary>
		/// Holds the current instance. A new Server disconnects the one stored here, Disconnect
		/// clears it, and OnConnection stores it again when it is null.
		/// </summary>
		private static Server mInstance = null;
		private string mLoginName = string.Empty;
		/// <summary>
		/// Keeps the password exactly as passed to LoginMD5, which is empty when Login got an empty
		/// password. The chat and race logins reuse it.
		/// </summary>
		private string mLoginPasswordMD5 = string.Empty;
		private string mUserID = string.Empty;
		/// <summary>
		/// Always created in the constructor. The chat and race communicators stay null until a
		/// server reply asks for them.
		/// </summary>
		private ServerCommunicator mCommunicatorCommon = null;
		private ServerCommunicator mCommunicatorChat = null;
		private ServerCommunicator mCommunicatorRace = null;
		/// <summary>
		/// Holds the password given to RegisterUser, kept for the automatic login in OnRegister.
		/// </summary>
		private string mRegPassword = null;
		private string mRaceID = null;
		/// <summary>
		/// Holds the last login payload. It is static so the relogin timer can replay it after a
		/// userDisconnecting reply.
		/// </summary>
		public static ExpandoObject dataLogin;
		private int mNetworkType = 0;
		private object mUserNetworkData = null;
		private Pers mPers;
		private Chat mChat;
		private Race mRace;
		private Payment mPayment;
		/// <summary>
		/// When set, LoginMD5 writes its fields into this same object and uses it as the login
		/// payload, so its name, password, lang, info and platform entries get overwritten.
		/// </summary>
		public ExpandoObject AuxLoginData;
		private string mLocale;
		public delegate void ServerEventHandler (DataEventArgs e); // Define new types in the class scope
		// Events
		public ServerEventHandler DataReceived;
		public ServerEventHandler ConnectionSucceeded;
		public ServerEventHandler ConnectionFailed;
		public ServerEventHandler LoginSucceeded;
		public ServerEventHandler LoginFailed;
		public ServerEventHandler LoggedOut;
		public ServerEventHandler RegistrationFailed;

		public ServerEventHandler RoomListUpdated;
		public ServerEventHandler RoomJoined;
		public ServerEventHandler RoomJoinError;
		public ServerEventHandler UserListChanged;
		public ServerEventHandler FriendsUpdated;
		public ServerEventHandler InactiveFriendsUpdated;
		public ServerEventHandler UserInfoReceived;
		public ServerEventHandler UserInfoReceiveError;
		public ServerEventHandler PersInfoUpdated;
		public ServerEventHandler PersNewLevel;
		public ServerEventHandler ShopUpdated;
		public ServerEventHandler ShopItemBought;
		public ServerEventHandler ShopCarSold;
		public ServerEventHandler ShopNoMoneyForCar;
		public ServerEventHandler ShopOnlyRentedCar;
		public ServerEventHandler ShopTooManyCars;
		public ServerEventHandler ShopCarSlotBought;
		public ServerEventHandler ShopCarSlotLimitReached;
		public ServerEventHandler ShopCarUnlock;
		public ServerEventHandler NotEnoughtMoney;
		public ServerEventHandler NotEnoughtEnergy;
		public ServerEventHandler NotEnoughtReputation;
		public ServerEventHandler BankUpdated;
		public ServerEventHandler ItemActivated;
		public ServerEventHandler ItemActivateError;
		public ServerEventHandler ItemBuyError;
		public ServerEventHandler ItemStolen;
		public ServerEventHandler ItemFastInstallPerformed;
		public ServerEventHandler ItemFastInstallFailed;
		public ServerEventHandler ChatMessageReceived;
		public ServerEventHandler ChatInitialMessagesReceived;

		public ServerEventHandler ChatMuted;
		public ServerEventHandler ChatUserMuted;
		public ServerEventHandler ChatMuteError;
		public ServerEventHandler ChatChannelChanged;
		public ServerEventHandler ChatChannelChangeError;
		public ServerEventHandler ChatChannelList;
		public ServerEventHandler SettingsUpdated;
		public ServerEventHandler GarageGiveMoneySucceeded;
		public ServerEventHandler GarageGiveMoneyFailed;
		public ServerEventHandler GarageGiveBeerSucceeded;
		public ServerEventHandler GarageGiveBeerFailed;
		public ServerEventHandler GaragePunctureTireSucceeded;
		public ServerEventHandler GaragePunctureTireFailed;
		public ServerEventHandler GarageIncReputationSucceeded;
		public ServerEventHandler GarageDecReputatiobSucceeded;
		public ServerEventHandler GarageIncReputationFailed;
		public ServerEventHandler GarageDecReputationFailed;
		public ServerEventHandler GarageCallCopsSucceeded;
		public ServerEventHandler GarageCallCopsFailed;
		public ServerEventHandler GarageStealSucceeded;
		public ServerEventHandler GarageStealFailed;
		public ServerEventHandler MoneyReceived;
		public ServerEventHandler BeerReceived;
		public ServerEventHandler TirePunctured;
		public ServerEventHandler ReputationIncreased;
		public ServerEventHandler ReputationDecreased;
		public ServerEventHandler CopsCalled;
		public ServerEventHandler RaceInitialized;
		public ServerEventHandler RaceInPool;
		public ServerEventHandler RaceInitFailed;
		public ServerEventHandler RaceStarted;
		public ServerEventHandler RaceBroken;
		public ServerEventHandler RaceCanceled;
		public ServerEventHandler RaceReport;
		public ServerEventHandler RaceFinished;
		public ServerEventHandler RaceOpponentFinished;
		public ServerEventHandler RaceChallenged;
		public ServerEventHandler RaceChallengeRefused;
		public ServerEventHandler RaceChallengeCanceled;
		public ServerEventHandler RaceChallengeOffline;
		public ServerEventHandler RaceChallengeInTop;
		public ServerEventHandler RaceNotEnoughReputation;
		public ServerEventHandler RaceActivityReceived;
		public ServerEventHandler RaceTracksListReceived;
		public ServerEventHandler RaceTrackRewarded;
		public ServerEventHandler RaceTrackKingRewarded;
		public ServerEventHandler RaceTrackInitFailed;
		public ServerEventHandler RaceEnginePowerTooHigh;
		public ServerEventHandler QuestsUpdated;
		public ServerEventHandler QuestCompleted;
		public ServerEventHandler GroupJoinFailed;
		public ServerEventHandler GroupJoined;
		public ServerEventHandler FriendsInviteRewarded;
		public ServerEventHandler BankConvertPerformed;
		public ServerEventHandler RatingReceived;
		public ServerEventHandler CalendarUpdated;
		public ServerEventHandler DailyMoneyReceived;
		public ServerEventHandler ComebackMoneyReceived;
		public ServerEventHandler GambleUpdated;
		public ServerEventHandler GambleRollPerformed;
		public ServerEventHandler GambleTimeoutNotFinished;
		public ServerEventHandler InactiveFriendInvited;
		public ServerEventHandler InactiveFriendInviteFailed;
		public ServerEventHandler NewFriendInvited;
		public ServerEventHandler PremiumBought;
		public ServerEventHandler IdleTimerTicked;
		public ServerEventHandler NetworkBalanceReceived;
		public ServerEventHandler UserNetworkInfoReceived;
		public ServerEventHandler PaymentVerificationSucceeded;
		public ServerEventHandler PaymentVerificationFailed;

		/// <summary>
		/// Created on the first userDisconnecting login reply. It is stopped and disposed once a
		/// login reply comes back as ok.
		/// </summary>
		private System.Timers.Timer mReloginTimer = null;

		//-----------------------------------------------------
		// Public
		//-----------------------------------------------------
		public Server (ServerParameters server_params)
		{
			// Only one Server is active at a time. Building a second one logs out and disconnects
			// the first, including its chat and race connections.
			if (mInstance != null)
				mInstance.Disconnect ();
			mInstance = this;
			mLocale = server_params.Locale;
			mCommunicatorCommon = new ServerCommunicator ();
			mCommunicatorCommon.Init (server_params.Host, server_params.Port);
			mCommunicatorCommon.ConnectionSucceeded += OnConnection;
			mCommunicatorCommon.ConnectionFailed += OnConnectionFailed;
			mCommunicatorCommon.DataReceived += OnResponse;
			mCommunicatorCommon.MesureLag = true;
			mNetworkType = server_params.NetworkType;
			mPers = new Pers (this);
			mRace = new Race (this);
			mChat = new Chat (this);
			mPayment = new Payment (this);
		}

		/// <summary>
		/// Raises the handler with a DataEventArgs that wraps null data.
		/// </summary>
		internal void DispatchEvent (Delegate handler)
		{
			this.DispatchEvent (handler, null);
		}

		internal void DispatchEvent (Delegate handler, ExpandoObject data)
		{
			if (handler != null) // If there are handlers registered
			{
				// Each subscriber is invoked on its own through DynamicInvoke. A throwing handler
				// surfaces as a TargetInvocationException and stops the rest of the list.
				foreach (Delegate d in handler.GetInvocationList ()) {
					d.DynamicInvoke (new object [] { new DataEventArgs (data) });
				}
			}
		}

		internal void DispatchEvent (string event_name, ExpandoObject data)
		{
			// Looks up a public instance field whose name matches exactly, for example
			// "RaceStarted". An unknown name, or a field with no subscribers, does nothing.
			FieldInfo field = this.GetType ().GetField (event_name, BindingFlags.Public | BindingFlags.Instance);

			if (field != null) {
				Debug.Log ("DispatchEvent_2()");
				MulticastDelegate eventDelagate = (MulticastDelegate)field.GetValue (this);
				// Run through the invocation list
				if (eventDelagate != null) {
					foreach (Delegate d in eventDelagate.GetInvocationList ()) {
						d.DynamicInvoke (new object [] { new DataEventArgs (data) });
					}
				}
			}
		}

		public int NetworkType {
			get {
				return mNetworkType;
			}
		}

		public void Request (string cmd)
		{
			this.Request (cmd, null);
		}

		/// <summary>
		/// Logs the command, masking any password, and then sends it on exactly one connection. If
		/// no branch matches, for example because the common connection is not connected, the
		/// request is dropped without any error.
		/// </summary>
		public void Request (string cmd, ExpandoObject args)
		{
			if (args == null) {
				Debug.Log ("<b><i><color=lime>request:</color></i> " + cmd + "</b>\n\n");
			} else {
				Debug.Log ("<b><i><color=lime>request:</color></i> " + cmd + "</b> " + ToLogString (args) + "\n\n");
			}

			// Any "chat.*" command goes to the chat connection once it exists, except "chat.mute",
			// which stays on the common connection. Before the chat connection exists, chat
			// commands also fall through to the common one.
			if (mCommunicatorChat != null && cmd.StartsWith ("chat.") && cmd != "chat.mute") {
				mCommunicatorChat.Request (cmd, args);
			} else if (mCommunicatorRace != null && mCommunicatorRace.LoggedIn && (cmd == "race.ready" || cmd == "race.report" || cmd == "race.stop" || cmd == "race.finish")) {
				mCommunicatorRace.Request (cmd, args);
			} else if (mCommunicatorCommon != null && mCommunicatorCommon.Connected) {
				mCommunicatorCommon.Request (cmd, args);
			}
		}

		public void Login (string name, string pwd)
		{
			this.Login (name, pwd, string.Empty);
		}

		public void Login (string name, string pwd, string network_id)
		{
			Debug.Log ("[Server] Login()");
			// A non-empty password is turned into its lowercase hex MD5 first. An empty password
			// is sent as an empty string.
			this.LoginMD5 (name, pwd.Length > 0 ? CalculateMD5Hash (pwd) : string.Empty, network_id);
		}

		public void LoginMD5 (string name, string md5pwd)
		{
			this.LoginMD5 (name, md5pwd, string.Empty);
		}

		public void LoginMD5 (string name, string md5pwd, string network_id)
		{
			Debug.Log ("[Server] LoginMD5()");
			// A repeat call for the name that is already logged in does nothing. A different name
			// goes through, replaces the stored credentials and sends a new login.
			if (this.LoggedIn && mLoginName == name)
				return;

			mLoginName = name;
			mLoginPasswordMD5 = md5pwd;

			// Rebuilt on every call, so the relogin timer always replays the most recent
			// credentials and profile.
			dataLogin = AuxLoginData != null ? AuxLoginData : new ExpandoObject ();
			dataLogin ["name"] = name;
			dataLogin ["password"] = md5pwd;
			dataLogin ["loginNetworkID"] = network_id;
			dataLogin ["lang"] = mLocale;          
			dataLogin ["info"] = MainApp.userProfile.ToObject ();
			dataLogin ["platform"] = Platforms.Current;
			Debug.Log ("[Server] LoginMD5() data= " + ToLogString (dataLogin));
			Debug.Log ("[Server] LoginMD5() data= " + ToLogString (dataLogin));

			if (mCommunicatorCommon != null)
				mCommunicatorCommon.Login (dataLogin);
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so this login is sent off
		/// the caller's thread. It repeats once a second until OnResponse sees an ok login reply.
		/// </summary>
		private void OnReloginTimer (System.Object sender, System.Timers.ElapsedEventArgs e)
		{
			if (dataLogin != null && mCommunicatorCommon != null)
				mCommunicatorCommon.Login (dataLogin);
		}

		/// <summary>
		/// Logs out race first, then chat, then common. Each step is skipped when its communicator
		/// has not been created.
		/// </summary>
		public void Logout ()
		{
			if (mCommunicatorRace != null)
				mCommunicatorRace.Logout ();
			if (mCommunicatorChat != null)
				mCommunicatorChat.Logout ();
			if (mCommunicatorCommon != null) {
				mCommunicatorCommon.Logout ();
			}
		}

		public void Connect ()
		{
			if (mCommunicatorCommon != null) {
				mCommunicatorCommon.Connect ();          
			}
		}

		public void Reconnect ()
		{
			// Handlers are detached while tearing down, so callbacks raised by the common
			// communicator during Disconnect are not routed into this class. Disconnect itself
			// still raises ConnectionFailed if it was connected. They are attached again before
			// connecting.
			mCommunicatorCommon.ConnectionSucceeded -= OnConnection;
			mCommunicatorCommon.ConnectionFailed -= OnConnectionFailed;
			mCommunicatorCommon.DataReceived -= OnResponse;
			this.Disconnect ();
			mCommunicatorCommon.ConnectionSucceeded += OnConnection;
			mCommunicatorCommon.ConnectionFailed += OnConnectionFailed;
			mCommunicatorCommon.DataReceived += OnResponse;
			mCommunicatorCommon.Connect (); 
		}

		public void Disconnect ()
		{
			// Read before logging out and disconnecting, because afterwards Connected would
			// already be false.
			bool wasConnected = this.Connected;
			this.Logout ();
			if (mCommunicatorRace != null)
				mCommunicatorRace.Disconnect ();
			if (mCommunicatorChat != null)
				mCommunicatorChat.Disconnect ();
			if (mCommunicatorCommon != null) {
				mCommunicatorCommon.Disconnect ();
			}
			// Cleared on every disconnect. OnConnection restores it when the common connection
			// comes back, for example through Reconnect.
			mInstance = null;

			Debug.Log ("<b>DISCONNECT called</b>");
			// Disconnecting an already closed server raises no event. Closing a live one is
			// reported through ConnectionFailed, like a dropped connection.
			if (wasConnected)
				this.DispatchEvent (this.ConnectionFailed);
		}

		/// <summary>
		/// Sends race.logout and disconnects, but keeps the communicator object. The next
		/// successful race.start replaces it through DestroyRaceCommunicator.
		/// </summary>
		public void DisconnectRace ()
		{
			if (mCommunicatorRace != null) {
				mCommunicatorRace.Request ("race.logout");
				mCommunicatorRace.Disconnect ();
			}
		}

		/// <summary>
		/// Passing null clears the stored network data and sends nothing. Otherwise the data goes
		/// out as user.setInfo and is later included in the chat login.
		/// </summary>
		public void SetUserNetworkData (ExpandoObject info)
		{
			mUserNetworkData = info;
			if (mUserNetworkData != null) {
				ExpandoObject eo = new ExpandoObject ();
				eo ["data"] = mUserNetworkData;
				Request ("user.setInfo", eo);
			}
		}

		public bool Connected {
			get {
				return (mCommunicatorCommon != null && mCommunicatorCommon.Connected);
			}
		}

		public bool LoggedIn {
			get {
				return (mCommunicatorCommon != null && mCommunicatorCommon.LoggedIn);
			}
		}

		public bool RaceConnected {
			get {
				return (mCommunicatorRace != null && mCommunicatorRace.Connected);
			}
		}

		public int Lag {
			get {
				return mCommunicatorCommon.Lag;
			}
		}

		//-----------------------------------------------------
		// Protected
		//-----------------------------------------------------    
		private void OnConnection (object sender, DataEventArgs args)
		{
			if (mInstance == null)
				mInstance = this;
			this.DispatchEvent (this.ConnectionSucceeded);
		}

		/// <summary>
		/// The chat server is logged into with the numeric user id from the common login reply
		/// rather than the login name. The login request runs once the chat socket connects.
		/// </summary>
		private void OnChatConnection (object sender, DataEventArgs args)
		{
			ExpandoObject eo = new ExpandoObject ();
			eo ["id"] = mUserID;
			eo ["password"] = mLoginPasswordMD5;
			eo ["lang"] = mLocale;
			eo ["info"] = mUserNetworkData;
			Debug.Log ("[Chat] Login data= " + ToLogString (eo));
			mCommunicatorChat.Login (eo);
		}

		private void OnConnectionFailed (object sender, DataEventArgs args)
		{
			Debug.Log ("<b>Server OnConnectionFailed</b>");
			this.DispatchEvent (this.ConnectionFailed);
		}

		/// <summary>
		/// A reply counts as successful when errorCode starts with "ok". The user id, and the name
		/// when the reply has one, are taken from it, and a missing tutorialStage becomes an empty
		/// object.
		/// </summary>
		private void OnLogin (ExpandoObject data)
		{
			if (data != null && ((string)data ["errorCode"]).IndexOf ("ok") == 0) {
				if (data.HasMember ("name") && data ["name"] != string.Empty) {
					mLoginName = Convert.ToString (data ["name"]);
				}
				mUserID = Convert.ToString (data ["id"]);
				mPers.Info ["tutorialStage"] = data ["tutorialStage"];
				if (mPers.Info ["tutorialStage"] == null)
					mPers.Info ["tutorialStage"] = new ExpandoObject ();
				// A chat connection is set up only when the reply carries chatHost and a positive
				// chatPort.
				if (data.HasMember ("chatHost") && (int)data ["chatPort"] > 0) {
					// chat port defined -> connect to server for group chatting

					if (mCommunicatorChat != null && (mCommunicatorChat.ServerAddress != (string)data ["chatHost"] || mCommunicatorChat.ServerPort != (int)data ["chatPort"])) {
						mCommunicatorChat.ConnectionSucceeded -= OnChatConnection;
						mCommunicatorChat.ConnectionFailed -= OnConnectionFailed;
						mCommunicatorChat.DataReceived -= OnResponse;
						mCommunicatorChat.Logout ();
						mCommunicatorChat.Disconnect ();
						mCommunicatorChat = null;
					}
					if (mCommunicatorChat == null) {
						mCommunicatorChat = new ServerCommunicator ();
						mCommunicatorChat.Init ((string)data ["chatHost"], (int)data ["chatPort"]);
						mCommunicatorChat.ConnectionSucceeded += OnChatConnection;
						mCommunicatorChat.ConnectionFailed += OnConnectionFailed;
						mCommunicatorChat.DataReceived += OnResponse;
					}
					{
						if (!mCommunicatorChat.Connected) {
							// The chat connection uses the same transport as the common
							// connection, WebSocket or plain. If it is already connected but not
							// logged in, the chat login is sent straight away.
							if (mCommunicatorCommon.ConnectedViaWebSocket) {
								mCommunicatorChat.ConnectWebSocket ();                                  
							} else {
								mCommunicatorChat.Connect ();
							}
						} else if (!mCommunicatorChat.LoggedIn) {
							this.OnChatConnection (null, null);
						}
					}
				}
				// Raised right after the chat connection is started, without waiting for the chat
				// login to finish.
				this.DispatchEvent (this.LoginSucceeded);
			} else {
				this.DispatchEvent (this.LoginFailed, data);
			}
		}

		/// <summary>
		/// Single entry point for replies from all three connections. The sender decides how a
		/// user.login reply is handled and which label it gets in the log.
		/// </summary>
		protected void OnResponse (object sender, DataEventArgs e)
		{
			if (e == null)
				return;
			ExpandoObject data = e.Data;

			if (data != null) {
				string messageType = (string)data ["type"];
				string responseCode = (string)data ["errorCode"];
				string connection_type = sender == mCommunicatorRace ? "race" : (sender == mCommunicatorChat ? "chat" : "common");

				Debug.Log ("===> <b><i><color=blue>" + connection_type + "</color></i> " + messageType + " (" + responseCode + ")</b> " + data.ToJSONString () + "\n\n");

				// Replies of type error and debug are dropped here, before any event, so they
				// never reach DataReceived.
				if (messageType == "error" || messageType == "debug")
					return;

				switch (messageType) {
				case "user.login":
					// A userDisconnecting reply logs out every connection and starts or restarts
					// the one-second relogin loop. It returns early, so subscribers see no
					// DataReceived for this reply.
					if (responseCode == "userDisconnecting") {
						Logout ();

						if (mReloginTimer == null) {
							mReloginTimer = new System.Timers.Timer (1000);
							mReloginTimer.AutoReset = true;
							mReloginTimer.Elapsed += new System.Timers.ElapsedEventHandler (OnReloginTimer);
						}
						mReloginTimer.Stop ();
						mReloginTimer.Start ();
						return;
					} else {
						if (responseCode == "ok" && mReloginTimer != null) {
							mReloginTimer.Stop ();
							mReloginTimer.Dispose ();
							mReloginTimer = null;
						}

						// A login reply from the common connection runs the full OnLogin flow. One
						// from the chat connection only asks for the channel list. One from the
						// race connection raises RaceInitialized when it is ok and Race is
						// initialized.
						if (sender == mCommunicatorCommon) {
							this.OnLogin (data);
						} else if (sender == mCommunicatorChat) {
							if (responseCode == "ok")
								Debug.Log ("ok");
							if (responseCode == "userNotOnline")
								Debug.Log ("userNotOnline");
							mChat.RequestChannelList ();
						} else if (sender == mCommunicatorRace && responseCode == "ok" && mRace.Initialized)
							this.DispatchEvent (this.RaceInitialized);
					}
					break;

				case "user.logout":
					this.DispatchEvent (this.LoggedOut);
					break;

				case "user.register":
					this.OnRegister (data);
					break;

				case "race.broken":
					// The race connection is closed as soon as the race ends or breaks, before
					// subscribers see the message.
					case "race.finished":
					DestroyRaceCommunicator ();
					break;

				case "quest.completed":
					this.DispatchEvent (this.QuestCompleted, data);
					break;
				}

				// Shared resource errors are raised for any message type. A notEnoughReputation
				// reply to garage.giveMoney or race.start is left to the DataReceived subscribers.
				if (responseCode == "notEnoughMoney")
					DispatchEvent (NotEnoughtMoney);
				else if (responseCode == "notEnoughEnergy")
					DispatchEvent (NotEnoughtEnergy);
				else if (responseCode == "notEnoughReputation" && messageType != "garage.giveMoney" && messageType != "race.start")
					DispatchEvent (NotEnoughtReputation);

				// Items bundled under serverNotify are each delivered as their own DataReceived
				// before the enclosing message.
				if (data.HasMember ("serverNotify")) {
					ArrayList notifies = data ["serverNotify"] as ArrayList;
					foreach (ExpandoObject d in notifies) {
						this.DispatchEvent (this.DataReceived, d);
					}
				}
				// A bare server.notify message is not forwarded. Only the items it carries are
				// delivered.
				if (messageType != "server.notify") {
					this.DispatchEvent (this.DataReceived, data);
				}
				// The race connection opens after the Race module has taken the race, so its login finds it initialized.
				if (messageType == "race.start")
					this.OnRaceStart (data);
			}
		}

		/// <summary>
		/// Registration goes through Request, and therefore over the common connection. The
		/// password is sent as given, without hashing.
		/// </summary>
		public void RegisterUser (string name, string password, bool gender_male, string network_id = "")
		{
			mLoginName = name;
			mRegPassword = password;
			ExpandoObject eo = new ExpandoObject ();
			eo.SetMember ("name", name);
			eo.SetMember ("password", password);
			eo.SetMember ("register", true);
			eo.SetMember ("gender", gender_male ? 1 : 0);
			eo.SetMember ("networktype", CyroNor.Social.SocialNetworkType.GetNetworkStringID (mNetworkType));
			eo.SetMember ("networkid", network_id);
			eo.SetMember ("platform", Platforms.Current);
			Request ("user.register", eo);
		}

		private void OnRegister (ExpandoObject data)
		{
			if (Convert.ToString (data ["errorCode"]) == "ok") {
				mPers.JustRegistered = true;
				// An empty registration password goes through Login and arrives as an empty
				// string. Any other one is passed to LoginMD5 unchanged, as the stored password
				// value.
				if (mRegPassword == string.Empty) {
					this.Login (mLoginName, mRegPassword);
				} else {
					this.LoginMD5 (mLoginName, mRegPassword);
				}
			} else {
				// On failure, subscribers get only the error code string under the "data" key.
				ExpandoObject eo = new ExpandoObject ();
				eo ["data"] = Convert.ToString (data ["errorCode"]);
				this.DispatchEvent (this.RegistrationFailed, eo);
			}
		}

		/// <summary>
		/// Only an ok race.start opens a race connection. Bot races and replies without raceHost
		/// leave it closed.
		/// </summary>
		private void OnRaceStart (ExpandoObject data)
		{
			string responseCode = (string)data ["errorCode"];
			if (responseCode == "ok") {
				// The previous race communicator is always destroyed first, so each race starts
				// with a freshly created communicator.
				DestroyRaceCommunicator ();
				bool bot =data.HasMember ("isBot") && (bool)data ["isBot"];
				if (!bot) {
					mRaceID = Convert.ToString (data ["raceID"]);

					if (data.HasMember ("raceHost")) {
						if (mCommunicatorRace == null) {
							mCommunicatorRace = new ServerCommunicator ();
							// PingAlive is turned off for the race connection. No ConnectionFailed
							// handler is attached to it.
							mCommunicatorRace.PingAlive = false;
							mCommunicatorRace.ConnectionSucceeded += OnRaceServerConnected;
							mCommunicatorRace.DataReceived += OnResponse;
						}
						// Init runs before connecting so the communicator targets the host and
						// port from this race.start reply. The transport follows the common
						// connection, as it does for chat.
						mCommunicatorRace.Init (Convert.ToString (data ["raceHost"]), Convert.ToInt32 (data ["racePort"]));

						if (mCommunicatorCommon.ConnectedViaWebSocket) {
							mCommunicatorRace.ConnectWebSocket ();						
						} else {
							mCommunicatorRace.Connect ();
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches the response handler before disconnecting, so nothing the old race connection
		/// still sends reaches OnResponse.
		/// </summary>
		private void DestroyRaceCommunicator ()
		{
			if (mCommunicatorRace != null) {
				mCommunicatorRace.DataReceived -= OnResponse;
				mCommunicatorRace.Disconnect ();
				mCommunicatorRace = null;
			}
		}

		private void OnRaceServerConnected (object sender, DataEventArgs args)
		{
			// Detached straight away, so the race login is sent only once per connection. The
			// login carries the raceID saved in OnRaceStart.
			mCommunicatorRace.ConnectionSucceeded -= OnRaceServerConnected;
			ExpandoObject eo = new ExpandoObject ();
			eo ["id"] = mUserID;
			eo ["password"] = mLoginPasswordMD5;
			eo ["lang"] = mLocale;
			eo ["raceID"] = mRaceID;
			eo ["platform"] = Platforms.Current;
			mCommunicatorRace.Login (eo);
		}

		/// <summary>
		/// Swaps the password for "***" only while serializing and then puts the original value
		/// back. For example, {"name":"a","password":"x"} is logged with "***" but still holds "x"
		/// afterwards.
		/// </summary>
		private static string ToLogString (ExpandoObject eo)
		{
			if (!eo.HasMember ("password"))
				return eo.ToJSONString ();
			object password = eo ["password"];
			eo ["password"] = "***";
			string json = eo.ToJSONString ();
			eo ["password"] = password;
			return json;
		}

		//-----------------------------------------------------
		// Object public property access methods
		//-----------------------------------------------------
		public string MyLoginName {
			get { return mLoginName; }
		}

		public Pers Pers {
			get { return mPers; }
		}

		public Race Race {
			get { return mRace; }
		}

		public string Locale {
			get { return mLocale; }
		}

		public Chat Chat {
			get { return mChat; }
		}

		public Payment Payment {
			get { return mPayment; }
		}

		public static string CalculateMD5Hash (string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create ();
			// ASCII encoding turns every non-ASCII character into '?' before hashing.
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes (input);
			byte[] hash = md5.ComputeHash (inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder hashStr = new StringBuilder ();
			// The 16 hash bytes become 32 lowercase hex characters, two per byte.
			for (int i = 0; i < hash.Length; i++) {
				hashStr.Append (hash [i].ToString ("x2"));
			}

			return hashStr.ToString ();
		}

		//--------------------------------------------------
		// Event handlers
		//--------------------------------------------------
		protected void OnChatResponse (object sender, DataEventArgs e)
		{
			if (e == null)
				return;
			ExpandoObject data = e.Data;

			if (data != null) {
				string messageType = (string)data ["type"];
				string responseCode = (string)data ["errorCode"];

				if (messageType == "error" || messageType == "debug")
					return;

				if (messageType == "user.login") {
					Debug.Log ("chat login: " + responseCode);
					if (responseCode == "ok") {
						Request ("chat.getChannels");
					}
				} else {
					this.DispatchEvent (this.DataReceived, data);
				}

				if (data.HasMember ("serverNotify")) {
					ArrayList notifies = (ArrayList)data ["serverNotify"];
					foreach (object o in notifies) {
						ExpandoObject d = (ExpandoObject)o;
						// Notify items without a "type" member are skipped. Every other item is
						// delivered through DataReceived.
						if (d.HasMember ("type")) {
							this.DispatchEvent (this.DataReceived, d);
						}
					}
				}
			}
		}
	}
}
