namespace CyroNor.Social
{
	/// <summary>
	/// A provider that can list the friends who are online; the answer is OnlineFriendsEvent.
	/// </summary>
	public interface ISocNetOnlineFriendsRequester
	{
		void RequestOnlineFriends();
	}
}
