/*
 * Slides the player's car panel in only on the main garage scene outside a friend's garage. It
 * slides out on other scenes, on entering a friend's garage, or on the hide event. ShowUserCars
 * requests the car window.
 */
using UnityEngine;

public class UIUserCarsPanel : GameEvent
{
	public UIPanel		panel;
	
	override public void OnGameEvent(ClientEvent eName, params object[] args) 
	{
		switch (eName)
		{
			case ClientEvent.SceneSetted:
				GarageSceneType type = (GarageSceneType)(int)args[0]; 
				if (type == GarageSceneType.Main && Player.curFriend == null) 
				{
					Show();
				}
				else
				{
					Hide();
				}
				break;

			case ClientEvent.FriendGarageEnter:	Hide();	break;
							
			case ClientEvent.PlayerCarsPanelShow: Show(); break;
			case ClientEvent.PlayerCarsPanelHide: Hide(); break;
		}
	}

	
	private void Show()
	{
		panel.GetComponent<TweenPosition>().PlayForward();
	}
	
	
	private void Hide()
	{
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
	
	public void ShowUserCars()
	{
		GameEventDispatcher.GameEvent(ClientEvent.UserCarsWindowShow);
	}
}
