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

	/// <summary>
	/// Each event is logged with its plain arguments (a screen, a name, a number).
	/// </summary>
	public static void GameEvent(ClientEvent eName, params object[] args)
	{
		UnityEngine.Debug.Log("[GameEvent] " + eName + string.Concat(System.Linq.Enumerable.Select(args, a => a is System.Enum || a is string || a is int ? " " + a : "")));
		mListeners.RemoveAll(listener => listener == null);
		// Listeners added by a handler hear from the next event on.
		foreach (GameEvent listener in mListeners.ToArray())
		{
			if (listener != null)
				listener.OnGameEvent(eName, args);
		}
	}
}
