/*
 * Static entry point for the social layer: it selects and holds one SocNetProvider, exposes the
 * shared events that providers raise, and forwards calls to that provider. Init picks a provider
 * by network-type code and starts it; the provider later raises InitializedEvent or
 * InitializationFailedEvent. Each forwarding method does nothing unless a provider exists and
 * reports itself initialized, so calls made before InitializedEvent are dropped without notice.
 * Optional abilities are found by testing the provider for ISocNetUserWallPoster and
 * ISocNetUserRequestSender, and single-user requests fall back to a wall post.
 */
using System;
using UnityEngine;

namespace CyroNor.Social
{
	public class SocialNetwork
	{
		public delegate void SocNetEventHandler(DataEventArgs e);
		
		/// <summary>
		/// Static delegate fields rather than events, so any code can add, remove or raise
		/// handlers; providers raise them through DispatchEvent.
		/// </summary>
		public static SocNetEventHandler InitializedEvent;
		public static SocNetEventHandler InitializationFailedEvent;
		
		public static SocNetEventHandler ErrorEvent;
		
		public static SocNetEventHandler ProfilesEvent;
		
		public static SocNetEventHandler FriendsEvent;
		
		public static SocNetEventHandler ApplicationFriendsEvent;
		
		public static SocNetEventHandler InvitableFriendsEvent;
		
		public static SocNetEventHandler OnlineFriendsEvent;
		
		public static SocNetEventHandler BalanceChangedEvent;
		
		public static SocNetEventHandler WallPostEvent;
		public static SocNetEventHandler ImageUploadedEvent;
		public static SocNetEventHandler UsersInvitedEvent;
		public static SocNetEventHandler UsersRequestSentEvent;
		public static SocNetEventHandler UsersRequestFailedEvent;
				
		public static SocNetEventHandler LogoutEvent;
		public static SocNetEventHandler NonLocalLoginNeededEvent;

		public static SocNetEventHandler DialogClosedEvent;

		//-----------------------------------
		
		internal event SocNetEventHandler DataReceived;
		
		/// <summary>
		/// The one active provider, shared by all static members; Init or the Provider setter
		/// replaces it.
		/// </summary>
		private static SocNetProvider mProvider;
		
		//------------------------------------
		
		public SocialNetwork()
		{
			// No instance can be made; every member is used statically.
			throw new SocNetException("SocialNetwork is a factory class, use static methods instead");
		}
		
		//-------------------------------------
		
		private static EventDispatcher mDispatcher = new EventDispatcher();
		
		/// <summary>
		/// All three overloads go through one static EventDispatcher shared by every provider.
		/// </summary>
		public static void DispatchEvent(System.Delegate handler, string text)
		{
			mDispatcher.DispatchEvent(handler, text);
		}
		
		public static void DispatchEvent(System.Delegate handler, ExpandoObject data = null)
		{
			mDispatcher.DispatchEvent(handler, data);
		}
		
		public static void DispatchEvent(string event_name, ExpandoObject data)
		{
			mDispatcher.DispatchEvent(event_name, data);
		}
		
		//-------------------------------------
		
		public static void Init(int networktype, ExpandoObject parameters = null, string private_key = null)
		{
			// Asking again for the current network only re-raises InitializedEvent; a different
			// type, or a provider not yet initialized, leads to a new provider for a known type
			// and another Init call.
			if (Initialized && NetworkType.Equals(networktype))
			{
				DispatchEvent(InitializedEvent);
				return;
			}
			
			// VKONTAKTE, ODNOKLASSNIKI, FACEBOOK and UNITY_SOCIAL_API each select a provider. Any other
			// code keeps the current provider and calls Init on it again.
			if (networktype == SocialNetworkType.VKONTAKTE)
			{
				mProvider = new VKProvider();
			}
			else if (networktype == SocialNetworkType.ODNOKLASSNIKI)
			{
				mProvider = new OdnoklassnikiProvider();
			}
			else if (networktype == SocialNetworkType.FACEBOOK)
			{
				mProvider = new FacebookProvider();
			}
			else if (networktype == SocialNetworkType.UNITY_SOCIAL_API)
			{
				mProvider = new UnitySocialAPIProvider();
			}
			
			// Stays null only when no provider has been set and the code matched none of the four
			// types.
			if (mProvider != null)
			{
				mProvider.Init(parameters, private_key);
			}
		}
		
		public static string GetUserPage(int networktype, string userid)
		{
			if (networktype == SocialNetworkType.VKONTAKTE)
			{
				// Only VKONTAKTE and FACEBOOK have a page URL; other types return an empty string.
				return "http://vk.com/id" + userid;
			}
			else if (networktype == SocialNetworkType.FACEBOOK)
			{
				return "http://www.facebook.com/profile.php?id=" + userid;
			}
			return string.Empty;
		}

		//-----------------------------------
		
		public static SocNetProvider Provider
		{
			get { return mProvider; }
			set
			{
				// Setting a provider does not initialize it; Initialized stays false until that
				// provider sets its own flag.
				if (mProvider != value)
				{
					mProvider = value;
				}
			}
		}
		
		public static bool Initialized
		{
			// Needs both a provider and that provider's own initialized flag; the forwarding
			// methods below test this first.
			get { return (mProvider != null) && mProvider.Initialized; }
		}
		
		public static SocialNetworkType NetworkType
		{
			get {
				// Without a provider, the network type reads as NONE.
				return (mProvider != null ? mProvider.NetworkType : new SocialNetworkType(SocialNetworkType.NONE));
			}
		}
		
		public static string ViewerID
		{
			get
			{
				return (Initialized ? Provider.ViewerID : string.Empty);
			}
		}
		
		public static SocialUserProfile ViewerProfile
		{
			get
			{
				return (Initialized ? Provider.ViewerProfile : null);
			}
		}
		
		//-----------------------------------------
		
		public static void Logout()
		{
			if (Initialized)
			{
				Provider.Logout ();
			}
		}
		
		//-----------------------------------------
		
		public static void RequestProfiles(string userids)
		{
			if (Initialized)
			{
				Provider.RequestProfiles (userids);
			}
		}
		
		public static void RequestProfiles(string[] userids)
		{
			if (Initialized)
			{
				Provider.RequestProfiles (userids);
			}
		}
		
		public static void RequestAppFriends()
		{
			if (Initialized)
			{
				Provider.RequestAppFriends();
			}
		}
		
		public static void RequestFriends()
		{
			if (Initialized)
			{
				Provider.RequestFriends();
			}
		}
		
		//-----------------------------------------
		
		public static void ShowPaymentWindow(float price = 0, string id = "", string name = "")
		{
			if (Initialized)
			{
				Provider.ShowPaymentWindow(price, id, name);
			}
		}
		
		public static void ShowInviteWindow(string text = "")
		{
			if (Initialized)
			{
				Provider.ShowInviteWindow(text);
			}
		}
		
		public static void WallPost(string title, string text, string image = "", ExpandoObject extra_params = null)
		{
			if (Initialized)
			{
				Provider.WallPost(title, text, image, extra_params);
			}
		}
		
		public static void UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			if (Initialized)
			{
				// A provider without its own user wall post falls back to a plain wall post
				// prefixed with the user's cached name; an uncached user gets nothing.
				if (Provider is ISocNetUserWallPoster)
				{
					(Provider as ISocNetUserWallPoster).UserWallPost(user_id, title, text, image_id, extra_params);
				}
				else
				{
					SocialUserProfile profile = Provider.GetProfileData(user_id);
					if (profile != null)
					{
						Provider.WallPost(title, profile.first_name + " " + profile.last_name + ", " + text, image_id, extra_params);
					}
				}
			}
		}
		
		public static void SendUserRequest(string user_id, string title, string text)
		{
			SendUserRequest(user_id, title, text, (ExpandoObject)null);
		}
		
		public static void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data)
		{
			if (Initialized)
			{
				// Without a request sender, a single-user request becomes a user wall post with an
				// empty image.
				if (Provider is ISocNetUserRequestSender)
				{
					(Provider as ISocNetUserRequestSender).SendUserRequest(user_id, title, text, extra_data);
				}
				else
				{
					UserWallPost(user_id, title, text, string.Empty, extra_data);
				}
			}
		}
		
		public static void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			if (Initialized)
			{
				if (Provider is ISocNetUserRequestSender)
				{
					(Provider as ISocNetUserRequestSender).SendUserRequest(user_ids, title, text, extra_data);
				}
				else
				{
					// A multi-user request has no fallback and is only logged.
					Debug.Log("Provider is not ISocNetUserRequestSender!");
				}
			}
		}
		
		public static void ShowUserPage(string user_id)
		{
			if (Initialized)
			{
				Provider.ShowUserPage(user_id);
			}
		}
		
		//-----------------------------------------
		
		public static void SetProfileData(ExpandoObject data)
		{
			if (Initialized)
			{
				Provider.SetProfileData(data);
			}
		}
		
		public static void SetProfileData(SocialUserProfile profile)
		{
			if (Initialized)
			{
				Provider.SetProfileData(profile);
			}
		}
		
		public static bool hasProfileData(string id)
		{
			return Initialized && Provider.HasProfileData(id);
		}
		
		//----------------------------

		public static bool CacheAppFriends
		{
			// Reads false and ignores writes while no initialized provider exists; the value lives
			// on the provider, so a new provider starts with caching on again.
			get { return Initialized ? Provider.mCacheAppFriends : false; }
			set {
				if (Initialized) Provider.mCacheAppFriends = value;
			}
		}

	}
}
