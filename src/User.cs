/*
 * Keeps a static cache of users, keyed by network type and id, with entries created on demand by
 * GetUser. The setters merge profile, network info and server user info into cached entries. They
 * raise PlayerDataChanged or UserDataChanged, and request user info from the server when it is
 * absent. The friend queries filter this cache. OnGameEvent feeds ResponseUserInfo replies into
 * SetUserInfo.
 */
using UnityEngine;

using System.Collections.Generic;

using CyroNor;
using CyroNor.Social;

public class User : GameEvent
{
	public static User instance = null;
	/// <summary>
	/// Stays null until the first GetUser call; the friend queries and SetOnline enumerate it
	/// directly.
	/// </summary>
	public static Dictionary<string, DC_User> users = null;
	public static string playerID = null;
	
	/// <summary>
	/// Set by the first GetFriendsNoApp call, after which later calls filter the cache instead of
	/// sending a request.
	/// </summary>
	private static bool noAppUsersRequest = false;
	private static Dictionary<int, Texture> carImages = null;
	
	public DC_NetworkInfo networkInfo = null;
	
	public static DC_User GetUser(string id, string nt)
	{
		if (users == null)
			users = new Dictionary<string, DC_User>();

        // For example, nt "A" and id "42" give key "A|42". The same id on two networks therefore
        // gets two separate entries.
        string hash = nt + "|" + id;

        if (users.ContainsKey(hash))
            return users[hash];

        DC_User newUser = new DC_User(id, nt);
        users.Add(hash, newUser);

        return newUser;
	}
	
	public static DC_NetworkInfo GetUserNetInfo(string id, string nt)
	{
		DC_User user = GetUser(id, nt);
		return user.networkInfo;
	}
	
	public static DC_User SetUser(SocialUserProfile profile, bool request = false, bool load_avatar = true)
	{
		DC_User user = GetUser(profile.id, profile.network_type.StringID);
		user.SetProfile(profile, load_avatar);
		
		// The request uses the entry's network info, not the profile fields.
		if (request)
			Request.GetUserInfo(user.networkInfo.id, user.networkInfo.networktype);

		return user;
	}
	
	public static DC_User SetUserInfo(ExpandoObject data)
	{
		// This first parse only identifies the user. If the entry has no info yet, it adopts this
		// parsed object. The second Parse call is then given the entry's own userInfo as its
		// target.
		DC_UserInfo info = DataClass.Parse<DC_UserInfo>(data);
		DC_User user = GetUser(info.networkid, info.networktype);

        if (user.userInfo == null)
            user.userInfo = info;

        DataClass.Parse<DC_UserInfo>(data, user.userInfo);

		// The player's own entry raises PlayerDataChanged with no arguments; any other user raises
		// UserDataChanged with the entry.
		if (user.networkInfo.id == playerID)
			GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
		else
			GameEventDispatcher.GameEvent(ClientEvent.UserDataChanged, user);

		return user;
	}
	
	public static DC_User SetNetworkInfo(DC_NetworkInfo networkInfo)
	{
		if (networkInfo == null)
            return null;

		DC_User user = GetUser(networkInfo.id, networkInfo.netid);
		user.SetNetworkInfo(networkInfo);

		// The change event is raised before any info request, so listeners may see an entry whose
		// userInfo is still null.
		GameEventDispatcher.GameEvent(ClientEvent.UserDataChanged, user);

        if (user.userInfo == null)
			Request.GetUserInfo(networkInfo.id, networkInfo.netid);

		return user;
	}

	public static List<DC_User> GetAllFriends()
	{
		List<DC_User> friends = new List<DC_User>();
		DC_User player = Player.GetUser();

		foreach(DC_User user in users.Values)
		{
			// The player's own entry is skipped even when it is flagged as a friend.
			if (user.friend == false || user == player)
				continue;

			friends.Add(user);
		}

		return friends;
	}

	public static List<DC_User> GetAppFriends()
	{
		List<DC_User> friendsApp = new List<DC_User>();
		DC_User player = Player.GetUser();

		foreach(DC_User user in users.Values)
		{
			if (user.friendApp == false || user == player)
				continue;

			friendsApp.Add(user);
		}

		return friendsApp;
	}

	public static List<DC_User> GetFriendsNoApp()
	{
		List<DC_User> friendsNo = new List<DC_User>();
		
		// The first call only asks the provider for friends, preferring the invitable-friends
		// request when supported, and returns an empty list. Later calls return non-app friends,
		// excluding the player.
		if (noAppUsersRequest == false)
		{
			noAppUsersRequest = true;
			
			if (SocialNetwork.Provider is ISocNetInvitableFriendsRequester)
				(SocialNetwork.Provider as ISocNetInvitableFriendsRequester).RequestInvitabeFriends();
			else
				SocialNetwork.Provider.RequestFriends();
			
			return friendsNo;
		}
		
		DC_User player = Player.GetUser();
		
		foreach(DC_User user in users.Values)
		{
			if (user.friend == false || user.friendApp == true || user == player)
				continue;
			
			friendsNo.Add(user);
		}
		
		return friendsNo;
	}
	
	public static void SetOnline(string id, bool online, int rating = 0)
	{
		// Only the first entry with a matching id is updated, whatever its network type. A missing
		// userInfo is created so that reputation can be set.
		foreach(DC_User user in users.Values)
		{
			if (user.networkInfo.id != id)
				continue;
			
			user.networkInfo.online = online;
            if (user.userInfo == null)
            {
                user.userInfo = new DC_UserInfo();
            }
			// The default rating of 0 overwrites any earlier reputation when the caller passes
			// none.
			user.userInfo.reputation = rating;
			
			GameEventDispatcher.GameEvent(ClientEvent.UserDataChanged, user);
			break;
		}
	}
	
	/// <summary>
	/// A bare id is a user of the network the game is signed in to.
	/// </summary>
	public static DC_UserInfo GetUserInfo(string id)
	{
		// Builds the key the same way GetUser does, using the signed-in network's type.
		string hash = SocialNetwork.NetworkType.StringID + "|" + id;
		if (users.ContainsKey(hash))
			return users[hash].userInfo;

        return null;
    }
	
	public static DC_User SetUserProfile(SocialUserProfile profile) { return null; }
	public static DC_NetworkInfo SetUserProfile(string data) { return null; }
	public static DC_NetworkInfo SetUserNetInfo(DC_NetworkInfo networkInfo)
	{
		GetUser(networkInfo.id, networkInfo.networktype).SetNetworkInfo(networkInfo);
		return networkInfo;
	}
	public static DC_NetworkInfo GetUserNetInfo(string id) { return null; }

	public static void SetAvatar(SocialUserProfile profile, UITexture uiAvatar, AvatarType type) {}

    #region EventSystem

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            // This is the only event handled, and args[0] must be an ExpandoObject.
            case ClientEvent.ResponseUserInfo:
                SetUserInfo((ExpandoObject)args[0]);
                break;
        }
    }

    #endregion

}
