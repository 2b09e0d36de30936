/*
 * Sets the static clear flag when started and destroys its own game object once the screen fader
 * comes in.
 */
using UnityEngine;

public class RootEmpty : GameEvent
{
	public static bool clear;
	
	void Start()
	{
		clear = true;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ScreenFaderIn:
			Destroy(this.gameObject);
			break;
		}
	}
}
