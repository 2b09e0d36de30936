/*
 * Context menu for a friend entry. The show event stores the DC_User and fades the menu in at the
 * mouse position. Its three actions open the friend's garage, challenge the friend to a race or
 * open the friend's network link. Each action first hides the menu and the friend list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CyroNor.TunerLife;
using CyroNor.Utils;

// Pop-Up menu at Friends window
public class UIPopUp : GameEvent {
	public DC_User user;	// Friend information

	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------

	// Обработка сообщений GameEvent
	public override void OnGameEvent(ClientEvent eName, params object[] args){
		switch(eName){
		case ClientEvent.PopUpShow:
			user = (DC_User)args[0];
			Show();
			break;
        case ClientEvent.PopUpHide:
			Hide();
			break;
		}
	}
	//--------------------------------------
	
	// Показать форму
	public void Show(){
		// The cursor's screen position is converted to world space through the UI camera that
		// handled the current input.
		transform.position = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		GetComponent<TweenAlpha>().PlayForward();
		GetComponent<TweenScale>().PlayForward();
	}
	//--------------------------------------
	
	// Скрыть форму
	public void Hide(){
		GetComponent<TweenAlpha>().PlayReverse();
		GetComponent<TweenScale>().PlayReverse();
	}
	//--------------------------------------
	
	// "Garage" press
	public void FriendGarage(){
		// Hide pop-up
		Hide();

        // Hide friend window
        GameEventDispatcher.GameEvent(ClientEvent.FriendListHide);
        GameEventDispatcher.GameEvent(ClientEvent.LotteryWinnersHide);

		// On race
		if(SceneManager.GetActiveScene().name == "Race") {
			// In the race scene, the friend is stored for later and the race's exit handler runs
			// instead of going straight to the garage.
			Player.goFriendGarage = user;
			FindObjectOfType<RaceScript>().OnButtonExit();
		}
		// First click
		else if(user.userInfo == null || user.userInfo.id <= 0) {
			// Get friend data
            if (user.networkInfo != null) {
                // With no loaded user info (null or an id of 0 or below), the friend becomes
                // current, their info is requested and the Main scene loads; without network info
                // nothing further happens.
                Player.curFriend = user;
                Request.GetUserInfo(user.networkInfo.id, user.networkInfo.netid);
                // Hide friend info
                GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
                SceneLoader.Load("Main");
            }
        }
		else {
			// The friend has no car
			if(user.userInfo.carID == 0){
				// Hide friend info
				GameEventDispatcher.GameEvent(ClientEvent.FriendGarageExit);
				// Show window
				DC_Message message = new DC_Message();
				// A friend whose car ID is 0 gets a system message through the message window
				// instead of a garage view.
				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString("GARAGE_USER_HAS_NO_CAR");
				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message);
			}
			else {
                // A friend with known info and a car: info is requested again and the garage view
                // is set, without loading a scene.
                Player.curFriend = user;
                Request.GetUserInfo(user.networkInfo.id, user.networkInfo.netid);
				
				// Hide friend info
				GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
			}
		}
	}
	//--------------------------------------

	// "Race" press
	public void Race(){
		// Hide pop-up
		Hide();
        // Race and Link hide only the friend list, not the lottery winners list.
        GameEventDispatcher.GameEvent(ClientEvent.FriendListHide);

		// Request
		GameEventDispatcher.GameEvent(ClientEvent.RaceChallenge, user);
	}
	//--------------------------------------

	// "Link" press
	public void Link(){
		// Hide pop-up
		Hide();
        GameEventDispatcher.GameEvent(ClientEvent.FriendListHide);

        // Needs networkInfo set on the stored user; its link is opened by the platform.
        Application.OpenURL(user.networkInfo.link);
	}
	//--------------------------------------
}
