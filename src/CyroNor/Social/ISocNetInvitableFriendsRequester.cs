namespace CyroNor.Social
{
	/// <summary>
	/// A provider that can list the friends who may be invited to the game; the answer is
	/// InvitableFriendsEvent.
	/// </summary>
	public interface ISocNetInvitableFriendsRequester
	{
		void RequestInvitabeFriends();
	}
}
