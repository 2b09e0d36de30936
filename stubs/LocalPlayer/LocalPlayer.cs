// Stand-in for the player's own account on the social networks, which the sign-in SDK stand-ins sign in.
using System;
using System.Collections.Generic;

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
	/// <summary>A friend who plays the game too (an app user on the network).</summary>
	public bool app;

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

		return Parse(setting);
	}

	/// <summary>
	/// The player's friends, from TUNERLIFE_FRIENDS: entries like the player's separated by ",", each with a
	/// fifth field "app" when that friend plays the game; none when the setting is absent.
	/// </summary>
	public static List<LocalPlayer> ReadFriends()
	{
		List<LocalPlayer> friends = new List<LocalPlayer>();
		foreach (string entry in (Environment.GetEnvironmentVariable("TUNERLIFE_FRIENDS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			friends.Add(Parse(entry));
		}
		return friends;
	}

	/// <summary>
	/// The profiles that the network shows: the player's, when signed in as them, and their friends'.
	/// </summary>
	public static List<LocalPlayer> Known(string signed_in_id)
	{
		List<LocalPlayer> known = ReadFriends();
		LocalPlayer player = Read();
		if (player != null && player.id == signed_in_id)
		{
			known.Add(player);
		}
		return known;
	}

	private static LocalPlayer Parse(string setting)
	{
		string[] parts = setting.Split(';');
		LocalPlayer player = new LocalPlayer();
		player.id = parts[0];
		player.first_name = parts[1];
		player.last_name = parts[2];
		player.gender = parts[3];
		player.app = parts.Length > 4 && parts[4] == "app";
		return player;
	}
}
