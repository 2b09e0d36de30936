/*
 * Implements the SocNetProvider base on Unity's Social API backed by the Google Play Games
 * platform, plus a MonoBehaviour helper that waits for a profile image to load. The provider
 * activates Play Games in its constructor. Init then authenticates the local user, records its id
 * as the viewer, builds its profile and dispatches InitializedEvent. Profile and friend requests
 * go to Social.LoadUsers or localUser.LoadFriends, and each loaded user becomes a
 * SocialUserProfile via PrepareProfile, wrapped in an ExpandoObject under "data". Payment, invite
 * and wall-post calls only dispatch NonLocalLoginNeededEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using CyroNor;
using CyroNor.Social;

public class SurrogateGooglePlayProviderMB : MonoBehaviour
{
	/// <summary>
	/// Poll limit in seconds. The coroutine gives up once the accumulated wait exceeds it.
	/// </summary>
	private const float MAX_TIMEOUT = 10f;
	private const float CHECK_PERIOD = 0.1f;
	
	internal void WaitForAvatarLoaded(IUserProfile profile, Action<IUserProfile> callback)
	{
		StartCoroutine(WaitForAvatarLoadedCoroutine(profile, callback));
	}
	
	/// <summary>
	/// Checks profile.image every CHECK_PERIOD. If the image is already set, the callback runs at
	/// once; after about 10 seconds without an image, the coroutine ends without ever calling back.
	/// </summary>
	private IEnumerator WaitForAvatarLoadedCoroutine(IUserProfile profile, Action<IUserProfile> callback)
	{
		float timeout = 0f;
		while (profile.image == null)
		{
			if (timeout > MAX_TIMEOUT) yield break;
			
			yield return new WaitForSeconds(CHECK_PERIOD);
			timeout += CHECK_PERIOD;
		}
		
		if (callback != null)
		{
			callback(profile);
		}
	}
}

namespace CyroNor.Social
{
	public class SurrogateVKProviderMB : MonoBehaviour
	{
		
	}
	
	public class UnitySocialAPIProvider : SocNetProvider
	{
		public const string DUMMY_AVATAR_URL = "http://cdn.game.example/tl2/dummyavatar50.png";
		
		private static UnitySocialAPIProvider sInstance;
		/// <summary>
		/// Created on first access. The constructor also overwrites sInstance, so the most recently
		/// constructed provider is the one returned.
		/// </summary>
		public static UnitySocialAPIProvider Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new UnitySocialAPIProvider();
				}
				
				return sInstance;
			}
		}
		
		/// <summary>
		/// Activate makes Play Games the active Unity Social platform, which Logout relies on when
		/// it casts Social.Active.
		/// </summary>
		public UnitySocialAPIProvider() : base(SocialNetworkType.UNITY_SOCIAL_API)
		{
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
			GooglePlayGames.PlayGamesPlatform.Activate();
			
			sInstance = this;
		}
		
		/// <summary>
		/// Skips the sign-in prompt when the user is already authenticated. parameters and
		/// private_key are not used.
		/// </summary>
		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			if (UnityEngine.Social.localUser.authenticated)
			{
				OnAuthenticated();
			}
			else
			{
				UnityEngine.Social.localUser.Authenticate(ProcessAuthentication);
			}
		}

		/// <summary>
		/// Does nothing until OnLocalUserInitialized has set mInitialized.
		/// </summary>
		public override void Logout()
		{
			if (mInitialized)
			{
				((GooglePlayGames.PlayGamesPlatform) UnityEngine.Social.Active).SignOut();
			}
		}

		/// <summary>
		/// A reported failure still counts as success when localUser says it is authenticated.
		/// </summary>
		private void ProcessAuthentication(bool success)
		{
			if (success || UnityEngine.Social.localUser.authenticated)
			{
				OnAuthenticated();
			}
			else
			{
				DispatchEvent(SocialNetwork.InitializationFailedEvent);
			}
		}
		
		private void OnAuthenticated()
		{
			mViewerID = UnityEngine.Social.localUser.id;			
			OnLocalUserInitialized();
		}
		
		/// <summary>
		/// mInitialized is set before InitializedEvent, so handlers already see an initialized
		/// provider. The profile argument is not used.
		/// </summary>
		private void OnLocalUserInitialized(IUserProfile profile = null)
		{
			PrepareProfile(UnityEngine.Social.localUser);
			mInitialized = true;
			DispatchEvent(SocialNetwork.InitializedEvent);
		}
		
		/// <summary>
		/// Every user gets the dummy avatar, and only the local Play Games user has it replaced by
		/// the platform image URL, and only when that URL is non-empty. The profile is also handed
		/// to SetProfileData before it is returned.
		/// </summary>
		private SocialUserProfile PrepareProfile(IUserProfile data)
		{
			SocialUserProfile profile = new SocialUserProfile(data.id, this.NetworkType);
			
			profile.name = data.userName;
			profile.photo_small = DUMMY_AVATAR_URL;
			profile.photo_medium = DUMMY_AVATAR_URL;
			
			if (data.id == GooglePlayGames.PlayGamesPlatform.Instance.localUser.id)
			{
				var image_url = GooglePlayGames.PlayGamesPlatform.Instance.GetUserImageUrl();
				if (!string.IsNullOrEmpty(image_url))
				{
					profile.photo_small = image_url;
					profile.photo_medium = image_url;
				}
			}
			
			this.SetProfileData(profile);
			
			return profile;
		}
		
		/// <summary>
		/// A request for just the viewer is answered synchronously from localUser and goes to the
		/// callback or to ProfilesEvent, never both. Any other id list is loaded asynchronously.
		/// </summary>
		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			if (userids.Length == 1 && userids[0] == mViewerID)
			{
				List<SocialUserProfile> parsedProfiles = new List<SocialUserProfile>();
				parsedProfiles.Add(PrepareProfile(UnityEngine.Social.localUser));
				
				ExpandoObject response = new ExpandoObject();
				response["data"] = parsedProfiles;
				
				if (callback != null)
				{
					callback(response);
				}
				else
				{
					DispatchEvent(SocialNetwork.ProfilesEvent, response);
				}
			}
			else
			{
				// Each request keeps its own callback until its users load.
				UnityEngine.Social.LoadUsers(userids, delegate(IUserProfile[] profiles) { OnProfiles(profiles, callback); });
			}
		}
		
		/// <summary>
		/// Both friend requests load the same localUser.friends list and differ only in which event
		/// they dispatch.
		/// </summary>
		protected override void DoRequestAppFriends()
		{
			UnityEngine.Social.localUser.LoadFriends(OnAppFriendsProfiles);
		}
		
		protected override void DoRequestFriends()
		{
			UnityEngine.Social.localUser.LoadFriends(OnFriendsProfiles);
		}

		/// <summary>
		/// ProcessProfilesResponse has already dispatched ProfilesEvent, so on this path both
		/// listeners and the callback are notified. A null or empty result passes null to the
		/// callback.
		/// </summary>
		protected void OnProfiles(IUserProfile[] profiles, DataCallback callback)
		{
			ExpandoObject response = ProcessProfilesResponse(profiles, SocialNetwork.ProfilesEvent);

			if (callback != null)
			{
				callback(response);
			}
		}
        
        /// <summary>
        /// A failed load dispatches nothing.
        /// </summary>
        protected void OnAppFriendsProfiles(bool success)
        {
			if (success)
			{
				ProcessProfilesResponse(UnityEngine.Social.localUser.friends, SocialNetwork.ApplicationFriendsEvent);
			}
        }
		
		protected void OnFriendsProfiles(bool success)
		{
			if (success)
			{
				ProcessProfilesResponse(UnityEngine.Social.localUser.friends, SocialNetwork.FriendsEvent);
			}
		}
		
		/// <summary>
		/// Returns null and dispatches nothing for a null or empty array.
		/// </summary>
		protected ExpandoObject ProcessProfilesResponse(IUserProfile[] profiles, SocialNetwork.SocNetEventHandler event_handler)
		{
			if (profiles != null && profiles.Length > 0)
			{
				List<SocialUserProfile> parsedProfiles = new List<SocialUserProfile>();
				
				foreach (IUserProfile userprofile in profiles)
				{
					parsedProfiles.Add(PrepareProfile(userprofile));
				}
				
				ExpandoObject response = new ExpandoObject();
				response["data"] = parsedProfiles;
				
				if (event_handler != null)
				{
					DispatchEvent(event_handler, response);
				}
				
				return response;
			}
			
			return null;
		}

		/// <summary>
		/// The arguments are ignored; listeners are only told that a non-local login is needed.
		/// </summary>
		public override void ShowPaymentWindow(float price = 0f, string id = "", string name = "")
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
		}
		
		public override void ShowInviteWindow(string text = "")
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
		}
		
		public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
		}
	}
}
