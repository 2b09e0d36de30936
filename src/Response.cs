/*
 * Handles every reply the game server sends. Replies arrive through a queued listener that Update
 * drains, are labelled for the debug event queue, and are then either run at once or held in a
 * buffer while one specific reply is awaited. Error replies become localized message windows or
 * specific client events and stop there. Successful replies are dispatched by type, mostly
 * re-raised as GameEventDispatcher events or followed by a user info request. The login sequence
 * is ordered through waitCommand: user.login, then the shop groups and items, then user.info,
 * which opens the garage and starts friend polling. Social network callbacks fill the User
 * registry and ask the server which app friends are online.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using CyroNor.Social;
using CyroNor.Analytics;
using CyroNor.Utils;
using Debug = CyroNor.Debug;

public class Response : ServerEventQueueMonoBehaviour
{
	/// Объект-сервер обработка ответов
	public static Server server;
	// временное хранение данных для покупки
	public static DC_ShopCar bought_car = null;

	/// <summary>
	/// Set when a reply carries the userNotFound error; nothing in this class clears it.
	/// </summary>
	public static bool userNotFound = false;

	/// <summary>
	/// Parsed only from a user.login reply that has chatHost or tutorialStage; the login tracking
	/// and the one-time chat id step in user.info read its name and id.
	/// </summary>
	public static DC_UserLogin userLogin;

	static Dictionary<string, int> ps;
	static Dictionary<string, int> pt;
	static Dictionary<string, int> pu;

	/// <summary>
	/// Unscaled seconds since startup when the last non-null reply was handled. It is stamped
	/// before the buffering check, so a buffered reply updates it on arrival and again when it is
	/// later run.
	/// </summary>
	public static float LastResponseTime{ get; private set; }

	/// <summary>
	/// Флаг загрузки информации о пользователе
	/// </summary>
    private bool userInfoLoaded;

	/// <summary>
	/// Флаг загрузки стартового пакета
	/// </summary>
	private bool shopLoaded;

	/// <summary>
	/// Флаг загрузки категорий стартового пакета
	/// </summary>
	private bool shopGroupsLoaded;

	private bool loadGarage;

	/// <summary>
	/// One message object shared by all error and success windows; each use overwrites its title,
	/// text and error before raising WindowMessageShow.
	/// </summary>
	DC_Message message;

	/// <summary>
	/// Set by race.start replies and cleared by race.finished replies.
	/// </summary>
	private bool inRace = false;

	/// <summary>
	/// Guards the one-time garage entry and friend polling started by the first user.info reply.
	/// </summary>
	private bool startGame;

	/// <summary>
	/// Makes sure the login id is copied into Server.dataLogin only once.
	/// </summary>
	private bool chatConnected;
	
    #region GameEvent

	/// <summary>
	/// OnDataUpdated uses the buffer without a null check, so these objects have to exist before
	/// any reply is handled.
	/// </summary>
	void Awake ()
    {
        bufferCommands = new List<ExpandoObject>();
        message = new DC_Message();
    }

	/// <summary>
	/// Wires this component to the server and to the social network events. Server replies go
	/// through CreateQueuedListener, and Update drains the event queue each frame through
	/// ProcessEventQueue.
	/// </summary>
	public void Init(Server _server)
	{
		Debug.Log(MITStaticExtensions.SetFormating("Response Init", "color:yellow"));
		
		server = _server;
		server.DataReceived += CreateQueuedListener(OnDataUpdated);

		CyroNor.Social.SocialNetwork.FriendsEvent += OnFriends;
		CyroNor.Social.SocialNetwork.ApplicationFriendsEvent += OnAppFriends;
		CyroNor.Social.SocialNetwork.InvitableFriendsEvent += OnInvitableFriends;
		CyroNor.Social.SocialNetwork.WallPostEvent += OnWallPost;

		// A session that is not logged in starts by awaiting user.login. For example, if a
		// chat.add reply arrives first, it is buffered, no user.login is found in the buffer,
		// waitCommand is set back to user.login and chat.add is then handled normally.
		waitCommand = (server.LoggedIn) ? string.Empty : "user.login";
	}
	
    void Update()
    {
        ProcessEventQueue();
    }

    /// <summary>
    /// Entry point for server replies. A user.info reply gets its name appended to the ComAdd
    /// label, so user.info replies for different names show as different entries. The raw data then
    /// goes to the main handler.
    /// </summary>
    void OnDataUpdated(DataEventArgs e)
    {
		string comName = (string)e.Data["type"];
		if (comName == "user.info")
		{
			comName += " " + (string)e.Data["name"];
		}

        GameEventDispatcher.GameEvent(ClientEvent.ComAdd, comName);
		OnDataUpdated(e.Data);
    }

    #endregion GameEvent

	string waitCommand;
    List<ExpandoObject> bufferCommands;

    /// <summary>
    /// Central reply handler, also called recursively from RunCommandFromBuffer and from the buffer
    /// coroutine. Null data is ignored. Each reply passes the waitCommand check; error replies are
    /// handled and always return, and successful replies are dispatched by type. Only a successful
    /// reply can start draining the buffer at the end.
    /// </summary>
    void OnDataUpdated(ExpandoObject data)
    {
        if (null == data)
            return;

		LastResponseTime = Time.realtimeSinceStartup;

		string comName = (string)data["type"];
		string errorCode = (string)data["errorCode"];

        Debug.Log( "[Response] " + comName + " - " + errorCode + data.ToJSONString() );

		// waitCommand is cleared only inside RunCommandFromBuffer, when the awaited reply is found
		// in the buffer; otherwise it is set there to the name it looked for. A reply whose type
		// equals waitCommand skips this block but leaves waitCommand unchanged.
		if (!string.IsNullOrEmpty(waitCommand) && comName != waitCommand)
		{
			Debug.Log(MITStaticExtensions.SetFormating("waitCommand = " + waitCommand + " is not empty. Received: " + comName, "color:#006400;style:b"));
			bufferCommands.Add(data);
			// If the awaited reply is already buffered, it is run instead and this reply stays
			// buffered for later. Otherwise this reply leaves the buffer and is processed now.
			if (RunCommandFromBuffer(waitCommand))
				return;
			bufferCommands.Remove(data);
		}

		string comNameParams = data.ToJSONString();//запоминаем строку параметров для анализа


		// отправка в очередь на отладку
		string debugName = comName;
		if (comName == "user.info")
		{
			debugName += " " + (string)data["name"];
		}
		
		// The ComRun label also carries the awaited command name, which is empty when nothing is
		// awaited.
		GameEventDispatcher.GameEvent(ClientEvent.ComRun, debugName + " " + waitCommand);
		
		// A missing errorCode or the value ok means success. Error replies never reach the type
		// switch or the buffer drain below.
		if (errorCode != null && errorCode != "ok")
		{
			// The message object is shared and reused, so its title and text are reset for every
			// error.
			message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
			message.text = string.Empty;
			message.error = errorCode;
			
			Debug.Log(MITStaticExtensions.SetFormating("ERROR: " + errorCode + " IN " + comName, "color:red;style:b"));
			
			// Cases that return either handle the error fully or ignore it silently. Cases that
			// break only choose the window text, which the branches after this switch then show,
			// override or drop.
			switch(errorCode)
			{
				case "networkidExists":
					// show registration
					FindObjectOfType<MainApp>().Login();
					return;
				case "noSuchUser":
					return;
				case "userNotFound":
					userNotFound = true;
					// Clears the wait and runs a buffered user.login if there is one; otherwise
					// waitCommand becomes user.login again.
					RunCommandFromBuffer("user.login");
					return;
				case "userLinked":
					// networktype picks a network-specific localization key by appending an
					// underscore and its value; without it, the plain SOCNET_AUTH_NEEDED key is
					// used.
					string suffix = (data.HasMember("networktype")) ? "_" + (string)data["networktype"] : string.Empty;
					
					message.text = LocaleManager.GetString("SOCNET_AUTH_NEEDED" + suffix);
					// Confirming this window opens the login screen through
					// MergeAccounts.ShowLoginScreen.
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(MergeAccounts.ShowLoginScreen));
					return;
				// Car race
				case "notInPool":
				case "inPool":
				case "notInRace":
					return;
				case "waitingCannotStop":
					return;
				// garage operations
				case "notIdle":
					// in race or another user cars
					return;
				// car shop
				case "tooManyCars":
					message.text = LocaleManager.GetString("CARSHOP_TOO_MANY_CARS");
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(ShowBuySlotCar));
					return;
				case "notEnoughEnergy":
					NotEnoughEnergyWindow.Show();
					Request.GetUserInfo();
					return;
				case "notEnoughMoney":
					message.text = LocaleManager.GetString("NOT_ENOUGH_MONEY");
					break;
				case "notEnoughMoneyForNewCar":
					message.text = LocaleManager.GetString("CARSHOP_CAR_SELL_NO_MONEY");
					break;
				case "notEnoughReputation":
					// The same code maps to different text by command. For race.start it becomes
					// RACE_NOT_ENOUGH_REPUTATION and is shown by the general branch below; for
					// race.challenge or race.accept the race branch shows NOT_ENOUGH_REPUTATION
					// with a return to the garage.
					if (comName == "garage.giveMoney")
					{
						message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_MONEY_FAIL_REPUTATION");
					}
					else if (comName == "race.start")
					{
						message.text = LocaleManager.GetString("RACE_NOT_ENOUGH_REPUTATION");
					}
					else
					{
						message.text = LocaleManager.GetString("NOT_ENOUGH_REPUTATION");
					}
					
					break;
				case "moneyReceivedMax":
					message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_MONEY_LIMIT");
					break;
				case "userInTop":
					// Commands other than the four listed leave the text empty, so the general
					// branch shows no window for them.
					if (comName == "garage.giveMoney")
					{
						message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_MONEY_FAIL_IN_TOP");
					}
					else if (comName == "garage.giveBeer")
					{
						message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_BEER_FAIL_IN_TOP");
					}
					else if (comName == "garage.callCops")
					{
						message.text = LocaleManager.GetString("GARAGE_OTHER_CALL_COPS_FAIL_IN_TOP");
					}
					else if (comName == "garage.punctureTire")
					{
						message.text = LocaleManager.GetString("GARAGE_OTHER_PUNCTURE_TIRES_FAIL_IN_TOP");
					}

					break;
				case "beerSentMax":
					message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_BEER_LIMIT");
					break;
				case "beerReceivedMax":
					message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_BEER_LIMIT");
					break;
				case "parentLocked":
					message.text = LocaleManager.GetString("CARSHOP_CAR_UNLOCK_PARENT_LOCKED");
					break;
				case "maxAmountReached":	// for multiple purchases of the same items
					return;
				case ";)":
					return;
				case "notInGroup":
					message.text = LocaleManager.GetString("GROUP_JOINED_FAILED");
					break;
					
			}
			
			// For these two commands only the codes listed here show a window, and each window
			// closes to the Main scene. Any other code, even one given text in the switch above
			// such as notEnoughMoney, shows nothing.
			if(comName == "race.challenge" || comName == "race.accept") 
			{ // для вызова или принятия гонки
				switch(errorCode)
				{
					case "userNotOnline":
						
						message.text = LocaleManager.GetString("RACE_CHALLENGE_OFFLINE");
						GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(LoadSceneGarage));
					break;	
					case "notEnoughReputation":
						
						message.text = LocaleManager.GetString("NOT_ENOUGH_REPUTATION");
						GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(LoadSceneGarage));	
					
					break;
					case "userInTop":
						
						message.text = LocaleManager.GetString("RACE_CHALLENGE_IN_TOP");
						GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(LoadSceneGarage));	
					
					break;
					
					case "notChallenger":
					case "challengerNotIdle":
					case "challengerNotOnline":
						
						message.text = LocaleManager.GetString("RACE_CHALLENGE_CANCELED");
						GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(LoadSceneGarage));	
						
					break;
					
				}
			}
			else if(comName == "garage.steal")
			{ // для кражи
				// Steal failures raise an event carrying the code instead of opening a window, so
				// any text set above is not shown.
				GameEventDispatcher.GameEvent(ClientEvent.GarageStealFailed, errorCode);
			}
			else 
			{ // общее открытие окна
				// Unknown codes keep the empty text from the reset above, so they produce no
				// window.
				if(message != null && !string.IsNullOrEmpty(message.text))
				{
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);
				}
			}
			
			return;
		} // error


		// Success dispatch. Many cases only re-raise the data as the matching ClientEvent, and
		// many others only follow the action with a fresh user info request.
		switch(comName)
		{
			case "race.start":
				inRace = true;
				break;
			case "race.finished":
				inRace = false;
				break;
			case "user.login":
                // Only a login reply that has chatHost or tutorialStage is parsed into userLogin
                // and initializes the Wallet; any other login reply leaves userLogin as it was.
                if ( data.HasMember( "chatHost" ) || data.HasMember( "tutorialStage" ) )//Данные после выбора имени
                {
                    userLogin = DataClass.Parse<DC_UserLogin>( data );
                    FindObjectOfType<Wallet>().Init();//Кошелек будет валидировать деньги в тайминг сервисе
                }
				// Login continues only when there is no race connection and the reply has
				// loginCount. A buffered dailyMoney reply is run without touching waitCommand.
				// Then shop.get is requested and made the awaited reply, unless a shop.get is
				// already buffered, in which case that one runs now.
				if(!Global.Server.RaceConnected && data.HasMember("loginCount"))		//с сервисом тайминга коннекта не будет
				{
					GameEventDispatcher.GameEvent(ClientEvent.ResponseUserLogin, data);
					RunCommandFromBuffer("user.dailyMoney", false);
					server.Request("shop.get");				
					RunCommandFromBuffer("shop.get");
					
					// Reads userLogin, which only the parse above sets, on this login reply or an
					// earlier one.
					GATracker.TrackEvent("Page", "Login", userLogin.name + "[" + userLogin.id.ToString() + "]");
				}
				break;
			
			// good
			case "user.setInfo":
				break;
			//--------------------------------------------------------------- base info
			case "shop.get":
				// ShopModule handles ResponseShopGet by storing the data and setting
				// ShopModule.loaded once the car list is not empty.
				GameEventDispatcher.GameEvent(ClientEvent.ResponseShopGet, data);
			
				// Only the first shop.get reply sends the five per-group requests. GetShopItems
				// looks the group ids up in ShopModule data, so it depends on the groups from this
				// reply having already been stored.
				if(!shopGroupsLoaded)
				{
					shopGroupsLoaded = true;
					GetShopItems();
				}
			
				// Until a reply brings cars, the flow keeps awaiting another shop.get. Once
				// loaded, the player is set up and user.info becomes the awaited reply, or runs
				// now if it is already buffered.
				if(ShopModule.loaded)
				{
					Player.SetPlayer();
					RunCommandFromBuffer("user.info");
				}
				else
				{
					RunCommandFromBuffer("shop.get");
				}
				break;
			
			case "user.info":
			    

				GameEventDispatcher.GameEvent( ClientEvent.ResponseUserInfo, data );
					
				// Only the first user.info reply switches to the garage scene, requests app
				// friends and starts the polling coroutine; later replies only raise the event.
				if(!startGame)
				{
					startGame = true;
					
					GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.Main);
					
					SocialNetwork.Provider.RequestAppFriends();
					StartCoroutine(GetOnline());
					
					if(!chatConnected)//касательно отладочной
					{
						chatConnected = true;
						Server.dataLogin["id"] = userLogin.id;
					}
				}
				
				break;
			
			// good
			case "user.moneyOnReturn":
				UIComebackWindow.dataReturn = DataClass.Parse<DC_Return>(data);
				break;			
				
			// good
			case "user.dailyMoney":
				if(!Global.ignore_daily_bonus)
				{
					UIDailyBonus.userDailyMoney = DataClass.Parse<DC_UserDailyMoney>(data);
					GameEventDispatcher.GameEvent(ClientEvent.ResponseDailyMoney);
				}
				// A merge's own login skips only its own bonus.
				Global.ignore_daily_bonus = false;
				break;
				
			// good
			case "user.level":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseUserLevel, data);
				break;
				
			// good
			case "user.list":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseUserList, data);
				break;
				
			// --------------------------------------------------------------- chatting
			// good
			case "chat.add":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseChatAdd, data);
				break;
			
			case "chat.getNetworkInfo":
				// A reply without networkInfo is dropped without storing anything or raising the
				// event.
				DC_ChatMessage dcChat = DataClass.Parse<DC_ChatMessage>(data);
                if ( dcChat.networkInfo == null ) break;

                User.SetUserNetInfo( dcChat.networkInfo );
				GameEventDispatcher.GameEvent(ClientEvent.ResponseChatGetNetworkInfo, dcChat.networkInfo);
				break;
				
			// good
			case "chat.mute":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseChatMute, data);
				break;
				
			// good
			case "chat.muted":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseChatMuted, data);
				break;
				
			// --------------------------------------------------------------- customization
			// good
			case "user.rating":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseUserRating, data);
				break;

			// good
			case "customize.getKey":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseCustomizeGetKey, data);
				break;
				
			// --------------------------------------------------------------- calendar
			// good
			case "calendar.events":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseCalendarEvents, data);
				break;
		
			// --------------------------------------------------------------- buy start
			// good
			case "shop.unlock":
				Request.GetUserInfo();
				Request.ShopGetCarList();
				break;
				
			// good
			case "shop.buy":
				Request.GetUserInfo();
				// The part list is refreshed and the bought-car window shown only when bought_car
				// holds a car; the field is not cleared here.
				if(bought_car != null)
				{
					Request.ShopGetPartList();					
					GameEventDispatcher.GameEvent(ClientEvent.CarShopWindowBuyedShow, bought_car);
				}
				break;
				
			// good
			case "shop.sellCar":
				Request.GetUserInfo();
				break;
				
			// good
			case "user.setCurrentCar":	
				Request.GetUserInfo();
				Request.ShopGetPartList();
				break;
				
			// --------------------------------------------------------------- buy and customize end
			
				
			// --------------------------------------------------------------- garage operations
			// good
			case "garage.giveMoney":
				// Unlike the other garage actions, giveMoney refreshes the player's own info as
				// well as the info of the friend held in Player.curFriend.
				Request.GetUserInfo();
				Request.GetUserInfo(Player.curFriend.id, Player.curFriend.nt);
				
				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_MONEY_SUCCESS");
				// error is reset because the shared message may still hold a code from an earlier
				// failed reply.
				message.error = null;
				
				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);

				GATracker.TrackEvent("Common", "Other garage action", "Give Money");

				break;
			// good
			case "garage.giveBeer":
				Request.GetUserInfo(Player.curFriend.id, Player.curFriend.nt);
				
				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString("GARAGE_OTHER_GIVE_BEER_SUCCESS");
				message.error = null;
				
				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);

				GATracker.TrackEvent("Common", "Other garage action", "Give Beer");

				break;
				
			case "garage.punctureTire":
				Request.GetUserInfo(Player.curFriend.id, Player.curFriend.nt);
				
				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString("GARAGE_OTHER_PUNCTURE_TIRES_SUCCESS");
				message.error = null;
				
				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);
				
				GATracker.TrackEvent("Common", "Other garage action", "Puncture Tires");

				break;
			// good
			case "garage.callCops":
				Request.GetUserInfo(Player.curFriend.id, Player.curFriend.nt);

				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString("GARAGE_OTHER_CALL_COPS_SUCCESS");
				message.error = null;

				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);
				
				GATracker.TrackEvent("Common", "Other garage action", "Call Cops");

				break;
				
			
			case "garage.upgrade":
				Request.GetUserInfo();
				break;
				
			case "customize.setRPM":
				Request.GetUserInfo();
				break;
				
			case "customize.buyRPM":
				Request.GetUserInfo();
				break;
				
			case "customize.setMaxSpeed":
				GATracker.TrackEvent("Page", "Open", "Max Speed change");
				Request.GetUserInfo();
				break;
				
			case "garage.install":
				Request.GetUserInfo();
				break;
				
			// good
            case "garage.repair":
            case "garage.repairAll":
				// Repair replies are applied straight to the user info through UpdateFields
				// instead of requesting it again, and the pending item id is reset to 0.
				Player.buyItemID = 0;
			    Player.UserInfo.UpdateFields( data, true );
				break;
			// --------------------------------------------------------------- garage operations end
				
			// good
			case "garage.steal":
				GATracker.TrackEvent("Common", "Steal", "Steal Succeeded", Convert.ToInt64(data["moneyStolen"]));
				
				GameEventDispatcher.GameEvent(ClientEvent.GarageStealSucceeded, data);
				Request.GetUserInfo();
				
				break;
				
			// good
			case "customize.buyMomentBonus":
				GATracker.TrackEvent("Common", "CPU apply");
				Request.GetUserInfo();
				break;

			case "customize.resetMomentBonus":
				GATracker.TrackEvent("Common", "CPU revert");
				Request.GetUserInfo();
				break;

			// good
			case "shop.buyCarSlot":
				Request.GetUserInfo();
				break;
				
			case "customize.setDisks":
				Request.GetUserInfo();
				break;

			// good
			case "premium.buy":
				Request.GetUserInfo();
				break;

			// good
			case "gamble.get":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseGambleGet, data);
				break;

			// good
			case "gamble.roll":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseGambleRoll, data);
				break;

			case "quest.get":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseQuestGet, data);
				break;

			case "quest.completed":
				// hasFailed is optional; when it is absent or false, the quest counts as
				// completed. Both outcomes then refresh the quest list and the user info.
				if (data.HasMember("hasFailed") && Convert.ToBoolean(data["hasFailed"]))
				{
					GameEventDispatcher.GameEvent(ClientEvent.ResponseQuestFailed, data);
				}
				else
				{
					GameEventDispatcher.GameEvent(ClientEvent.ResponseQuestCompleted, data);
				}
				Request.QuestGet();
				Request.GetUserInfo();
				break;

			case "friend.getEnergyInvites":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseFriendGetEnergyInvites, data);
				break;

			case "user.checkInactive":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseUserCheckInactive, data);
				break;

			case "vinyl.get":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseVinylGet, data);
				break;

			case "race.challenged":
				GameEventDispatcher.GameEvent(ClientEvent.ResponseRaceChallenged, data);
				break;

			case "race.getCount":
				GameEventDispatcher.GameEvent( ClientEvent.ResponseRaceGetCount, data );
				break;

			case "user.checkOnline":
				DC_CheckOnlineGet onlineData = DataClass.Parse<DC_CheckOnlineGet>(data);
				// Each item sets one user's online state and rating. Each reply counts as one
				// portion, and the all-portions event fires when the shared counter reaches 0; for
				// example, a counter of 3 goes 2, 1, 0 over three replies.
				foreach (DC_CheckOnlineGetItem item in onlineData.list)
				{
					User.SetOnline(item.networkid, item.on, item.rating);
				}
				Request.CheckOnlinePortionsCount--;
				if (Request.CheckOnlinePortionsCount == 0)
				{
					GameEventDispatcher.GameEvent(ClientEvent.CheckOnlineAllPortionsReceived);
				}
				break;

			case "user.postWall":
				Request.GetUserInfo();
				break;

			case "common/friendsBlob.get":
				string blob = data["blob"] as string;
				// The blob is treated as text: brackets and quotes are removed and the rest is
				// split on commas, so ["11","22"] yields the ids 11 and 22.
				blob = blob.Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);
				string[] uids = blob.Split(',');
				OnWebAppFriends(uids);
				break;

			case "bank.convert":
			case "bank.convertNetwork":
				Request.GetUserInfo();
				break;
		}
		
		// Buffered replies are drained only when nothing is awaited. The coroutine handles them
		// oldest first, 0.5 seconds apart.
		if(waitCommand == string.Empty && bufferCommands.Count > 0)
		{
			StartCoroutine(StartBufferCommands());
		}
	}

	/// <summary>
	/// Runs the oldest buffered reply of the given type, if any, and reports whether one was found.
	/// With wait true, waitCommand is cleared before the run so the reply passes the check in
	/// OnDataUpdated and its own handling can set the next awaited name. If none is found, that
	/// type becomes the awaited one. With wait false, waitCommand is left unchanged.
	/// </summary>
	bool RunCommandFromBuffer(string comName, bool wait = true)
	{
		if (wait)
			waitCommand = string.Empty;
		foreach (ExpandoObject obj in bufferCommands)
		{
			string com = (string)obj["type"];
			if (com == comName)
			{
				// Removing inside the foreach works only because the method returns right after,
				// before the enumerator moves on.
				bufferCommands.Remove(obj);
				OnDataUpdated(obj);
				return true;
			}
		}
		
		if (wait)
			waitCommand = comName;
		return false;
	}

    IEnumerator StartCommand(ExpandoObject obj)
    {
        yield return new WaitForSeconds(0.1f);
        OnDataUpdated(obj);
    }

    /// <summary>
    /// Takes replies from the front one at a time and removes each before handling it; replies
    /// buffered during the drain are appended and handled in the same loop.
    /// </summary>
    IEnumerator StartBufferCommands()
    {
        while (bufferCommands.Count > 0)
        {
            ExpandoObject obj = bufferCommands[0];
            bufferCommands.RemoveAt(0);
            OnDataUpdated(obj);
            yield return new WaitForSeconds(0.5f);
        }
    }

	/// <summary>
	/// Callback for the race error windows.
	/// </summary>
	void LoadSceneGarage()
	{
		SceneLoader.Load("Main");
	}

	/// <summary>
	/// Callback for the tooManyCars window; it only raises ErrorCodeTooManyCars.
	/// </summary>
	void ShowBuySlotCar()
	{
		GameEventDispatcher.GameEvent(ClientEvent.ErrorCodeTooManyCars);
	}

	/// <summary>
	/// Stores every profile in the friend list as a friend through User.SetUser. When the provider
	/// does not implement the invitable-friends requester, the invitable-friends event is raised
	/// here too.
	/// </summary>
	void OnFriends(DataEventArgs e)
	{
		Debug.Log(">>>> OnFriends:" + ((e != null && e.Data != null) ? e.Data.ToJSONString() : "null"));

		foreach (SocialUserProfile user in (IList)e.Data["data"])
		{
			DC_User dcUser = User.SetUser(user, false, false);
			dcUser.friend = true;
		}

		GameEventDispatcher.GameEvent(ClientEvent.ResponseGetFriends);

		if (!(SocialNetwork.Provider is ISocNetInvitableFriendsRequester))
		{
			GameEventDispatcher.GameEvent(ClientEvent.ResponseGetInvitableFriends);
		}
	}

	/// <summary>
	/// Raises ResponseGetAppFriends before storing the profiles, then marks each profile as an app
	/// friend and asks the server for their online state in portions of at most 50 ids. For
	/// example, 120 app friends are sent as portions of 50, 50 and 20. On VKontakte the friends
	/// blob is also requested while mWebFriendsUids is still null.
	/// </summary>
	void OnAppFriends(DataEventArgs e)
	{
		Debug.Log(">>>> OnAppFriends");
		GameEventDispatcher.GameEvent(ClientEvent.ResponseGetAppFriends);

		if (e != null && e.Data != null && e.Data["data"] != null && ((IList)e.Data["data"]).Count >= 1)
		{
			foreach (SocialUserProfile user in (IList)e.Data["data"])
			{
				DC_User dcUser = User.SetUser(user, false, true);
				dcUser.friend = true;
				dcUser.friendApp = true;
			}

			List<DC_User> friends = User.GetAppFriends();
			Debug.Log(MITStaticExtensions.SetFormating("OnAppFriends: " + friends.Count, "color:magenta"));

			DC_CheckOnlineSend dCheckOnline = new DC_CheckOnlineSend();
			dCheckOnline.list = new List<string>();
			while (friends.Count > 0)
			{
				int friendsCount = friends.Count;
				if (friendsCount > 50)
				{
					friendsCount = 50;
				}

				// count is the size of the current portion; the same send object and list are
				// cleared and refilled for each portion.
				dCheckOnline.count = friendsCount;
				for (int i = 0; i < friendsCount; i++)
				{
					dCheckOnline.list.Add(friends[i].networkInfo.id);
				}

				friends.RemoveRange(0, friendsCount);
				Request.UserCheckOnline(dCheckOnline);
				dCheckOnline.list.Clear();
			}

            if ( mWebFriendsUids == null && SocialNetwork.NetworkType == SocialNetworkType.VKONTAKTE )
            {
                server.Request( "common/friendsBlob.get" );
            }
        }
        else
        {
            // No friend to check: the friend list is built empty.
            GameEventDispatcher.GameEvent(ClientEvent.CheckOnlineAllPortionsReceived);
        }
    }

	List<string> mWebFriendsUids;

    /// <summary>
    /// Keeps the uids from the blob reply and requests their profiles; the ProfilesEvent handler is
    /// subscribed only when there is at least one uid.
    /// </summary>
    void OnWebAppFriends( string[] uids )
    {
        mWebFriendsUids = new List<string>( uids );
        if ( uids.Length <= 0 ) return;

        SocialNetwork.ProfilesEvent += OnWebAppFriendsProfiles;
        SocialNetwork.RequestProfiles( uids );
    }

    /// <summary>
    /// Stores each profile and marks those whose id appears in the blob as app friends. The handler
    /// unsubscribes only after a batch with at least one such id, then sends one online check with
    /// the whole uid list and no count set.
    /// </summary>
    void OnWebAppFriendsProfiles( DataEventArgs e )
    {
        bool refreshFriends = false;

        foreach ( SocialUserProfile user in ( IList )e.Data[ "data" ] )
        {
            DC_User dcUser = User.SetUser( user, false, true );
            if ( mWebFriendsUids.Contains( user.id ) )
            {
                dcUser.friend = true;
                dcUser.friendApp = true;
                refreshFriends = true;
            }
        }

        if ( refreshFriends )
        {
            SocialNetwork.ProfilesEvent -= OnWebAppFriendsProfiles;

            DC_CheckOnlineSend dCheckOnline = new DC_CheckOnlineSend();
            dCheckOnline.list = mWebFriendsUids;
                
            Request.UserCheckOnline( dCheckOnline );
        }
    }

	/// <summary>
	/// Invitable friends are stored as friends but not as app friends.
	/// </summary>
	void OnInvitableFriends(DataEventArgs e)
	{
		Debug.Log(">>>> OnInvitableFriends");
		foreach (SocialUserProfile user in (IList)e.Data["data"])
		{
			DC_User dcUser = User.SetUser(user, false, true);
			
			dcUser.friend = true;
			dcUser.friendApp = false;
		}
		
		GameEventDispatcher.GameEvent(ClientEvent.ResponseGetInvitableFriends);
	}

	/// <summary>
	/// Requests app friends again one second after the first user.info, then every 3000 seconds
	/// until the coroutine stops with this component. Each answer goes through OnAppFriends and
	/// starts new online checks.
	/// </summary>
	IEnumerator GetOnline()
	{
		yield return new WaitForSeconds(1);

		while (true)
		{
		    SocialNetwork.Provider.RequestAppFriends();
			yield return new WaitForSeconds(3000);
		}
	}
	
	/// <summary>
	/// After a successful wall post, reports it to the server and asks for both money fields and
	/// reputation in the reply; that reply then triggers a user info request.
	/// </summary>
	void OnWallPost(DataEventArgs e)
	{
		bool result = Convert.ToBoolean(e.Data["result"]);
		if (result)
		{
			ExpandoObject obj = new ExpandoObject();
			obj["get"] = new string[] { "moneyRU", "moneyEU", "reputation" };
			server.Request("user.postWall", obj);
		}
	}

	/// <summary>
	/// Sends five shop.get requests, one per group, each starting at offset 0. One ExpandoObject is
	/// reused, with only groupID changed between calls; a group name that is not found gives group
	/// id 0.
	/// </summary>
	void GetShopItems()
	{
		ExpandoObject obj = new ExpandoObject();
		obj["offset"] = 0;

		obj["groupID"] = ShopModule.GetGroupID("gadgets");
		server.Request("shop.get", obj);

		obj["groupID"] = ShopModule.GetGroupID("parts");
		server.Request("shop.get", obj);

		obj["groupID"] = ShopModule.GetGroupID("disks");
		server.Request("shop.get", obj);
		
		obj["groupID"] = ShopModule.GetGroupID("colors");
		server.Request("shop.get", obj);
		
		obj["groupID"] = ShopModule.GetGroupID("cars");
		server.Request("shop.get", obj);
	}
}
