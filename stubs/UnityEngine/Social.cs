// Stand-in for the Unity engine's Social API (UnityEngine.dll): a local platform that signs in the one player named by TUNERLIFE_LOCAL_PLAYER, with the friends named by TUNERLIFE_FRIENDS.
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
	// without it sign-in fails. The player's friends are the entries of TUNERLIFE_FRIENDS, the same
	// form separated by ","; the player and their friends can be looked up.
	public class Local : ISocialPlatform
	{
		readonly LocalUser user = new LocalUser();

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			IUserProfile[] known = user.authenticated ? user.friends.Concat(new IUserProfile[] { user }).ToArray() : new IUserProfile[0];
			callback(known.Where(profile => userIDs.Contains(profile.id)).ToArray());
		}

		class Friend : IUserProfile
		{
			public string id { get; set; }
			public string userName { get; set; }

			public Texture2D image
			{
				get { return null; }
			}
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
				get
				{
					return (Environment.GetEnvironmentVariable("TUNERLIFE_FRIENDS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(entry => entry.Split(';')).Select(friend => (IUserProfile)new Friend { id = friend[0], userName = (friend[1] + " " + friend[2]).Trim() }).ToArray();
				}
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
