namespace CyroNor.Social
{
	/// <summary>
	/// A provider that can send the network's own requests to one or several users.
	/// </summary>
	public interface ISocNetUserRequestSender
	{
		void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data);
		void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null);
	}
}
