/*
 * Sets up the main scene on start: with no MainApp present it instantiates the application prefab;
 * with one already running it re-requests user info, app friends and quests, resets the chat
 * channel to 0, switches to the car-front view and refreshes graffiti, atlas, localized labels and
 * the RPM display.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Social;
using CyroNor;

public class SceneRoot : GameEvent
{
    public GameObject application;
    public Transform rootGUI;

    private void Start()
    {
        MainApp app = GameObject.FindObjectOfType<MainApp>();

        if (app == null)
        {
            Instantiate(application);
        }
        else
        {
            Request.GetUserInfo();
            SocialNetwork.Provider.RequestAppFriends();
            Global.Server.Chat.Channel = 0;

            GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
            GameEventDispatcher.GameEvent(ClientEvent.GraffitiUpdate);
            GameEventDispatcher.GameEvent(ClientEvent.AtlasChanged);
            LocaleLabel[] localeLables = FindObjectsOfType<LocaleLabel>();
            foreach (LocaleLabel label in localeLables)
            {
                label.SetText(false);
            }
            GameEventDispatcher.GameEvent(ClientEvent.UnderhoodRPMShow);
            Request.QuestGet();
        }
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
    }
}
