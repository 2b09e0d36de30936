// Stand-in for the player's own account on the social networks, which the sign-in SDK stand-ins sign in.
using System;

/// <summary>
/// The one local player, from the environment variable TUNERLIFE_LOCAL_PLAYER =
/// "id;first name;last name;gender" (gender male or female), the same setting as the engine's Social.
/// </summary>
internal class LocalPlayer
{
	public string id;
	public string first_name;
	public string last_name;
	public string gender;

	/// <summary>
	/// Read afresh on each call; null when the setting is absent or empty (no one to sign in).
	/// </summary>
	public static LocalPlayer Read()
	{
		string setting = Environment.GetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER");
		if (string.IsNullOrEmpty(setting))
		{
			return null;
		}

		string[] parts = setting.Split(';');
		LocalPlayer player = new LocalPlayer();
		player.id = parts[0];
		player.first_name = parts[1];
		player.last_name = parts[2];
		player.gender = parts[3];
		return player;
	}
}
