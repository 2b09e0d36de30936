/*
 * Sets up the lottery scene: if no MainApp exists yet it spawns the application prefab; otherwise
 * it requests user info, refreshes every localized label, fetches quests and energy invites, and
 * then announces the scene.
 */
using UnityEngine;

public class RootLottery : MonoBehaviour {

	public GameObject application;

	public Transform rootGUI;

	void Start () {
		if(FindObjectOfType<CyroNor.TunerLife.MainApp>() == null) {
			Instantiate(application);
		}
		else {
			Request.GetUserInfo();
			
			LocaleLabel[] labels = GameObject.FindObjectsOfType<LocaleLabel>();
			foreach(LocaleLabel label in labels) {
				label.SetText();			
			}
			
			Request.QuestGet();
			Request.FriendGetEnergyInvites();
			GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.Lottery);
		}
	}
}
