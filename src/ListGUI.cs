/*
 * Rebuilds the screen for one garage scene type. Each instance owns a list of UI objects, a
 * background name and an optional vinyl object; when SceneSet names its type, it asks LoaderFade
 * to show and queues SetScene to run once the screen is covered. The static curScene records the
 * scene last built, which GarageScene checks to decide which instance reacts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ListGUI : GameEvent
{
    public GarageSceneType scene;
    public List<GameObject> list;
    public string backName;
    public GameObject vinyl;
    public static GarageSceneType curScene;
    private string sceneName;

    private void Start()
    {
        this.sceneName = this.scene.ToString();
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        if (eName != ClientEvent.SceneSet)
        {
            return;
        }
        this.sceneName = this.scene.ToString();
        if (this.scene == ((GarageSceneType)args[0]))
        {
            GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeShow, new object[] { new Action(this.SetScene) });
        }
    }

    /// <summary>
    /// Rebuilding is skipped only when the same scene is requested again for the player's own
    /// garage; a pending friend visit is promoted to curFriend first, so the same scene requested
    /// for a friend still rebuilds.
    /// </summary>
    private void SetScene()
    {
        Debug.Log("SetScene -- " + this.sceneName + " current = " + curScene.ToString());
        if (Player.goFriendGarage != null)
        {
            Player.curFriend = Player.goFriendGarage;
            Player.goFriendGarage = null;
        }
        if ((scene == curScene) && (Player.curFriend == null))
        {
            GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide, new object[0]);
        }
        else
        {
            curScene = scene;
            Root root = base.GetComponent<Root>();
            root.Clear();
            foreach (GameObject item in list)
            {
                if (item != null)
                {
                    root.AddObject(item, this.scene == GarageSceneType.Main);
                }
            }
            root.rootBackGUI.gameObject.SetActive(false);
            // The Main scene with no cars gets no background, and an empty backName never loads
            // one.
            if (((scene != GarageSceneType.Main) || (Player.GetUserInfo().cars.Count != 0)) && (backName != string.Empty))
            {
                GarageScene back = Resources.Load<GarageScene>("UI/Backs/" + backName);
                Lib.AddObject<GarageScene>(back, root.rootBackGUI);
                root.rootBackGUI.gameObject.SetActive(true);
            }
            if (vinyl != null)
            {
                Lib.AddObject(vinyl, root.rootVinyls);
            }

            // Building any scene other than Main drops the open-hood state.
            if (scene != GarageSceneType.Main)
            {
                GarageScene.underSet = false;
            }
            GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, new object[] { scene });

            // Main redirects: with no cars to the car shop with its buttons locked, otherwise to
            // the front view. After a race, user info is requested at once and app friends two
            // seconds later.
            if (scene == GarageSceneType.Main)
            {
                Player.ready = true;
                if (Player.GetUserInfo().cars.Count == 0)
                {
                    GameEventDispatcher.GameEvent(ClientEvent.SceneSet, new object[] { GarageSceneType.CarShop });
                    GameEventDispatcher.GameEvent(ClientEvent.CarShopLockButtons, new object[0]);
                }
                else
                {
                    GameEventDispatcher.GameEvent(ClientEvent.SceneSet, new object[] { GarageSceneType.CarFront });
                }
                if (GarageScene.raceFinished)
                {
                    GarageScene.raceFinished = false;
                    Request.GetUserInfo();
                    StartCoroutine(this.FriendsRequest());
                }
            }

            LocaleLabel [] labels = (LocaleLabel[])FindObjectsOfType(typeof(LocaleLabel));
            foreach (LocaleLabel label in labels)
            {
                label.SetText(false);
            }
        }
    }

    private System.Collections.IEnumerator FriendsRequest()
    {
        yield return new WaitForSeconds(2f);
        CyroNor.Social.SocialNetwork.Provider.RequestAppFriends();
    }
}
