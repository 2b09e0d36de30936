/*
 * Holds the local player's session state on a scene object reached through a lazily cached static
 * instance, and reacts to dispatched game events. SetPlayer must run first: it builds the player's
 * DC_User, which the static UserInfo and NetworkInfo accessors read through. Data-change, scene
 * and friend-garage events funnel into SetCurrentCar, which shows either the visited friend's car
 * or the player's. A purchase sets buyItemID so the next PlayerDataChanged can open a timer or
 * delivery window, and an incoming race challenge becomes an accept/refuse dialog.
 */
using System;
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class Player : GameEvent
{
    /// <summary>
    /// Shop item awaiting its post-purchase window; 0 or less means none, and PlayerDataChanged
    /// clears it.
    /// </summary>
    public static int buyItemID;
    /// <summary>
    /// Gate for SetCurrentCar; until it is true no current car is picked.
    /// </summary>
    public static bool ready;
    private static Player _instance;
    /// <summary>
    /// Friend whose garage is being visited; while set, SetCurrentCar shows that friend's car
    /// instead of the player's.
    /// </summary>
    public static DC_User curFriend;
    public static DC_User goFriendGarage;
    public static DC_User goRace;
    public DC_User data = null;
    /// <summary>
    /// Separate from the NetworkInfo property, which reads data.networkInfo; GetNetInfo returns
    /// this field.
    /// </summary>
    public DC_NetworkInfo networkInfo;
    public DC_Calendar calendar;
    /// <summary>
    /// Kept from the last challenge so Refuse can send it back with the refusal.
    /// </summary>
    private DC_RaceChallenged dataRaceChallenged;

    //--------------------------------------
    //  GET/SET
    //--------------------------------------

    public static Player instance
    {
        get
        {
            // FindObjectOfType runs only while the cache compares equal to null, as on first
            // access or after the object is destroyed.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType(typeof(Player)) as Player;
            }
            return _instance;
        }
    }

    public static void SetPlayer()
    {
        // Builds the player's DC_User from the social network viewer and records its id as
        // User.playerID; UserInfo and NetworkInfo dereference data and need this to have run.
        instance.data = User.SetUser(CyroNor.Social.SocialNetwork.Provider.ViewerInfo, true, true);
        User.playerID = instance.data.id;
    }

    public static DC_NetworkInfo GetNetInfo()
    {
        return instance.networkInfo;
    }

    public static DC_UserInfo GetUserInfo()
    {
        return instance.userInfo;
    }

    public static void SetLotteryWin(DC_LotteryWin lotteryWin)
    {
        // Adds the win's amounts onto the local values and announces the change.
        instance.userInfo.moneyRU += lotteryWin.addMoneyRU;
        instance.userInfo.moneyEU += lotteryWin.addMoneyEU;
        instance.userInfo.reputation += lotteryWin.addReputation;

        GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
    }

    public static DC_User Data { get { return instance.data; } set { instance.data = value; } }
    public static DC_UserInfo UserInfo { get { return instance.data.userInfo; } set { instance.data.userInfo = value; } }
    public static DC_NetworkInfo NetworkInfo { get { return instance.data.networkInfo; } set { instance.data.networkInfo = value; } }
    public DC_UserInfo userInfo { get { return data.userInfo; } }
    /// <summary>
    /// Set only by SetCurrentCar.
    /// </summary>
    public DC_CarData currentCar { get; private set; }
    //--------------------------------------
    //  PUBLIC METHODS
    //--------------------------------------

    public static DC_CarData GetCarByID(int id)
    {
        // Linear search of the player's cars; returns null when no car has that id.
        foreach (DC_CarData cr in UserInfo.cars)
        {
            if (cr.id == id) return cr;
        }
        return null;
    }

    public static DC_User GetUser()
    {
        DC_UserInfo ui = UserInfo;
        return User.GetUser(ui.networkid, ui.networktype);
    }

    //--------------------------------------
    //  PROTECTED METHODS
    //--------------------------------------

    //GameEvent
    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.ResponseUserLogin:
                break;
            case ClientEvent.PlayerDataChanged:
                // A pending non-gadget purchase opens one window: the timer window when the part
                // is not yet among the player's items, or is owned below grade 3 with time left,
                // otherwise the delivery window for that part.
                if (buyItemID > 0)
                {
                    if (!ShopModule.ThisGadget(buyItemID))
                    {
                        DC_CarItemData ci = userInfo.GetCarItemByID(buyItemID);
                        DC_ShopPart ShopPart = ShopModule.GetPartByID(buyItemID);
                        DC_CarItemData ciShopData = ShopPart.carItem;
                        if (ci == null)
                        {
                            GameEventDispatcher.GameEvent(ClientEvent.PartTimerWindowShow);
                        }
                        else
                        {
                            if (ci.grade < 3 && ci.timeLeft != 0)
                            {
                                GameEventDispatcher.GameEvent(ClientEvent.PartTimerWindowShow);
                            }
                            else
                            {
                                GameEventDispatcher.GameEvent(ClientEvent.PartDeliveryWindowShow, ShopPart.stringID);
                            }
                        }
                    }
                }
                // Cleared on every data change, pending purchase or not, so a window opens at most
                // once per purchase.
                buyItemID = 0;
                SetCurrentCar();
                break;
            case ClientEvent.UserCarsChangeCar:
                DC_CarData newItem = (DC_CarData)args[0];
                // Requests a change only when the chosen car differs from the current one; a null
                // car or missing player info is ignored.
                if (userInfo == null || newItem == null) break;
                if (userInfo.currentCarID != newItem.id)
                    Request.ChangeCar(newItem.id);
                break;
            case ClientEvent.FriendGarageEnter:

                break;
            case ClientEvent.UserDataChanged:
                // The visited friend's info has come in after the screen switch: their car shows now.
                if (args[0] == curFriend) SetCurrentCar();
                break;
            case ClientEvent.FriendGarageExit:
                // Dropping curFriend first makes SetCurrentCar fall back to the player's own car.
                curFriend = null;
                SetCurrentCar();
                GameEventDispatcher.GameEvent(ClientEvent.GraffitiUpdate);
                break;
            case ClientEvent.ResponseCalendarEvents:
                // Each response replaces the calendar with a fresh one built from the payload.
                calendar = new DC_Calendar();
                calendar.SetData((ExpandoObject)args[0]);
                break;
            case ClientEvent.SceneSetted:
                // The scene arrives boxed as an int and is cast to the enum.
                GarageSceneType scene = (GarageSceneType)(int)args[0];
                switch (scene)
                {
                    // Login and CarShop leave the current car alone; every other scene refreshes
                    // it, and CarFront also checks whether to offer the rate-game window.
                    case GarageSceneType.Login:
                        break;
                    case GarageSceneType.CarShop:
                        break;
                    default:
                        SetCurrentCar();
                        if (scene == GarageSceneType.CarFront)
                        {
                            CheckRateGameStatus();
                        }
                        break;
                }
                break;
            case ClientEvent.ResponseRaceChallenged:
                // Challenges are shown only when no scene name is recorded or the loaded scene's
                // name lacks Race; during a race they are dropped.
                if (string.IsNullOrEmpty(SceneLoader.loadedSceneName) || !SceneLoader.loadedSceneName.Contains("Race"))
                {

                    RaceChallenged(DataClass.Parse<DC_RaceChallenged>((ExpandoObject)args[0]));
                }
                break;
        }
    }

    void Update()
    {
        // While premium, premiumLeft counts down by each frame's duration in seconds.
        if (data != null && userInfo != null && userInfo.isPremium)
        {
            userInfo.premiumLeft -= Time.deltaTime;
        }
    }

    //--------------------------------------
    //  PRIVATE METHODS
    //--------------------------------------

    private void SetCurrentCar()
    {
        // The ready flag, the player's cars and, when visiting, the friend's cars must all be
        // present; otherwise nothing is picked and no event fires.
        if (!ready) return;
        if (data == null || data.userInfo == null || data.userInfo.cars == null) return;
        // A visited friend's car waits for their info.
        if (curFriend != null && (curFriend.userInfo == null || curFriend.userInfo.cars == null)) return;

        if (curFriend != null && curFriend.userInfo != null)
        {
            // Announces a clone of the friend's car matching currentCarID; with no match
            // currentCar keeps its previous value.
            foreach (DC_CarData cr in curFriend.userInfo.cars)
            {
                if (cr.id == curFriend.userInfo.currentCarID)
                {
                    currentCar = cr.Clone();
                    GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, currentCar);
                    break;
                }
            }
        }
        else
        {
            // A player with no cars is sent to the car shop: the car list window hides, the scene
            // switches, and the shop list refreshes with its buttons locked.
            if (data.userInfo.cars.Count == 0)
            {
                GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowHide);
                GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarShop);
                GameEventDispatcher.GameEvent(ClientEvent.CarShopCarsListUpdate);
                GameEventDispatcher.GameEvent(ClientEvent.CarShopLockButtons);
            }
            else
            {
                // Otherwise the car whose id equals currentCarID is cloned and announced; with no
                // match nothing changes.
                foreach (DC_CarData val in data.userInfo.cars)
                {
                    if (val.id == data.userInfo.currentCarID)
                    {
                        currentCar = val.Clone();
                        GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, currentCar);
                        return;
                    }
                }
            }
        }
    }

    private void RaceChallenged(DC_RaceChallenged data)
    {
        dataRaceChallenged = data;
        // raceType 0 shows 402 as the distance and any other value 1600; betCurrency 1 formats the
        // bet with GetEUR, anything else with GetRUR.
        string dist = "402";
        if (data.raceType != 0) dist = "1600";
        string bet = string.Empty;
        if (data.betCurrency == 1) bet = TextUtil.GetEUR(data.bet);
        else bet = TextUtil.GetRUR(data.bet);

        DC_DialogData dd = new DC_DialogData();
        dd.title = LocaleManager.GetString("RACE_CHALLENGED_HEADER");
        dd.icon = null;
        dd.iconUrl = data.networkinfo.photo_small;
        // Placeholders are replaced verbatim, including the %distacne% key as spelled, so the
        // locale string must use the same keys.
        dd.text = LocaleManager.GetString("RACE_CHALLENGED")
            .Replace("%username%", data.networkinfo.first_name + " " + data.networkinfo.last_name)
            .Replace("%distacne%", dist)
            .Replace("%bet%", bet);
        dd.price = string.Empty;
        dd.iconBorder = false;
        dd.textYes = LocaleManager.GetString("RACE_CHALLENGE_ACCEPT");
        dd.textNo = LocaleManager.GetString("RACE_CHALLENGE_REFUSE");
        dd.callBackYes = Accept;
        dd.callBackNo = Refuse;
        GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, dd);
    }

    void Accept()
    {
        // Sets the global accept flag before loading the Race scene.
        Global.mAcceptChallenge = true;
        SceneLoader.Load("Race");
    }

    void Refuse()
    {
        Global.mAcceptChallenge = false;
        // Sends the challenge stored by RaceChallenged back with the refusal.
        Request.RaceRefuse(dataRaceChallenged);
    }

    private void CheckRateGameStatus()
    {
        // Offers the rate-game window once the repeated race win count is 3 or more.
        if (Global.RepetiteveRaceWinsCount > 2)
        {
            RateGameWindow.Show();
        }
    }
}
