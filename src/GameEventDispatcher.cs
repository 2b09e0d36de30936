using System.Collections.Generic;

/// <summary>
/// Delivers a ClientEvent to every live GameEvent, active or not, in the order they registered.
/// Destroyed listeners are dropped on the next event.
/// </summary>
public static class GameEventDispatcher
{
	private static List<GameEvent> mListeners = new List<GameEvent>();

	/// <summary>
	/// Adding a listener twice has no effect, so scripts may add themselves again after Awake.
	/// </summary>
	public static void Add(GameEvent listener)
	{
		if (!mListeners.Contains(listener))
			mListeners.Add(listener);
	}

	public static void GameEvent(ClientEvent eName, params object[] args)
	{
		mListeners.RemoveAll(listener => listener == null);
		// Listeners added by a handler hear from the next event on.
		foreach (GameEvent listener in mListeners.ToArray())
		{
			if (listener != null)
				listener.OnGameEvent(eName, args);
		}
	}
}
