// Stand-in for the Unity engine's Social API (UnityEngine.dll): a local platform that signs in the one player named by TUNERLIFE_LOCAL_PLAYER.
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get { return active ?? (active = new Local()); }
			set { active = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			Active.LoadUsers(userIDs, callback);
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
	}

	// The built-in platform: the player is "id;first name;last name;gender" from TUNERLIFE_LOCAL_PLAYER;
	// without it sign-in fails. No one else is known: no friends, and only the player can be looked up.
	public class Local : ISocialPlatform
	{
		readonly LocalUser user = new LocalUser();

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			callback(userIDs.Where(id => user.authenticated && id == user.id).Select(id => (IUserProfile)user).ToArray());
		}

		class LocalUser : ILocalUser
		{
			public string id { get; private set; }
			public string userName { get; private set; }
			public bool authenticated { get; private set; }

			// The player has no picture here.
			public Texture2D image
			{
				get { return null; }
			}

			public IUserProfile[] friends
			{
				get { return new IUserProfile[0]; }
			}

			public void Authenticate(Action<bool> callback)
			{
				string[] player = (Environment.GetEnvironmentVariable("TUNERLIFE_LOCAL_PLAYER") ?? string.Empty).Split(';');
				authenticated = player.Length >= 3 && player[0].Length > 0;
				if (authenticated)
				{
					id = player[0];
					userName = (player[1] + " " + player[2]).Trim();
				}
				callback(authenticated);
			}

			public void LoadFriends(Action<bool> callback)
			{
				callback(authenticated);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Named by a using directive only; the game never signs in to Game Center here.
	public class GameCenterPlatform
	{
	}
}
