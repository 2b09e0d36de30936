/*
 * Base class for each social-network provider. It holds the initialized flag, the viewer ID and a
 * profile cache, and it answers profile and friend requests from that cache before asking the
 * subclass. Subclasses supply the network work (Init, DoRequestFriends, DoRequestAppFriends and
 * the dialog methods) and report results by raising the static events of SocialNetwork through
 * DispatchEvent. Friend and app-friend lists are cached by subscribing a one-shot handler to the
 * matching event before the request, so the first answer is kept and later calls are served from
 * memory.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using CyroNor;

namespace CyroNor.Social
{
	public abstract class SocNetProvider {
		
   		public delegate void DataCallback(ExpandoObject data);

		public abstract void Init(ExpandoObject parameters, string private_key);

		protected bool mInitialized;

		protected abstract void DoRequestAppFriends();
		protected abstract void DoRequestFriends();

		public abstract void ShowPaymentWindow(float price = 0, string id = "", string name = "");
		public abstract void ShowInviteWindow(string text = "");
		public abstract void WallPost(string title, string text, string image = "", ExpandoObject extra_params = null);

		/// <summary>
		/// Keyed by both the plain id and CombinedUserID, so each cached profile appears under two
		/// keys.
		/// </summary>
		protected Dictionary<string, SocialUserProfile> mProfilesCache;
		/// <summary>
		/// When true, RequestProfiles asks the network even after it has answered from the cache.
		/// </summary>
		protected bool mRequestCachedProfiles;
		
		protected SocialNetworkType mNetworkType;
		
		//--------------------------

		public SocNetProvider(SocialNetworkType network_type)
		{
			mInitialized = false;
			mProfilesCache = new Dictionary<string, SocialUserProfile>();
			mNetworkType = network_type;
		}
		public SocNetProvider(int network_type)
		{
			mInitialized = false;
			mProfilesCache = new Dictionary<string, SocialUserProfile>();
			mNetworkType = new SocialNetworkType(network_type);
		}

		public bool Initialized
		{
			get { return mInitialized; }
			protected set { mInitialized = value; }
		}

		protected string mViewerID = string.Empty;

		public virtual string GetViewerID()
		{
			return mViewerID;
		}

		public string ViewerID
		{
			get { return GetViewerID(); }
			protected set { mViewerID = value; }
		}
		
		public SocialUserProfile ViewerInfo
		{
			get { return ViewerProfile; }
		}
		
		public SocialUserProfile ViewerProfile
		{
			// Null until the viewer's profile is cached.
			get { return (mProfilesCache != null && ViewerID != string.Empty ? GetProfileData(ViewerID) : null); }
		}

		public bool ForceRequestCachedProfiles
		{
			get { return mRequestCachedProfiles; }
			set { mRequestCachedProfiles = value; }
		}

		//-----------
		
		protected void OnInitialized(DataEventArgs event_args = null)
		{
			mInitialized = true;
			DispatchEvent(SocialNetwork.InitializedEvent);
		}
		
		protected void OnError(DataEventArgs event_args = null)
		{
			DispatchEvent(SocialNetwork.ErrorEvent);
		}
		
		protected virtual void OnProfiles(ExpandoObject data)
		{
			DispatchEvent(SocialNetwork.ProfilesEvent, data);
		}
		
		public void SetProfileData(SocialUserProfile profile)
		{
			if (profile != null && !string.IsNullOrEmpty(profile.id) && !string.IsNullOrEmpty(profile.first_name))
			{
				// Profiles without an id or first name are never cached; a later profile with the
				// same id replaces the earlier one under both keys.
				mProfilesCache[profile.id] = profile;
				mProfilesCache[profile.CombinedUserID] = profile;
			}
		}
		
		public void SetProfileData(ExpandoObject data)
		{
			SetProfileData(SocialUserProfile.FromObject(data));
		}
		
		public bool HasProfileData(string id)
		{
			return (mProfilesCache != null && mProfilesCache.ContainsKey(id));
		}
		public SocialUserProfile GetProfileData(string id)
		{
			SocialUserProfile result;
			if (mProfilesCache != null && mProfilesCache.TryGetValue(id, out result))
			{
				return result;
			}
			return null;
		}
		
		protected SocialUserProfile[] ProfilesCached(string[] userids)
		{
			// Returns profiles only when every id is cached and stops at the first miss:
			// ["1","2","3"] with "2" missing stops after "1", 1 ≠ 3, and the result is null.
			List<SocialUserProfile> result = new List<SocialUserProfile>();
			SocialUserProfile profile;
			foreach(string userid in userids)
			{
				mProfilesCache.TryGetValue( userid, out profile );
				if (profile != null)
				{
					result.Add(profile);
				}
				else
				{
					break;
				}
			}
			
			if (result.Count == userids.Length)
				return result.ToArray();
			return null;
		}
		
		public void RequestProfiles(string userids)
		{
			// Spaces are removed before splitting on commas, so "1, 2,3" becomes ["1","2","3"].
			if ( ! String.IsNullOrEmpty(userids) )
				RequestProfiles(userids.Replace(" ", string.Empty).Split(','));
		}
		
		public void RequestProfiles(string[] userids)
		{
			if (userids == null || userids.Length == 0)
				return;
			
			// A full cache hit raises ProfilesEvent at once. On any miss, all ids are requested,
			// not just the missing ones. With ForceRequestCachedProfiles set, the ids are
			// requested even after a hit, so listeners may receive two ProfilesEvents.
			SocialUserProfile[] profiles = ProfilesCached(userids);
			if (profiles != null)
			{
				ExpandoObject data = new ExpandoObject();
				data["data"] = profiles;
				
				DispatchEvent(SocialNetwork.ProfilesEvent, data);
			}
			
			if (profiles == null || ForceRequestCachedProfiles)
			{
				DoRequestProfiles(userids, OnProfiles);
			}
		}

		//----------
		
		protected virtual void DoRequestProfiles(string[] userids, DataCallback callback) {}

		//--- Открыть страницу пользователя ---
		
		public void ShowUserPage(string user_id)
		{
			// A profile that is not cached has no page to show.
			SocialUserProfile profile = GetProfileData(user_id);
			if (profile != null && profile.link != null)
			{
				Application.OpenURL(profile.link);
			}
		}
		
		//----------------------------
		//----- Выход из аккаунта ----
		//----------------------------
		
		public virtual void Logout()
		{
		}
		
		//------------------------------------------
		//--------- Получение всех друзей ----------
		//--- заполняет кэши (всех) и  (в приложениии)
		//------------------------------------------
		
		internal bool mCacheAppFriends = true;

		public void RequestAppFriends()
		{
			// With caching on, the first call subscribes OnAppFriendsToCache before asking the
			// subclass, so the first ApplicationFriendsEvent is stored; later calls re-raise the
			// stored data without a network request.
			if (mCacheAppFriends && mCachedAppFriends != null)
			{
				DispatchEvent(SocialNetwork.ApplicationFriendsEvent, mCachedAppFriends);
			}
			else
			{
				if (mCacheAppFriends)
					SocialNetwork.ApplicationFriendsEvent += OnAppFriendsToCache;

				DoRequestAppFriends();
			}
		}
				
		private ExpandoObject mCachedAppFriends = null;
		
		//------------------------------------------
		//--------- Получение друга (ов) -----------
		//------------------------------------------
		
		private ExpandoObject mCachedFriends = null;

		public void RequestFriends()
		{
			// Unlike app friends, the friend list is always cached, and the stored data is
			// re-raised on every later call.
			if (mCachedFriends != null)
			{
				DispatchEvent(SocialNetwork.FriendsEvent, mCachedFriends);
			}
			else
			{
				SocialNetwork.FriendsEvent += OnFriendsToCache;

				DoRequestFriends();
			}
		}
		
		//-------------
		
		private void OnAppFriendsToCache(DataEventArgs e)
		{
			// Unsubscribes first, so only the first event after a request is stored, whichever
			// code raised it.
			SocialNetwork.ApplicationFriendsEvent -= OnAppFriendsToCache;
			mCachedAppFriends = e.Data;
		}
		
		private void OnFriendsToCache(DataEventArgs e)
		{
			SocialNetwork.FriendsEvent -= OnFriendsToCache;
			mCachedFriends = e.Data;
		}
		
		public SocialNetworkType NetworkType
		{
			get {
				// Falls back to NONE, created once and kept.
				if (mNetworkType == null)
				{
					mNetworkType = new SocialNetworkType(SocialNetworkType.NONE);
				}
				return mNetworkType;
			}
		}

		// ---------------------------------
		
		public void DispatchEvent(Delegate handler, string text)
		{
			SocialNetwork.DispatchEvent(handler, text);
		}

		public void DispatchEvent(Delegate handler, ExpandoObject data = null)
		{
			SocialNetwork.DispatchEvent(handler, data);
		}
		
		public void DispatchEvent(string event_name, ExpandoObject data)
		{
			SocialNetwork.DispatchEvent(event_name, data);
		}
	}
}
