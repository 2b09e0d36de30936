using UnityEngine;

/// <summary>
/// The chat window's state that its message rows read.
/// </summary>
public class UIChat : MonoBehaviour
{
	/// <summary>
	/// True when the player is a chat moderator, who may mute other players.
	/// </summary>
	public static bool playerModer
	{
		get { return Player.instance != null && Player.instance.data != null && Player.instance.data.userInfo != null && Player.instance.data.userInfo.isModerator; }
	}
}
