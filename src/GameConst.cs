/// <summary>
/// Constants shared by the social providers.
/// </summary>
public static class GameConst
{
	/// <summary>
	/// Gender ids of a player's profile, as the server and the providers use them.
	/// </summary>
	public enum GENDER_TYPE
	{
		MALE = 1,
		FEMALE = 2,
	}
}
