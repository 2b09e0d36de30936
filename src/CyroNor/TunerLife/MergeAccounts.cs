using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CyroNor.Snipe;

namespace CyroNor.TunerLife
{
    /*
        Params in request:
        * primaryNetworkType - Тип исходной социальной сети (VK, AN, ...)
        * primaryNetworkID - Идентификатор в исходной социальной сети
        * primaryPassword - пароль исходной учётной записи

        * secondaryNetworkType - Тип выбранной (втоирчной) социальной сети (OD, FB, ...)
        * secondaryNetworkID - Идентификатор во вторичной социальной сети

        * newNetworkType - Тип социальной сети, в которую выполняется объединение (VK, FB, AN, ...) - та же, что одна из соц. сетей выше
        * useSecondaryPassword - отсылать вторичный пароль для исходной учётной записи (для входа в систему)
    */

#if UNITY_IPHONE
    using CyroNor.Snipe.iOS;
#endif

    public class MergeAccounts : MonoBehaviour
    {
        public const string SCENE_NAME = "MergeAccounts";

        public static string primaryNetworkType = null;
        public static string primaryNetworkID;

        public static string secondaryNetworkType;
        public static string secondaryNetworkID;

        private SnipeClient mClient;
        private ExpandoObject mRequestParams;
        private static bool mJustShowLoginScreen = false;

        private string mSceneNameToLoad = string.Empty;

        private bool mNeedRetry = false;

        // Use this for initialization
        void Start()
        {
            Debug.Log("[MergeAccounts] Start");

            if(Global.Server != null)
            {
                Debug.Log("[MergeAccounts] Disconnect");

                Global.Server.Disconnect();
                Global.Server = null;
            }

            Global.ignore_daily_bonus = true;

            Debug.Log("[MergeAccounts] Destroying MainApp");
            MainApp.DestroyInstance();

            Debug.Log("[MergeAccounts] Destoyed");


            if(mJustShowLoginScreen)
            {
                Debug.Log("[MergeAccounts] JustShowLoginScreen");
                mJustShowLoginScreen = false;

                PlayerPrefs.DeleteKey("last_login_network");
                UnityEngine.SceneManagement.SceneManager.LoadScene("Main");

                return;
            }

            Debug.Log("[MergeAccounts] Wait and call connect");

            Invoke("Connect", 2.0f);
        }

        private void Connect()
        {
            Debug.Log("[MergeAccounts] Connect");

            mClient = new SnipeClient();
            mClient.ConnectionSucceeded += OnConnected;
            mClient.ConnectionFailed += OnConnectionFailed;
            mClient.Connect(AppConfig.serverHost, AppConfig.serverPort);
        }

        private void OnConnected(DataEventArgs data)
        {
            Debug.Log("[MergeAccounts] OnConnected - primary - " + primaryNetworkType + "; secondary - " + secondaryNetworkType);

            mClient.ConnectionSucceeded -= OnConnected;
            mClient.DataReceived += OnServerData;

            mRequestParams = new ExpandoObject();

            mRequestParams["primaryNetworkType"] = primaryNetworkType;
            mRequestParams["primaryNetworkID"] = primaryNetworkID;

            mRequestParams["secondaryNetworkType"] = secondaryNetworkType;
            mRequestParams["secondaryNetworkID"] = secondaryNetworkID;

            if(primaryNetworkType == "AN")
            {
                mRequestParams["newNetworkType"] = secondaryNetworkType;
                mRequestParams["useSecondaryPassword"] = true;
            }
            else
            {
                mRequestParams["newNetworkType"] = primaryNetworkType;
                mRequestParams["useSecondaryPassword"] = false;
            }

            mRequestParams["primaryPassword"] = UILogin.GeneratePassword(primaryNetworkID);

            mClient.SendRequest("common/mobile.moveUser", mRequestParams);
        }

        private void OnConnectionFailed(DataEventArgs data)
        {
            Debug.Log("[MergeAccounts] OnConnectionFailed");
            // Back to Main, as after a refused merge, rather than stay on this screen.
            mSceneNameToLoad = "Main";
        }


        private IEnumerator WaitAndRetry()
        {
            yield return new WaitForSeconds(1.5f);
            mClient.SendRequest("common/mobile.moveUser", mRequestParams);
        }

        private void OnServerData(DataEventArgs data)
        {
            string data_type = (string)data.Data["type"];
            if(data_type == "common/mobile.moveUser")
            {
                string error_code = (string) data.Data["errorCode"];

                if(error_code.Contains("UserOnline"))
                {
                    mNeedRetry = true;
                    return;
                }

                mClient.ConnectionFailed -= OnConnectionFailed;
                mClient.DataReceived -= OnServerData;
                mClient.Disconnect();

            	mSceneNameToLoad = "Main";
            }
        }

        public static void ShowLoginScreen()
        {
            mJustShowLoginScreen = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene(SCENE_NAME);
        }

        private void Update() 
        {
            if(!string.IsNullOrEmpty(mSceneNameToLoad))
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(mSceneNameToLoad);
                mSceneNameToLoad = string.Empty;
            }
            else if(mNeedRetry)
            {
                mNeedRetry = false;
                StartCoroutine(WaitAndRetry());
            }
        }
    }
}
