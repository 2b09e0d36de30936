/*
 * Slides its panel in on GraffitiEditShow and back out on GraffitiEditHide by playing its
 * TweenPosition forward or in reverse.
 */
using UnityEngine;

public class UIGraffitiPanel : GameEvent {

	public UIPanel panel;

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{

		switch(eName) {
		case ClientEvent.GraffitiEditShow:
			Show();
			break;
			
		case ClientEvent.GraffitiEditHide:
			Hide();
			break;	
		}
	}

	public void Show() {
		panel.GetComponent<TweenPosition>().PlayForward();
	}

	public void Hide() {
		panel.GetComponent<TweenPosition>().PlayReverse();
	}
	
}
