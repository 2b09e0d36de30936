/*
 * RadioShow raises the SoundOptionShow event.
 */
using UnityEngine;

public class UITopPanelRight : MonoBehaviour {

	public void RadioShow()
	{
        GameEventDispatcher.GameEvent(ClientEvent.SoundOptionShow);
	}
}
