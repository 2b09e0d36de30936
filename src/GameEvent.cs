using UnityEngine;

/// <summary>
/// Base of the scripts that hear ClientEvents. A script is registered with GameEventDispatcher in
/// its Awake and stays registered until it is destroyed, so it hears events while its window is
/// hidden or switched off too: windows are opened by the events they hear.
/// </summary>
public class GameEvent : MonoBehaviour
{
	protected virtual void Awake()
	{
		GameEventDispatcher.Add(this);
	}

	public virtual void OnGameEvent(ClientEvent eName, params object[] args)
	{
	}
}
