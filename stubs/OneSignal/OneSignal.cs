// Stand-in for the OneSignal push-notification SDK's OneSignal class.
using System.Collections.Generic;

/// <summary>
/// Keeps the tags the game sends and the device's subscription; no push service is reached.
/// </summary>
public static class OneSignal
{
	/// <summary>
	/// Named by OneSignalPlatform; the game sets no level.
	/// </summary>
	public enum LOG_LEVEL
	{
	}

	private static Dictionary<string, string> sTags = new Dictionary<string, string>();
	private static bool sSubscribed;

	public static UnityBuilder StartInit(string appID, string googleProjectNumber)
	{
		return new UnityBuilder();
	}

	public static void SendTag(string tagName, string tagValue)
	{
		sTags[tagName] = tagValue;
		UnityEngine.Debug.Log("[OneSignal] SendTag " + tagName + " = " + tagValue + (sSubscribed ? " (subscribed)" : string.Empty));
	}

	public class UnityBuilder
	{
		/// <summary>
		/// Ends the set-up: the device is subscribed to pushes, as a phone that allows them.
		/// </summary>
		public void EndInit()
		{
			sSubscribed = true;
		}
	}
}
