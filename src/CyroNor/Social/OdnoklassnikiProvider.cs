/*
 * Connects the shared social-network layer to the Odnoklassniki SDK: it logs the viewer in,
 * fetches profiles, friends and app users, and opens the SDK's publish, invite and suggest
 * dialogs. Init runs OK.Init, then either reads the current user or goes through OK.Auth. Only
 * after the viewer's profile has been prepared does it mark the provider initialized and raise
 * InitializedEvent. Profile lookups are split into portions of at most 100 ids, and their replies
 * are joined before one callback turns them into cached SocialUserProfile objects and one event.
 * The wall-post and invite methods show the optional fader, and OnDialogClosed, passed to every
 * dialog, hides it and raises DialogClosedEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CyroNor.Utils;
using Odnoklassniki;

// Docs: https://apiok.ru/dev/methods/
// Unity: http://v.ok.ru/sdk/unity3d/last/en/
/*
	Популярные операции
	Получение списка друзей    	friends.get
	Получение списка приложений	friends.getAppUsers
	Получение пользователя  	users.getInfo
*/

namespace CyroNor.Social
{
	public class OdnoklassnikiProvider : SocNetProvider, ISocNetOnlineFriendsRequester, ISocNetUserRequestSender, ISocNetUserWallPoster
	{
		/// <summary>
		/// Comma-separated field names; split, they go with every OK.GetInfo call, and
		/// PrepareProfile reads the matching OKUserInfo members from the answer.
		/// </summary>
		protected const string PROFILE_FIELDS = "uid,first_name,last_name,url_profile,gender,pic_1,pic128x128,pic_2,online";
		private string[] mProfileFields;
		
		/// <summary>
		/// Pending profile lookups; ProcessProfilesResponce starts at most one of them after each
		/// result it dispatches, so queued lookups run one after another.
		/// </summary>
		private Queue<RequestProfilesQueueItem> mRequestProfilesQueue = new Queue<RequestProfilesQueueItem>();
		
		//-------------------------------------------
		
		public GameObject fader;
		
		//-------------------------------------------
		
		public OdnoklassnikiProvider() : base(SocialNetworkType.ODNOKLASSNIKI)
		{
		}
		
		//-------------------------------------------

		private string[] ProfileFields
		{
			get
			{
				// Split once on first read and kept; a value given to the setter replaces it, and
				// setting null makes the next read split the constant again.
				if (mProfileFields == null)
				{
					mProfileFields = PROFILE_FIELDS.Split(',');
				}
				return mProfileFields;
			}
			set
			{
				mProfileFields = value;
			}
		}
		
		//--------------------------------------
		
		public override void Init(ExpandoObject parameters, string private_key = null)
		{
			// Both arguments are ignored; this runs the same path as the parameterless Init.
			Init();
		}
		
		public void Init()
		{
			// A second call only logs a warning and raises no event, so a listener waiting for
			// InitializedEvent gets nothing from calling Init again.
			if (mInitialized)
			{
				Debug.LogWarning("OdnoklassnikiProvider is already initialized");
				return;
			}
			
			OK.Init(delegate(bool initSuccess)
			{
				if (!initSuccess)
				{
					// A failed SDK init is a failed initialization for the listeners.
					Debug.Log("OK.Init() failed :(");
					DispatchEvent(SocialNetwork.InitializationFailedEvent);
					return;
				}

				// Init был ок
				if (OK.IsLoggedIn)
				{
					OnLoggedIn();
				}
				else
				{
					Login();
				}
			});			
		}
		
		private void OnLoggedIn()
		{
			OK.GetCurrentUser(this.OnGetCurrentUser);
		}

		private void OnGetCurrentUser(OKUserInfo user_data)
		{
			// The viewer ID and the prepared profile are set before mInitialized and
			// InitializedEvent, so listeners can read ViewerID, and ViewerProfile if the profile
			// had a first name, as soon as the event arrives.
			mViewerID = user_data.uid;
			
			PrepareProfile(user_data);
			
			mInitialized = true;
			
			DispatchEvent(SocialNetwork.InitializedEvent);
		}
		
		public void OnLoginFailed()
		{
			Debug.Log("[OdnoklassnikiProvider] OnLoginFailed");
			mInitialized = false;
			
			DispatchEvent(SocialNetwork.InitializationFailedEvent);
		}
		
		public void Login()
		{
			OK.Auth(delegate(bool success)
			{
				if (success)
				{
					OnLoggedIn();
				}
				else
				{
					OnLoginFailed();
				}
			});
		}

		public override void Logout()
		{
			// Only local state is reset; no LogoutEvent is raised here.
			OK.Logout();
			
			mViewerID = string.Empty;
			mInitialized = false;
		}
		
		protected void DoRequestProfiles(string[] userids, OKGetInfoCallback callback)
		{
			// Null or empty input sends no request: the callback gets no users at once.
			if (userids != null && userids.Length > 0)
			{
				// Example: 250 ids give ceil(2.5) = 3 portions; the loop asks for ids 0-99,
				// 100-199 and, as the last portion, 200-249 (250 - 200 = 50 ids). With exactly 200
				// ids there are 2 portions, and the last still holds 100.
				int num_portions = Mathf.CeilToInt(userids.Length / 100.0f);
				int portions_left = num_portions;
								
				// A null callback falls back to OnProfiles, which raises ProfilesEvent.
				if (callback == null)
				{
					callback = OnProfiles;
				}
				
				ArrayList userids_list = new ArrayList(userids);
				// Shared by every portion's closure, as is portions_left: each reply appends its
				// users, and the reply that brings the count to zero hands all of them to callback
				// in arrival order, not in the order of userids.
				List<OKUserInfo> userinfos = new List<OKUserInfo>(userids_list.Count);
				for (int i = 0; i < num_portions; i ++)
				{
					OKGetInfoCallback inner_callback = delegate(OKUserInfo[] uinfo) {
						userinfos.AddRange(uinfo);
						portions_left -= 1;

						if (portions_left < 1)
						{
							callback(userinfos.ToArray());
							userinfos = null;
						}
					};
					
					int startIndex = i * 100;
					int count = ( (i == num_portions-1) ? userids.Length - i * 100 : 100 );
					
					ArrayList portion_list = userids_list.GetRange(startIndex, count);
					string[] portion_ids = (string[]) portion_list.ToArray(typeof(string));
					
					OK.GetInfo(inner_callback, portion_ids, this.ProfileFields);
				}				
			}
			else if (callback != null)
			{
				callback(new OKUserInfo[0]);
			}
		}
		
		protected override void DoRequestFriends()
		{
			OK.API("friends.get", delegate(Odnoklassniki.HTTP.Response response) {
				
				// Each element of the friends.get answer is turned into its string form and used
				// as a user id.
				string[] data = new string[response.Array.Count];
				for (int i = 0; i < response.Array.Count; i ++) {
					data[i] = response.Array[i].ToString();
				}
				// The friends' profiles come in DoRequestProfiles' portions of at most 100 ids.
				DoRequestProfiles(data, OnFriendsProfiles);
				
			});
		}
		
		protected override void DoRequestAppFriends()
		{
			// The SDK hands the id list to OnAppFriends, which fetches the matching profiles.
			OK.GetAppUsers(OnAppFriends);
		}
		
		public void RequestOnlineFriends()
		{
			if (!mInitialized)
				return;
		}
		
		protected void OnOnlineFriends(ExpandoObject data)
		{
            // Only an ArrayList under "response" leads to a profile lookup, and its elements must
            // be strings for the cast; anything else raises OnlineFriendsEvent with no data, so
            // listeners still get an answer.
            if (data != null && data["response"] != null && data["response"] is ArrayList)
				DoRequestProfiles((string[]) (data["response"] as ArrayList).ToArray(typeof(string)), OnOnlineFriendsProfiles);
			else
				DispatchEvent(SocialNetwork.OnlineFriendsEvent);
		}

		//----- Написать на стену пользователю -----
		
		public override void WallPost(string title, string text, string image_url="", ExpandoObject extra_params = null)
		{
			// Without a session nothing happens and no WallPostEvent is raised.
			if (!OK.IsLoggedIn)
				return;

			if (fader != null)
			{
				fader.SetActive(true);
			}
			
			// The dialog opens only after the image at image_url has loaded, because its texture
			// goes into the post as a photo; the same URL also goes into the app-link media
			// together with title and the viewer ID.
			CyroNor.Utils.SimpleImageLoader.Load(image_url, delegate(Texture2D image_texture) {
				OK.OpenPublishDialog(this.PublishCallback, OnDialogClosed,
					new List<OKMedia>() { OKMedia.Text(text),
										  OKMedia.Photo(image_texture),
										  OKMedia.App(string.Empty, image_url, string.Empty, title, title, mViewerID) });
			});
		}
		
		public void UserWallPost(string user_id, string title, string text, string image_url="", ExpandoObject extra_params = null)
		{			
			// Only a cached user can be posted for: first and last name "A" and "B" turn the text
			// into "A B, " + text. An uncached user gets no post.
			SocialUserProfile user = GetProfileData(user_id);
			if (user != null)
			{
				WallPost(title, user.first_name + " " + user.last_name + ", " + text, image_url, extra_params);
			}
		}
		
		//--------------------------------------
		//	UploadImageToAppAlbumAndPostInFeed
		//--------------------------------------
		public void UploadImageToAppAlbumAndWallPost(Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			UploadImagesToAppAlbumAndWallPost(new Texture2D[] {texture}, image_description, post_title, post_text, extra_params);
		}
		
		public void UploadImagesToAppAlbumAndWallPost(Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			if (!OK.IsLoggedIn)
				return;
			
			if (fader != null)
			{
				fader.SetActive(true);
			}
			
			List<OKMedia> medias = new List<OKMedia>();
			// Null textures are skipped, and the text is always added after the photos, so an
			// all-null array still opens a dialog holding just the text.
			foreach (Texture2D texture in textures)
			{
				if (texture != null)
				{
					medias.Add(OKMedia.Photo(texture));
				}
			}
			medias.Add(OKMedia.Text(post_text));
            
			OK.OpenPublishDialog(this.PublishCallback, OnDialogClosed, medias);
		}
		
		private void PublishCallback(Odnoklassniki.HTTP.Response response)
		{
			// A post published with no error is a "response", as VK's and Facebook's are.
			ExpandoObject data = new ExpandoObject();
			// Any non-empty Error leaves data without "response", which OnWallPost reports as
			// result false.
			if (string.IsNullOrEmpty(response.Error)) data["response"] = response.Array;
			OnWallPost(data);
		}
		
		//-------------------------------------
		// Пригласить друзей
		//-------------------------------------
		public override void ShowInviteWindow(string text = "")
		{
			if (!OK.IsLoggedIn)
				return;
			
			if (fader != null)
			{
				fader.SetActive(true);
			}
			
			// The invite dialog's reply is not read, so no UsersInvitedEvent follows; only
			// OnDialogClosed reacts to it.
			OK.OpenInviteDialog((response) => {}, OnDialogClosed, text);
		}
		
		//--------------------------------------
		
		void OnDialogClosed()
		{
			// Hides the fader shown by WallPost, the upload methods and ShowInviteWindow before
			// telling listeners the dialog is gone.
			if (fader != null)
			{
				fader.SetActive(false);
			}
			
			DispatchEvent(SocialNetwork.DialogClosedEvent);
		}
		
		//----- Открыть окно пополнения баланса -----
		//----- иден. в игре -----
		//----- стоимость -----
		//----- название -----
		public override void ShowPaymentWindow(float price = 0, string id = "", string name = "")
		{
		}
		
		//--------------------------------------------------
		
		public void SendUserRequest(string user_id, string title, string text, string request_key="")
		{
			SendUserRequest(new string[] { user_id }, title, text, request_key);
		}
		
		public void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null)
		{
			// extra_data is serialized to JSON and passed as the request key; a null object gives
			// an empty key.
			SendUserRequest(user_id, title, text, (extra_data != null) ? extra_data.ToJSONString() : string.Empty);
		}
		
		public void SendUserRequest(string[] user_ids, string title, string text, string request_key = "")
		{
			// Only text and user_ids reach the suggest dialog; its reply is not read, and
			// OnDialogClosed ends the flow.
			OK.OpenSuggestDialog((response) => {}, OnDialogClosed, text, user_ids);
		}
		
		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			SendUserRequest(user_ids, title, text, (extra_data != null) ? extra_data.ToJSONString() : string.Empty);
		}
		
		protected void OnAppFriends(string[] friends)
		{
			// With no app users the lookup is skipped, and the answer is an empty list under
			// "data", sent at once.
			if (friends != null && friends.Length > 0)
			{
				DoRequestProfiles(friends, OnAppFriendsProfiles);
			}
			else
			{
				ExpandoObject app_friends_data = new ExpandoObject();
				app_friends_data["data"] = new List<SocialUserProfile>(0);
				DispatchEvent(SocialNetwork.ApplicationFriendsEvent, app_friends_data);
			}
		}
		
		protected void OnProfiles(OKUserInfo[] users)
		{
			ProcessProfilesResponce(users, SocialNetwork.ProfilesEvent);
		}
		
		protected void OnAppFriendsProfiles(OKUserInfo[] users)
		{
			Debug.Log("[OD Provider] OnAppFriendsProfiles");
			ProcessProfilesResponce(users, SocialNetwork.ApplicationFriendsEvent);
		}
		
		protected void OnFriendsProfiles(OKUserInfo[] users)
		{
			Debug.Log("[OD Provider] OnFriendsProfiles");
			ProcessProfilesResponce(users, SocialNetwork.FriendsEvent);
		}
		
		protected void OnOnlineFriendsProfiles(OKUserInfo[] users)
		{
			Debug.Log("[OD Provider] OnOnlineFriendsProfiles");
			ProcessProfilesResponce(users, SocialNetwork.OnlineFriendsEvent);
		}
		
		protected void ProcessProfilesResponce(OKUserInfo[] users, SocialNetwork.SocNetEventHandler event_type)
		{
			// An empty result is dispatched as an empty list, so listeners always get an answer; a
			// null result dispatches nothing, and queued profile requests are not started.
			if (users != null)
			{
				List<SocialUserProfile> profiles = new List<SocialUserProfile>();
				foreach (OKUserInfo info in users)
				{
					// PrepareProfile also caches each profile, so later GetProfileData calls find
					// these users.
					profiles.Add(PrepareProfile(info));
				}
				
				ExpandoObject responce = new ExpandoObject();
				responce["data"] = profiles;
				
				DispatchEvent(event_type, responce);
				
				if (mRequestProfilesQueue.Count > 0)
				{
					RequestProfilesQueueItem queue_item = mRequestProfilesQueue.Dequeue();
					DoRequestProfiles(queue_item.userids, queue_item.callback);
				}
			}
		}
		
		protected SocialUserProfile PrepareProfile(OKUserInfo data)
		{
			SocialUserProfile profile = new SocialUserProfile(data.uid, NetworkType);
			profile.first_name = data.firstName;
			profile.last_name = data.lastName;
			profile.photo_small = data.pic1;
			profile.photo_medium = data.pic128x128;
			profile.photo_big = data.pic2;
			// Only the exact value "female" gives FEMALE; any other gender string, including an
			// empty one, maps to MALE.
			profile.gender = data.gender.Equals("female") ? (int)GameConst.GENDER_TYPE.FEMALE : (int)GameConst.GENDER_TYPE.MALE;
			// Online unless the field is empty or contains "offline" in any letter case: "web"
			// counts as online, "Offline" does not.
			profile.online = (!System.String.IsNullOrEmpty(data.online) && ! data.online.ToLower().Contains("offline"));
			
			// The profile is returned even when SetProfileData skips caching it because it lacks
			// an id or a first name.
			SetProfileData(profile);
			
			return profile;
		}
		
		protected void OnWallPost(ExpandoObject data)
		{
			ExpandoObject responce = new ExpandoObject();
			// result is true exactly when data has a "response" member, which PublishCallback sets
			// only for a reply with no error.
			responce["result"] = data.HasMember("response");
			DispatchEvent(SocialNetwork.WallPostEvent, responce);
		}
		
		protected void OnUserInvite(ExpandoObject data)
		{
			ExpandoObject responce = new ExpandoObject();
			responce["result"] = data.HasMember("response");
			DispatchEvent(SocialNetwork.UsersInvitedEvent, responce);
		}
		
		protected void OnUsersInvite(ExpandoObject data)
		{
			ExpandoObject responce = new ExpandoObject();
			
			// result is true only when the first list element, as a string, is non-empty and
			// neither "false" nor "null": ["1"] gives true, ["null"] gives false.
			if (data.HasMember("response") && data["response"] is IList)
			{
				string invite_status = System.Convert.ToString((data["response"] as IList)[0]);
				responce["result"] = (! string.IsNullOrEmpty(invite_status)) && invite_status != "false" && invite_status != "null";
			}
			else
			{
				responce["result"] = false;
			}
			DispatchEvent(SocialNetwork.UsersInvitedEvent, responce);
		}
		
		protected void OnUserRequest(ExpandoObject data)
		{
			ExpandoObject responce = new ExpandoObject();
			responce["result"] = data.HasMember("response");
			DispatchEvent(SocialNetwork.UsersRequestSentEvent, responce);
		}
	}
	
	/// <summary>
	/// Pairs the ids of a pending lookup with the callback that DoRequestProfiles will hand its
	/// joined result to.
	/// </summary>
	internal class RequestProfilesQueueItem
	{
		internal string[] userids;
		internal OKGetInfoCallback callback;
	}
}
