/*
 * Sets up the party scene: with no MainApp in the scene it instantiates the application prefab;
 * otherwise it refreshes user info, relocalizes every LocaleLabel, requests quests and announces
 * the Party scene.
 */
using CyroNor.TunerLife;
using UnityEngine;

public class RootParty : MonoBehaviour
{
    public GameObject application;
    public Transform rootGUI;

    private void Start()
    {
        if (FindObjectOfType<MainApp>() == null)
        {
            Instantiate(application);
        }
        else
        {
            Request.GetUserInfo();
            LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
            foreach (var label in labels)
            {
                label.SetText();
            }
            Request.QuestGet();
            GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.Party);
        }
    }
}
