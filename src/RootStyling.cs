/*
 * Sets up the styling scene. Without a MainApp it spawns the application prefab; otherwise it
 * requests user info and quests, refreshes every LocaleLabel and announces the Styling scene.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;

public class RootStyling : MonoBehaviour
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
			foreach (LocaleLabel label in labels)
			{
				label.SetText(false);
			}
			Request.QuestGet();
			
			GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.Styling);
		}
    }


}
