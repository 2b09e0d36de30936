// Stand-in for Google Play Games for Unity's PlayGamesPlatform (GooglePlayGames).
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	/// <summary>
	/// The Play Games platform behind UnityEngine.Social once activated. Underneath, the engine's
	/// own local platform signs in the local player; the player has no avatar image here.
	/// </summary>
	public class PlayGamesPlatform : ISocialPlatform
	{
		public static bool DebugLogEnabled;

		private static PlayGamesPlatform sInstance;
		private ISocialPlatform mPlatform = new Local();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new PlayGamesPlatform();
				}
				return sInstance;
			}
		}

		/// <summary>
		/// Makes this platform UnityEngine.Social.Active, over the engine's platform of the moment.
		/// </summary>
		public static PlayGamesPlatform Activate()
		{
			if (Social.Active != Instance)
			{
				Instance.mPlatform = Social.Active;
				Social.Active = Instance;
			}
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return mPlatform.localUser; }
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			mPlatform.LoadUsers(userIDs, callback);
		}

		public string GetUserImageUrl()
		{
			return null;
		}

		/// <summary>
		/// A fresh local platform takes over: its user is signed out until it authenticates again.
		/// </summary>
		public void SignOut()
		{
			mPlatform = new Local();
		}
	}
}
