/*
 * Sets up the parts shop scene on start: with no MainApp present it spawns the application prefab,
 * otherwise it requests user info, refreshes locale labels, requests quests and announces the
 * PartsShop scene.
 */
using UnityEngine;

using CyroNor.TunerLife;

public class RootPartsShop : MonoBehaviour
{
    public GameObject application;
    public Transform rootGUI;

    void Start ()
    {
        if (FindObjectOfType<MainApp>() == null)
            Instantiate(application);

        else
        { 
            Request.GetUserInfo();

            LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
            foreach (LocaleLabel item in labels)
            {
                item.SetText(false);
            }

            Request.QuestGet();

            GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.PartsShop);
        }
    }
}
