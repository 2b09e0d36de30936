/*
 * Lists the visited friend's cars in a sliding panel and rebuilds the list when the panel is shown
 * or when the friend changes car. Showing also raises FaderShow with Hide as its callback, so
 * closing the fader slides the panel out. Hide raises FaderHide in turn.
 */
using UnityEngine;

public class UIFriendCarsWindow : GameEvent
{	
	public UIPanel panel;		
	public Transform rootList;
	public UIUserCarItem itemCar;
	public Transform itemBuyCar;
	public Transform itemBuySlot;

	private Player player;	

	private void Start()
	{
		itemCar.gameObject.SetActive(false);
	}

	public override void OnGameEvent(ClientEvent eName,  params System.Object[] args)
	{
		switch(eName)
		{
			case ClientEvent.FriendGarageCarsShow :
				
				Show();

			break;

			case ClientEvent.FriendGarageCarsHide :

				Hide();

			break;

			case ClientEvent.FriendGarageExit :

				Hide();

			break;

			case ClientEvent.FriendGarageChangeCar :

				UpdateList();
			
			break;
		}
	}

	

	public void Show()
	{
		UpdateList();

		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, new System.Action(Hide));
	}
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}

	private void UpdateList()
	{
		Lib.RemoveObjects(rootList);
		
		// Without a current friend, or without cars, the list is left empty.
		if(Player.curFriend == null) return;

		DC_UserInfo friendInfo = Player.curFriend.userInfo;
		if(friendInfo.cars == null) return;
		
		foreach(DC_CarData carData in friendInfo.cars)
		{
			UIUserCarItem item = Lib.AddObject<UIUserCarItem>(itemCar, rootList);			 
			item.SetData(carData);
			// Only the friend's current car starts with its toggle on.
			if(carData.id == friendInfo.currentCarID)
			{
				// активная машина выделяется
				item.toggle.startsActive = true;
			}
		}

		// The grid layout runs half a second later; Invoke finds Reposition by its name, so
		// renaming that method breaks this call.
		Invoke("Reposition", 0.5f);
	}

	private void Reposition()
	{
		rootList.GetComponent<UIGrid>().Reposition();
	}
}
