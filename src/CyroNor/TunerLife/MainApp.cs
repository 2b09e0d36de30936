/*
 * Starts the game client as a single object that persists across scenes. It loads an XML config
 * from a fixed URL and takes the game server either straight from the config or by a load-weighted
 * pick from a downloaded server list. It also loads the locale strings, and creates and connects
 * the network server once both the locale and the server parameters are known. Server events are
 * wrapped with CreateQueuedListener, and the queue is processed in Update. After login it may look
 * up the Game Center account and offer the account-choice window. Shared state lives in
 * mServerParameters, mLocaleLoaded and static Global and AppConfig fields.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using CyroNor;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using CyroNor.Snipe;
using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.Analytics;

namespace CyroNor.TunerLife
{
    public class MainApp : ServerEventQueueMonoBehaviour
    {
        private const string CONFIG_URL = "http://cdn.game-host.example/tl2/game_mobile.config";
        private const string CLIENT_FOLDER_URL = "http://cdn.game-host.example/tl2/%locale%/client/";

        private const int NETWORK_ID_VK = 1;
        private const int NETWORK_ID_ANDROID = 100;

        /// <summary>
        /// Set by the first Awake and cleared by DestroyInstance, so a later Awake can make a new
        /// instance.
        /// </summary>
        static MainApp mInstance;
        public static string network_type;
        public static string locale;

        /// <summary>
        /// Copied from the inspector field m_AutoLogin in Start.
        /// </summary>
        public static bool autoLogin;

        /// <summary>
        /// userProfile and loginPass are read by Login and RegisterUser. If userProfile is still
        /// null when the connection succeeds, Login sends nothing.
        /// </summary>
        public static SocialUserProfile userProfile;
        public static string loginPass;

        public GameObject bgRace;

        public bool m_AutoLogin;
        public static bool music;
        public static bool sound = true;

        private CyroNor.TunerLife.Net.Server mServer;
        private CyroNor.TunerLife.Net.ServerParameters mServerParameters;
        private int screenSize;

        /// <summary>
        /// One half of the startup rendezvous: InitServerParameters starts the network only once
        /// this is true.
        /// </summary>
        private bool mLocaleLoaded = false;

        /// <summary>
        /// Stored so the handlers can be unsubscribed later. Setting them back to null also marks
        /// each one-shot step as done.
        /// </summary>
        private Server.ServerEventHandler mCheckSecondAccountServerDataHandler;
        private Server.ServerEventHandler mCheckSecondAccountPersUpdatedHandler;

		public static MainApp Instance
		{
			get
			{
                return mInstance;
			}
		}

		private void Awake()
		{
			// Runs before the duplicate check, so a duplicate that is about to be destroyed also
			// hides its loading background.
			bgRace.SetActive(false);
            if(mInstance != null)
            {
                Destroy(gameObject);
                return;
            }
            mInstance = this;

            // The suffix comes from the tick count at startup, so it differs between runs of the
            // app.
            Global.AntiCacheURLSuffix = "?v=" + System.Environment.TickCount;

            DontDestroyOnLoad(gameObject);
		}

        /// <summary>
        /// Disconnects and clears the static Request and Response server references before
        /// destroying the object. MergeAccounts.Start calls this before it reconnects on its own
        /// client.
        /// </summary>
        public static void DestroyInstance()
        {
            if(mInstance != null)
            {
                if(mInstance.mServer != null)
                {
                    mInstance.mServer.Disconnect();
                    mInstance.mServer = null;
                    Request.server = null;
                    Response.server = null;
                }

			    GameObject instanceObject = mInstance.gameObject;
			    if(instanceObject != null)
			    {
				    Destroy(instanceObject);
			    }

                mInstance = null;
            }
        }

        /// <summary>
        /// When scene index 1 loads while a server exists, this sets the garage view to the car
        /// front and refreshes the character data.
        /// </summary>
        private void OnLevelWasLoaded(int level)
        {
            Debug.Log("OnLevelWasLoaded", level.ToString());
            if(level == 1 && Global.Server != null)
            {
                GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
                Global.Server.Pers.Update();
            }
        }

		// Use this for initialization
		private void Start ()
		{
            autoLogin = m_AutoLogin;
		}

        private void OnSocNetAppFriends(DataEventArgs e)
        {
            Debug.Log("[Main] OnSocNetAppFriends()");
            Debug.Log("SocNet app friends " + e.Data.ToJSONString());
        }


        /// <summary>
        /// Entry point for loading: nothing is fetched until this is called.
        /// </summary>
        public void InitApp()
        {
            Debug.Log("InitApp (loading config)", CONFIG_URL);
            StartCoroutine(WaitForLoadConfig());
            Debug.Log("Started_finish");
        }


        private void LoadLocale(string url)
        {
            StartCoroutine(WaitForLoadLocaleStrings(url));
        }

        /// <summary>
        /// The download failing leaves mLocaleLoaded false. The network is still started here
        /// whenever a port has already been set. This covers the case where the server parameters
        /// arrived before the strings.
        /// </summary>
        private IEnumerator WaitForLoadLocaleStrings(string url)
        {
            WWW loader = new WWW(url);
            yield return loader;

            if(loader.isDone && loader.error == null)
            {
                Debug.Log("strings loader finished " + loader.bytes.Length);

                LocaleManager.SetLocaleData(loader.text);
                mLocaleLoaded = true;

                Debug.Log("strings loaded");
            }

            loader.Dispose();

            if(mServerParameters != null && mServerParameters.Port > 0)
            {
                InitNetwork(mServerParameters);
            }
        }


        /// <summary>
        /// On a download error nothing is parsed, so no server and no locale are set up.
        /// </summary>
        private IEnumerator WaitForLoadConfig()
        {
            WWW loader = new WWW(CONFIG_URL);
            yield return loader;

            if(loader.isDone && loader.error == null)
            {
                Debug.Log("config loaded.... parsing");
                ParseConfig(loader.text);
            }

            loader.Dispose();
        }

        private void LoadPostImagesConfig(string url)
        {
            WWW loader = new WWW(url);
            StartCoroutine(WaitForLoadPostImagesConfig(loader));
        }

        /// <summary>
        /// Waits for the download, then stores the root "postimages" element. XmlResolver is null
        /// so external resources referenced by the XML are not resolved.
        /// </summary>
        private IEnumerator WaitForLoadPostImagesConfig(WWW loader)
        {
            yield return loader;

            XmlDocument config_doc = new XmlDocument();
            config_doc.XmlResolver = null;
            config_doc.LoadXml(loader.text);
            Global.postImagesConfig = config_doc["postimages"];
        }


        /// <summary>
        /// A missing element throws. The catch only logs it, so the steps after the failing one are
        /// skipped, and the values assigned before it stay set.
        /// </summary>
        private void ParseConfig(string config_string)
        {
            try
            {
                XmlDocument config = new XmlDocument();
                config.XmlResolver = null;
                config.LoadXml(config_string);
                XmlNode game = config["game"];

                mServerParameters = new ServerParameters();

                // With a list URL the server is chosen later by LoadServerList; otherwise host and
                // port are read directly and may start the network at once.
                XmlNode server_list_url_node = game["server"]["list"];
                if(server_list_url_node != null && !string.IsNullOrEmpty(server_list_url_node.InnerText))
                {
                    StartCoroutine(LoadServerList(server_list_url_node.InnerText));
                }
                else
                {
                    InitServerParameters(game["server"]["host"].InnerText, Convert.ToInt32(game["server"]["port"].InnerText));
                }

        		// The client folder always has its locale placeholder replaced with "en", whatever
        		// the current locale is.
        		AppConfig.ClientServerAddress = CLIENT_FOLDER_URL.Replace("%locale%", "en");
                AppConfig.ResourceServerAddress = game["resourceserver"]["address"].InnerText;
                AppConfig.UploadServerAddress = game["uploadserver"]["address"].InnerText;
                AppConfig.locale = locale;

                // Shortened to the first two characters, for example "ru_RU" becomes "ru". A null
                // or one-character locale throws and ends up in the catch.
                mServerParameters.Locale = locale.Substring(0, 2);
                locale = mServerParameters.Locale;

                string host = game["host"].InnerText.Trim();

                // The path uses UILoginLocalization.localization, not the locale field set just
                // above.
                string locale_path = host + "/locale/" + UILoginLocalization.localization + "/strings.properties";
                Debug.Log("Loading locale: " + locale_path);
                LoadLocale(locale_path);

                // Post images are loaded only when the path and config nodes both exist and the
                // config URL is not empty.
                if(game["postimages"] != null && game["postimages"]["path"] != null && game["postimages"]["config"] != null &&
                    game["postimages"]["config"].InnerText != string.Empty)
                {
                    Global.WALL_POST_IMAGES_PATH = game["postimages"]["path"].InnerText;
                    LoadPostImagesConfig(game["postimages"]["config"].InnerText);
                }
            }
            catch(Exception e)
            {
                Debug.Log("Config parsing error: " + e.Message);
            }

            Debug.Log("config parsing finshed");
        }

        /// <summary>
        /// Also copies host and port to AppConfig; MergeAccounts reconnects with those values. The
        /// network starts here only if the locale is already loaded; otherwise
        /// WaitForLoadLocaleStrings starts it.
        /// </summary>
        private void InitServerParameters(string host, int port)
        {
            mServerParameters.Host = host;
            mServerParameters.Port = port;
            mServerParameters.NetworkType = SocialNetwork.NetworkType.id;

            AppConfig.serverHost = mServerParameters.Host;
            AppConfig.serverPort = mServerParameters.Port;

            if(mLocaleLoaded)
            {
                InitNetwork(mServerParameters);
            }
        }

        private IEnumerator LoadServerList(string url)
        {
            WWW loader = new WWW(url);
            yield return loader;

            Debug.Log("Servers list loaded... parsing");

            try
            {
                // The response is wrapped as the value of "list" so the parser returns an object
                // whose "list" entry is an ArrayList.
                string json = "{\"list\":" + loader.text + "}";
                ExpandoObject servers = ExpandoObject.FromJSONString(json);

                var list = servers["list"] as ArrayList;
                var servers_list = list.Cast<ExpandoObject>().ToList();
                if(servers_list == null || servers_list.Count < 1)
                {
                    Debug.LogError("Servers list is empty");
                    yield break;
                }

                // Total player count over all servers, taken from each "cnt" field.
                int sum_load = 0;
                foreach(var server in servers_list)
                {
                    sum_load += Convert.ToInt32(server["cnt"]);
                }

                ExpandoObject server_data = null;
                // If the average load is under 2, the pick is uniform. For example, 3 servers with
                // cnt 1, 0 and 2 give a sum of 3, which is under 6.
                if(sum_load < servers_list.Count * 2)                   // все серверы пусты
                {
                    server_data = servers_list[UnityEngine.Random.Range(0, servers_list.Count)];
                }
                else
                {
                    // With more than two servers, the first one whose share is at most half the
                    // average share wins. For cnt 10, 50, 60 and 80 the sum is 200 and the limit
                    // is 0.5/4 = 0.125, so the first server (10/200 = 0.05) is chosen.
                    if(servers_list.Count > 2)
                    {
                        foreach(var server in servers_list)
                        {
                            if(Convert.ToSingle(server["cnt"]) / sum_load <= 0.5f / servers_list.Count)     // есть сервера легче половины среднего
                            {
                                server_data = server;
                                break;
                            }
                        }
                    }

                    if(server_data == null)
                    {
                        // Weighted pick after sorting by load. Each server gets the weight sum
                        // minus its cnt, so lighter servers are likelier. The weights total
                        // (n-1)*sum, which is the random range. For cnt 30 and 70 (sum 100), rnd
                        // in [0,70) picks the first server and [70,100) picks the second.
                        servers_list.Sort((x, y) => Convert.ToInt32(x["cnt"]) - Convert.ToInt32(y["cnt"]));
                        int rnd = UnityEngine.Random.Range(0, (servers_list.Count - 1) * sum_load);
                        int lower = 0;
                        foreach(var server in servers_list)
                        {
                            int higher = lower + sum_load - Convert.ToInt32(server["cnt"]);
                            if(rnd >= lower && rnd < higher)
                            {
                                server_data = server;
                                break;
                            }
                            lower = higher;
                        }
                    }

                    // Reached with a single server: the range is Range(0,0), which yields 0, and
                    // that server's interval [0,0) is empty. The last entry, the heaviest after
                    // sorting, is then used.
                    if(server_data == null)
                    {
                        server_data = servers_list[servers_list.Count - 1];
                    }
                }

                // Bad host or port values throw and are logged by the catch, and no network is
                // started.
                InitServerParameters(Convert.ToString(server_data["host"]), Convert.ToInt32(server_data["port"]));

                Debug.Log("Servers list parsing finished");
            }
            catch(Exception e)
            {
                Debug.LogError("Error parsing servers list: " + e.Message);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Runs the base class queue processing each frame; the server handlers in this class
            // are all registered through CreateQueuedListener.
            ProcessEventQueue();
        }

        /// <summary>
        /// Does nothing when there is no instance or no bgRace assigned.
        /// </summary>
        public static void showLoading(bool active)
        {
            if(mInstance != null && mInstance.bgRace != null)
            {
                mInstance.bgRace.SetActive(active);
            }
        }

        /// <summary>
        /// Handlers are attached before Connect so the connection result is not missed. The
        /// Response and Request components are looked up in the loaded scene and bound to this
        /// server.
        /// </summary>
        private void InitNetwork(ServerParameters server_params)
        {
            mServer = new CyroNor.TunerLife.Net.Server(server_params);
            mServer.LoginFailed += CreateQueuedListener(OnLoginFailed);
            mServer.ConnectionSucceeded += CreateQueuedListener(OnConnected);
            mServer.ConnectionFailed += CreateQueuedListener(OnConnectionFailed);
            mServer.LoginSucceeded += CreateQueuedListener(OnLogin);
            mServer.QuestCompleted += CreateQueuedListener(OnQuestCompleted);

            // establish connection to server
            mServer.Connect();

            Global.Server = mServer;

            Debug.Log("Connecting...");

            if (SocialNetwork.Initialized)
            {
                Debug.Log("SocialNetwork.Initialized for Init < " + SocialNetwork.NetworkType.StringID + " >");
            }

            FindObjectOfType<Response>().Init(mServer);
            FindObjectOfType<Request>().Init(mServer);

            // The VK provider cast is done only for network id 1, where the photo album is
            // prepared with a localized title.
            if(SocialNetwork.NetworkType.Equals(NETWORK_ID_VK))
            {
                (SocialNetwork.Provider as VKProvider).InitAppAlbum(LocaleManager.GetString("VK_PHOTO_ALBUM_TITLE"));
            }
        }

        /// <summary>
        /// Login is sent as soon as the connection is reported.
        /// </summary>
        private void OnConnected(DataEventArgs e)
        {
            GameEventDispatcher.GameEvent(ClientEvent.ServerConnected);
             Login();
        }

        /// <summary>
        /// Registration is tried only when errorCode begins with "userNotFound"; any other failure
        /// is just logged.
        /// </summary>
        protected void OnLoginFailed(DataEventArgs e)
        {
            Debug.Log("[Main] OnLoginFailed()");
            ExpandoObject res = e.Data;
            if(res != null && ((string) res["errorCode"]).IndexOf("userNotFound") == 0)
            {
                RegisterUser();
            }
        }

        private void RegisterUser()
        {
            // Account name is the network string id followed by the profile id, and the gender
            // flag is true only for MALE.
            mServer.RegisterUser(SocialNetwork.NetworkType.StringID + userProfile.id, loginPass, userProfile.gender == (int)GameConst.GENDER_TYPE.MALE, userProfile.id);
        }

        private void OnConnectionFailed(DataEventArgs e)
        {
            Debug.Log("Connection failed");
            GameEventDispatcher.GameEvent(ClientEvent.ServerConnectFail);
        }

        /// <summary>
        /// The analytics user ID is set before the checks, so it is set even when no login request
        /// goes out.
        /// </summary>
        public void Login()
        {
            GATracker.SetUserID(SocialNetwork.ViewerProfile.CombinedUserID);
            if (mServer != null && mServer.Connected && userProfile != null)
            {
                mServer.LoginMD5(generateSocNetLoginName(), loginPass, userProfile.id);
            }
        }

        /// <summary>
        /// For example, a network whose StringID is "VK" gives "$VK$".
        /// </summary>
        protected string generateSocNetLoginName()
        {
            return "$" + SocialNetwork.NetworkType.StringID + "$";
        }

        /// <summary>
        /// For networks other than id 100 with a Game Center provider, the second-account check
        /// waits for the next character info update before sending anything.
        /// </summary>
        private void OnLogin(DataEventArgs e)
        {
            if (SocialNetwork.Initialized)
            {
                Global.Server.SetUserNetworkData(SocialNetwork.ViewerProfile.ToObject());

                if(!SocialNetwork.NetworkType.Equals(NETWORK_ID_ANDROID) && Global.mGameCenterSocialProvider != null)
                {
                    Debug.Log("[MainApp] OnLogin -- Request GC account info".SetFormating("color:blue;style:b"));

                    mCheckSecondAccountPersUpdatedHandler = CreateQueuedListener(OnCheckSecondAccountPersUpdated);
                    mServer.PersInfoUpdated += mCheckSecondAccountPersUpdatedHandler;
                }
            }
        }

        /// <summary>
        /// The null check drops any call that was already queued after the one-shot handler was
        /// removed.
        /// </summary>
        private void OnCheckSecondAccountPersUpdated(DataEventArgs e)
        {
            if(mCheckSecondAccountPersUpdatedHandler == null)
            {
                return;
            }

            Debug.Log("[MainApp] OnCheckSecondAccountPersUpdated -- Request GC account info".SetFormating("color:blue;style:b"));

            mServer.PersInfoUpdated -= mCheckSecondAccountPersUpdatedHandler;
            mCheckSecondAccountPersUpdatedHandler = null;

            mCheckSecondAccountServerDataHandler = CreateQueuedListener(OnCheckSecondAccountServerData);
            mServer.DataReceived += mCheckSecondAccountServerDataHandler;
            mServer.Pers.Request(Global.mGameCenterSocialProvider.ViewerID, Global.mGameCenterSocialProvider.NetworkType.StringID);
        }


        /// <summary>
        /// Other messages are ignored and the handler stays subscribed. It is removed only on a
        /// user.info reply for the Game Center viewer's id and type, and the window follows only if
        /// errorCode is "ok".
        /// </summary>
        private void OnCheckSecondAccountServerData(DataEventArgs e)
        {
            if(mCheckSecondAccountServerDataHandler == null)
            {
                return;
            }

            string data_type = (string)e.Data["type"];

            Debug.Log(("[MainApp] OnCheckSecondAccountServerData " + data_type).SetFormating("color:blue"));

            if(data_type == "user.info" && (string)e.Data["networkid"] == Global.mGameCenterSocialProvider.ViewerID && (string)e.Data["networktype"] == Global.mGameCenterSocialProvider.NetworkType.StringID)
            {
                Debug.Log("[MainApp] OnCheckSecondAccountServerData user.info".SetFormating("color:blue;style:b"));

                mServer.DataReceived -= mCheckSecondAccountServerDataHandler;
                mCheckSecondAccountServerDataHandler = null;

                string error_code = (string) e.Data["errorCode"];
                Debug.Log("[MainApp] OnCheckSecondAccountServerData " + error_code);

                if(error_code == "ok")
                {
                    DC_User user = new DC_User(Global.mGameCenterSocialProvider.ViewerID, Global.mGameCenterSocialProvider.NetworkType.StringID);
                    user.userInfo = DataClass.Parse<DC_UserInfo>(e.Data);
                    user.SetProfile(Global.mGameCenterSocialProvider.ViewerProfile, true);

                    StartCoroutine(WaitPersInfoAndShowChooseAccount(user));
                }
            }
        }

        /// <summary>
        /// Polls every fixed update until the player data and user info exist and reputation is at
        /// least 1. Only then are both accounts shown.
        /// </summary>
        private IEnumerator WaitPersInfoAndShowChooseAccount(DC_User user_data)
        {
            Debug.Log("[MainApp] OnLogin -- WaitPersInfoAndShowChooseAccount".SetFormating("color:blue;style:b"));

            while (Player.Data == null || Player.UserInfo == null || Player.UserInfo.reputation < 1)
            {
                yield return new WaitForFixedUpdate();
            }

            Debug.Log("[MainApp] OnLogin -- UIChooseAccountWindow.Show".SetFormating("color:blue;style:b"));
            UIChooseAccountWindow.Show(Player.Data, user_data);
        }

        /// <summary>
        /// The window and the analytics event need both the reply to have "name" and its nested
        /// "quest" object to have "name".
        /// </summary>
        private void OnQuestCompleted(DataEventArgs e)
        {
            var response = e.Data;
            if (response != null && response.HasMember("name"))
            {
                var quest = response != null ? response["quest"] as ExpandoObject : null;
                if (quest != null && quest.HasMember("name"))
                {
                    QuestCompleteWindow.Show(quest);
                    GATracker.TrackEvent("Quests", "Quest completed", (string)quest["name"]);
                }
            }
        }

        /// <summary>
        /// Disconnects any live server and flushes PlayerPrefs to disk before exit.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (Global.Server != null)
            {
                Global.Server.Disconnect();
            }

            PlayerPrefs.Save();
        }

        private void ShowPhotoMagazine()
        {
            PhotoMagazineWindow.Show();
        }
    }
}
