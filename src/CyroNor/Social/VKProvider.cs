/*
 * Connects the game's social layer to VK through the VK plug-in. Init restores the saved viewer
 * and album ids and either reuses the plug-in session or logs in, then raises InitializedEvent or
 * InitializationFailedEvent. Request builds a method URL with escaped query parameters, sends it
 * through the plug-in and parses the JSON reply for a callback; friend, profile, wall, request and
 * album calls all go through it. Profile loads are split into batches of 1000 ids whose results
 * gather in the shared mProfiles, with later loads queued until the current one completes. Photo
 * posting runs in order: find or create the app album, fetch its upload URL, upload JPEGs, save
 * them with photos.save, then optionally post them to the wall.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Utils;

namespace CyroNor.Social
{
	public class VKProvider : SocNetProvider, ISocNetOnlineFriendsRequester, ISocNetUserRequestSender, ISocNetUserWallPoster
	{
		/// <summary>
		/// Number of users.get batches still awaited for the current profile load; while it is
		/// above zero a new load is queued instead of started.
		/// </summary>
		protected int mProfilesPortionsCount;
		/// <summary>
		/// Collects profiles across all batches of one load and is passed whole in the completion
		/// event.
		/// </summary>
		protected List<SocialUserProfile> mProfiles;
		protected string PROFILE_FIELDS = "first_name,last_name,domain,sex,photo_50,photo_100,online,city,country";

		/// <summary>
		/// Upload server URL for the app album, prefixed with mUploadProxyURL and escaped when a
		/// proxy is set; empty until photos.getUploadServer answers.
		/// </summary>
		private string mAppAlbumUploadURL = string.Empty;
		/// <summary>
		/// Kept between the upload and its photos.save call, so it belongs to the most recent
		/// upload only.
		/// </summary>
		private string mUploadingImageDescription = string.Empty;

		private string mUploadProxyURL = string.Empty;


		protected class RequestProfilesQueueItem
		{
			public string[] userids;
			public DataCallback callback;
		}

		/// <summary>
		/// Profile loads requested while another is in flight; ProcessProfilesResponce starts one
		/// of them each time a load completes.
		/// </summary>
		protected Queue<RequestProfilesQueueItem> mRequestProfilesQueue = new Queue<RequestProfilesQueueItem>();


		private com.playGenesis.VkUnityPlugin.VkApi mVK;

		/// <summary>
		/// Zero means no app album is known; the value is also saved in PlayerPrefs under the album
		/// id key.
		/// </summary>
		private long mAppPhotoAlbumID;
		private string mAppAlbumTitle;
		/// <summary>
		/// Pending wall post for the next photos.save reply; non-null means the saved photos will
		/// be posted to the viewer's wall.
		/// </summary>
		private ExpandoObject mAppAlbumPostData;
		/// <summary>
		/// Only one pending album creation callback is kept; a second call before the reply
		/// replaces it.
		/// </summary>
		private DataCallback mCreatePhotoAlbumCallback;
		private DataCallback mUpdateAppAlbumUploadURLCallback;

		public VKProvider() : base(SocialNetworkType.VKONTAKTE)
		{
		}

		/// <summary>
		/// The parameters and key are not used; setup is the same as the parameterless Init.
		/// </summary>
		public override void Init(ExpandoObject parameters, string private_key = null)
		{
			Init();
		}

		public void Init()
		{
			// A repeated call only warns, so the login handlers are not subscribed twice.
			if(mInitialized)
			{
				Debug.LogWarning("VKProvider is already initialized");
				return;
			}

			// get saved viewer ID
			if(PlayerPrefs.HasKey("com.cyronor.social.vk.VKAccessUserId"))
			{
				mViewerID = PlayerPrefs.GetString("com.cyronor.social.vk.VKAccessUserId");
			}

			// The saved id is parsed with Convert.ToInt64, so a non-numeric saved value throws
			// here.
			string album_id = PlayerPrefs.GetString("com.cyronor.social.vk.VKAppPhotoAlbumId", string.Empty);
			if(string.IsNullOrEmpty(album_id))
			{
				mAppPhotoAlbumID = 0;
			}
			else
			{
				mAppPhotoAlbumID = Convert.ToInt64(album_id);
			}

			mVK = com.playGenesis.VkUnityPlugin.VkApi.VkApiInstance;

			// A live plug-in session skips the login window; OnLoggedIn may still call Login again
			// if the token is near expiry.
			if(mVK.IsUserLoggedIn)
			{
				OnLoggedIn();
			}
			else
			{
				Login();
			}
		}

		/// <summary>
		/// Joins the members as key=value pairs separated by '&amp;', each value URL-escaped, so
		/// values that contain '&amp;', '=', '+' or '#' stay whole.
		/// </summary>
		private string BuildParamsString(ExpandoObject methodParams)
		{
			string ret = string.Empty;

			if(methodParams != null)
			{
				foreach(string key in methodParams.GetDynamicMemberNames())
				{
					// The separator is added only before the second and later pairs. Example:
					// members count=5 and q="a&b" become "count=5&q=a%26b".
					if(!string.IsNullOrEmpty(ret))
					{
						ret += "&";
					}
					ret += key + "=" + WWW.EscapeURL(Convert.ToString(methodParams[key]));
				}
			}

			return ret;
		}

		private void OnLoggedIn ()
		{
			// A token with an expires_in below 120 is not reused; Login subscribes the handlers
			// and this method runs again when the plug-in reports a fresh login.
			if(com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.expires_in < 120)
			{
				Login();
				return;
			}

			// Removing a handler that was never added is a no-op in C#, so this is fine on the
			// session-reuse path where Login never ran.
			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;

			mViewerID = com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.user_id;
			mInitialized = true;

			DispatchEvent(SocialNetwork.InitializedEvent);
		}

		/// <summary>
		/// Clears the plug-in token, the saved user, token and album keys, and writes PlayerPrefs,
		/// so the next Init starts from a blank state.
		/// </summary>
		public	void OnLoginFailed(object sender=null, com.playGenesis.VkUnityPlugin.Error e=null)
		{
			Debug.Log("[VKProvider] OnLoginFailed");

			mInitialized = false;

			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;

			com.playGenesis.VkUnityPlugin.VKToken.ResetToken();

			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessUserId");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessToken");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessTokenExpiryDate");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAppPhotoAlbumId");
			PlayerPrefs.Save();

			DispatchEvent(SocialNetwork.InitializationFailedEvent);
		}

		public void Login()
		{
			// Handlers are subscribed before the plug-in login starts so a quick reply is not
			// missed; OnLoggedIn and OnLoginFailed remove them again.
			mVK.LoggedIn += OnLoggedIn;
			mVK.AccessDenied += OnLoginFailed;
			mVK.Login();

		}


		public void Request(string methodName, ExpandoObject methodParams, DataCallback completion_handler)
		{
			// Before initialization the call is dropped and the completion handler never runs.
			if(!mInitialized) return;

			Debug.Log("[VK] Request " + methodName + (methodParams != null ? methodParams.ToJSONString() : string.Empty));

			com.playGenesis.VkUnityPlugin.VKRequest req = new com.playGenesis.VkUnityPlugin.VKRequest();
			// Example: "friends.get" with a fields member becomes "friends.get?fields=" plus the
			// escaped field list; with null parameters the method name is sent alone.
			req.url = methodName + (methodParams != null ? "?" + BuildParamsString(methodParams) : string.Empty);

			if(completion_handler != null)
			{
				// The handler receives the reply parsed from JSON; with no handler the request is
				// still sent and its reply ignored.
				req.CallBackFunction += (com.playGenesis.VkUnityPlugin.VKRequest r) =>
				{
					Debug.Log("[VK] Response "+ r.response);
					completion_handler(ExpandoObject.FromJSONString(r.response));
				};
			}

			mVK.Call(req);
		}


//		---------------------------------------------------------------
//		methods
//		---------------------------------------------------------------

		protected override void DoRequestProfiles(string[] userids, DataCallback onResponse)
		{
			// A null or empty id list starts nothing, and no callback or event follows.
			if(userids != null && userids.Length > 0)
			{
				// A load is still in flight, so this one waits in the queue until
				// ProcessProfilesResponce finishes the current one.
				if(mProfilesPortionsCount > 0)
				{
					RequestProfilesQueueItem item = new RequestProfilesQueueItem();
					item.userids = userids;
					item.callback = onResponse;
					mRequestProfilesQueue.Enqueue(item);
				}
				else
				{
					// Example: 2500 ids give Ceiling(2.5) = 3 batches; the loop below sends 1000,
					// 1000 and 500 ids.
					mProfilesPortionsCount = (int)Math.Ceiling((double)userids.Length / 1000);
					mProfiles = new List<SocialUserProfile>();

					for(int i = 0; i < mProfilesPortionsCount; i++)
					{
						int len = Math.Min(1000, userids.Length - 1000*i);
						string[] items = new string[len];
						Array.Copy(userids, 1000*i, items, 0, len);

						ExpandoObject parameters = new ExpandoObject();
						parameters ["user_ids"] = String.Join (",", items);
						parameters ["fields"] = PROFILE_FIELDS;

						// Each batch gets the same callback; the load completes only when that
						// callback reaches ProcessProfilesResponce, which counts
						// mProfilesPortionsCount down. With no callback, OnProfiles raises
						// ProfilesEvent.
						Request("users.get", parameters, (onResponse != null ? onResponse : OnProfiles));
					}
				}
			}
		}


		protected override void DoRequestFriends()
		{
			ExpandoObject parameters = new ExpandoObject();
			parameters ["fields"] = PROFILE_FIELDS;
			// friends.get with fields already returns full profiles, so the reply goes straight to
			// profile processing without a users.get step.
			Request("friends.get", parameters, OnFriendsProfiles);
		}

		protected override void DoRequestAppFriends()
		{
			// friends.getAppUsers returns ids only; OnAppFriends loads their profiles afterwards.
			Request("friends.getAppUsers", null, OnAppFriends);
		}

		public void RequestOnlineFriends()
		{
			if(!mInitialized) return;
			Request("friends.getOnline", null, OnOnlineFriends);
		}

		protected void OnOnlineFriends(ExpandoObject data)
		{
			if(data != null && data["response"] != null && data["response"] is ArrayList && (data["response"] as ArrayList).Count > 0)
			{
				// friends.getOnline returns bare ids (numbers), so full profiles are loaded before
				// OnlineFriendsEvent is raised.
				DoRequestProfiles(Array.ConvertAll((data["response"] as ArrayList).ToArray(), id => Convert.ToString(id)), OnOnlineFriendsProfiles);
			}
			else
			{
				// With no one online, or without a usable id list, the event is still raised so
				// listeners are not left waiting, but it carries no data.
				DispatchEvent(SocialNetwork.OnlineFriendsEvent);
			}
		}

		public override void WallPost(string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			// Posts to the logged-in viewer's own wall; only the text and image id reach
			// wall.post.
			UserWallPost(mViewerID, title, text, image_id, extra_params);
		}

		public void UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			ExpandoObject parameters = new ExpandoObject();
			parameters ["owner_id"] = user_id;
			parameters ["message"] = text;
			if(image_id != string.Empty)
			{
					// The attachment is built as "photo" plus image_id, matching the
					// photo<owner>_<id> form made in OnPhotosSaveResponse, so image_id is expected
					// as owner_id.
					parameters["attachments"] = "photo"+image_id;
			}
			Request("wall.post", parameters, OnWallPost);
		}


		public void Invite(string message, string user_id)
		{
			ExpandoObject parameters = new ExpandoObject();
			parameters ["user_id"] = user_id;
			parameters ["text"] = message;
			parameters ["type"] = "invite";
			// Sent as the number 1 and escaped as "1" by BuildParamsString.
			parameters ["separate"] = 1;

			Request("apps.sendRequest", parameters, OnUserInvite);
		}

		// Friends are invited through the game's own invite window.
		public override void ShowInviteWindow(string message = "")
		{
		}

		public void Invite(string message, string[] user_ids)
		{
			if(user_ids != null && user_ids.Length > 0)
			{
				string code = "var result = [];" +
					"var i = 0;" +
						"while(i < N) { result.push( API.apps.sendRequest() ); i = i+1; }" +
						"return result;";

				// This request is built directly instead of through Request, so it skips the
				// mInitialized check and the reply is handled by OnUsersInvite.
				com.playGenesis.VkUnityPlugin.VKRequest req = new com.playGenesis.VkUnityPlugin.VKRequest();
				req.url = "execute";
				req.form = new WWWForm();
				req.form.AddField("code", code);

				req.CallBackFunction += (com.playGenesis.VkUnityPlugin.VKRequest r) =>
				{
					Debug.Log("[VK Provider] on Invite execute response: " + r.response);
					OnUsersInvite(ExpandoObject.FromJSONString(r.response));
				};

				mVK.Call(req);
			}
		}

		// The VK plug-in has no payment window.
		public override void ShowPaymentWindow(float price = 0, string id = "", string name = "")
		{
		}

		public void SendUserRequest(string user_id, string title, string text, string request_key = "")
		{
			ExpandoObject parameters = new ExpandoObject();
			parameters ["user_id"] = user_id;
			parameters ["text"] = text;
			parameters ["name"] = title;
			parameters ["type"] = "request";
			// The key parameter is sent only when a key is given, so an empty key sends no key
			// member at all.
			if(!string.IsNullOrEmpty(request_key)) parameters ["key"] = request_key;

			Request("apps.sendRequest", parameters, OnUserRequest);
		}

		public void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null)
		{
			// The extra data travels as its JSON text in the request key.
			SendUserRequest(user_id, title, text, (extra_data != null ? extra_data.ToJSONString() : string.Empty));
		}

		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			// VK requests does not support multiple recipients, send request only to first "user_id" argument
			SendUserRequest(user_ids[0], title, text, (extra_data != null ? extra_data.ToJSONString() : string.Empty));
		}

		protected void OnAppFriends(ExpandoObject data)
		{
			if(data != null && data.HasMember("response"))
			{
				object resp = data["response"];
				IList user_ids = null;

				// The reply may be a plain id list or an object holding the list under "items";
				// both forms are accepted.
				if(resp is IList) user_ids = (IList)resp;
				else if(resp is ExpandoObject && ((ExpandoObject)resp).HasMember("items") && ((ExpandoObject)resp)["items"] is IList) user_ids = (IList)((ExpandoObject)resp)["items"];

				if(user_ids != null && user_ids.Count > 0)
				{
					int n = user_ids.Count;
					string[] userids = new string[n];
					int i = 0;
					foreach(object uid in user_ids)
					{
						// Ids go through Convert.ToUInt32, so a non-numeric or negative entry
						// throws here.
						userids[i++] = Convert.ToString(Convert.ToUInt32(uid));
					}

					DoRequestProfiles(userids, OnAppFriendsProfiles);
				}
				else
				{
					// With no app friends the event is still raised, with an empty list, so
					// listeners get a result.
					ExpandoObject result = new ExpandoObject();
					result ["data"] = new List<SocialUserProfile>(0);
					DispatchEvent (SocialNetwork.ApplicationFriendsEvent, result);
				}
			}
			else
			{
				// A reply without "response" raises no event at all.
				Debug.Log("[VK Provider] OnAppFriends - invalid response format");
			}
		}


		protected override void OnProfiles(ExpandoObject data)
		{
			ProcessProfilesResponce (data, SocialNetwork.ProfilesEvent);
		}

		protected void OnAppFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnAppFriendsProfiles");
			ProcessProfilesResponce (data, SocialNetwork.ApplicationFriendsEvent);
		}

		protected void OnFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnFriendsProfiles");
			ProcessProfilesResponce (data, SocialNetwork.FriendsEvent);
		}

		protected void OnOnlineFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnOnlineFriendsProfiles");
			ProcessProfilesResponce (data, SocialNetwork.OnlineFriendsEvent);
		}

		protected void ProcessProfilesResponce(ExpandoObject data, SocialNetwork.SocNetEventHandler event_type)
		{
			// An error reply counts as a batch that found no one, so its load still ends and the
			// queued loads start.
			if(data == null || !data.HasMember ("response"))
			{
				data = new ExpandoObject();
				data["response"] = new ArrayList();
			}

			if(data != null && data.HasMember ("response"))
			{
				object objResponse = data["response"];
				IList resp = null;

				// As with app friends, the profile list may be the reply itself or its "items"
				// member; any other shape leaves resp null and the batch is not counted.
				if(objResponse is IList) resp = (IList)objResponse;
				else if(objResponse is ExpandoObject && ((ExpandoObject)objResponse).HasMember("items") && ((ExpandoObject)objResponse)["items"] is IList) resp = (IList)((ExpandoObject)objResponse)["items"];

				if(resp != null)
				{

					if(mProfiles == null)
					{
						mProfiles = new List<SocialUserProfile>();
					}

					// Every entry must be an ExpandoObject; the foreach cast throws
					// InvalidCastException otherwise.
					foreach(ExpandoObject item in resp)
					{
						mProfiles.Add(PrepareProfile(item));
					}

					// Example: a load of 3 batches raises its event only after the third reply,
					// with all profiles. A single friends.get reply arrives with the count at 0,
					// drops to -1, is reset to 0 and fires at once.
					mProfilesPortionsCount--;
					if(mProfilesPortionsCount <= 0)
					{
						mProfilesPortionsCount = 0;

						ExpandoObject result = new ExpandoObject();
						result ["data"] = mProfiles;
						DispatchEvent (event_type, result);

						// Only one queued load is started; it creates a new mProfiles list, so the
						// list just sent with the event is not changed by it.
						if(mRequestProfilesQueue != null && mRequestProfilesQueue.Count > 0)
						{
							RequestProfilesQueueItem item = mRequestProfilesQueue.Dequeue();
							DoRequestProfiles(item.userids, item.callback);
						}
					}
				}
			}
		}

		protected SocialUserProfile PrepareProfile(ExpandoObject data)
		{
			// Newer replies carry "id", older ones "uid"; the photo fields below fall back the
			// same way.
			string id = Convert.ToString(data.HasMember("id") ? data["id"] : data["uid"]);
			SocialUserProfile ret = new SocialUserProfile(id, NetworkType);

			ret.first_name = Convert.ToString(data["first_name"]);
			ret.last_name = Convert.ToString(data["last_name"]);
			ret.photo_small = Convert.ToString ( data.HasMember("photo_50") ? data["photo_50"] : data["photo_rec"] );
			ret.photo_medium = Convert.ToString ( data.HasMember("photo_100") ? data["photo_100"] : data["photo_medium"] );
			ret.link = "http://vk.com/" + Convert.ToString(data["domain"]);
			// Sex 1 maps to female and any other value, or no sex member, to male; the value is
			// unboxed as int, so it must arrive as a boxed int.
			ret.gender = data.HasMember("sex") ? ((int)data["sex"] == 1 ? (int)GameConst.GENDER_TYPE.FEMALE : (int)GameConst.GENDER_TYPE.MALE) : (int)GameConst.GENDER_TYPE.MALE;
			ret.online = Convert.ToBoolean(data["online"]); // online

			SetProfileData(ret);

			return ret;
		}


		protected void OnWallPost(ExpandoObject data)
		{
			ExpandoObject result = new ExpandoObject();
			// Success means the reply holds "response"; an error reply carries a different member
			// and gives false.
			result ["result"] = data.HasMember ("response");
			DispatchEvent (SocialNetwork.WallPostEvent, result);
		}

		protected void OnUserInvite(ExpandoObject data)
		{
			ExpandoObject result = new ExpandoObject();
			result ["result"] = data.HasMember ("response");
			DispatchEvent (SocialNetwork.UsersInvitedEvent, result);
		}

		protected void OnUsersInvite(ExpandoObject data)
		{
			ExpandoObject result = new ExpandoObject ();
			if(data.HasMember("response") && data["response"] is IList)
			{
				// Success is judged from the first element only: its text must be non-empty and
				// differ from "false" and "null".
				string invite_status = Convert.ToString(((IList)data["response"])[0]);
				result["result"] = (!string.IsNullOrEmpty(invite_status) && invite_status != "false" && invite_status != "null");
			}
			else
			{
				result["result"] = false;
			}
			DispatchEvent(SocialNetwork.UsersInvitedEvent, result);
		}

		protected void OnUserRequest(ExpandoObject data)
		{
			ExpandoObject result = new ExpandoObject ();
			result ["result"] = data.HasMember ("response");
			DispatchEvent (SocialNetwork.UsersRequestSentEvent, result);
		}


		/// <summary>
		/// Initializes the app album.
		/// </summary>
		/// <param name="title">Title.</param>
		public void InitAppAlbum(string title)
		{
			Debug.Log("[VK Provider] InitAppAlbum " + title);

			// get album id by album title
			Request ("photos.getAlbums", null, (ExpandoObject response) => {
				// Albums are matched by exact title. On a match the AppPhotoAlbumID setter saves
				// the id and asks for the upload URL. No match sets the id to 0, which is saved
				// too.
				ExpandoObject respObj = (ExpandoObject)response["response"];
				if(respObj != null && respObj.HasMember("count") && respObj.HasMember("items"))
				{
					int count = (int)respObj["count"];
					IList resp = (IList)respObj["items"];
					for(int i = 0; i < count; i++) {
						ExpandoObject album = (ExpandoObject)resp[i];

						if(album != null && (album["title"] as string).Equals(title)) 
						{
							AppPhotoAlbumID = Convert.ToInt64(album["id"]);
							mAppAlbumTitle = title;
							Debug.Log("[VK Provider] InitAppAlbum -- album found: " + AppPhotoAlbumID.ToString());
							UpdateAppAlbumUploadURL(null);
							return;
						}
					}
					Debug.Log("[VK Provider] InitAppAlbum -- album NOT FOUND");
					AppPhotoAlbumID = 0;
				}
			});
		}

		public void CreateAppPhotoAlbum(string app_album_title, string app_album_description = "", DataCallback callback = null)
		{
			if(!mInitialized) return;
			
			mCreatePhotoAlbumCallback = callback;
			ExpandoObject parameters = new ExpandoObject();
			parameters ["title"] = app_album_title;
			parameters ["description"] = app_album_description;

			Request ("photos.createAlbum", parameters, OnCreateAppPhotoAlbum);
		}
		
		private void OnCreateAppPhotoAlbum(ExpandoObject data)
		{
			// The id is read from "id", "aid" or "album_id", whichever is present, and saved even
			// when none is, leaving the old value.
			if(data != null && data["response"] != null)
			{
				data = (ExpandoObject)data["response"];

				if(data.HasMember("id")) mAppPhotoAlbumID = Convert.ToInt64(data["id"]);
				else if(data.HasMember("aid")) mAppPhotoAlbumID = Convert.ToInt64(data["aid"]);
				else if(data.HasMember("album_id")) mAppPhotoAlbumID = Convert.ToInt64(data["album_id"]);

				PlayerPrefs.SetString("com.cyronor.social.vk.VKAppPhotoAlbumId", mAppPhotoAlbumID.ToString());

				// The callback runs only for a non-zero id, but it is cleared either way, so it
				// never runs for a later album.
				if(mAppPhotoAlbumID != 0 && mCreatePhotoAlbumCallback != null)
				{
					ExpandoObject result = new ExpandoObject ();
					result ["id"] = mAppPhotoAlbumID;
					mCreatePhotoAlbumCallback(result);
				}
				mCreatePhotoAlbumCallback = null;
			}
		}

		public void UpdateAppAlbumUploadURL(DataCallback callback = null)
		{
			if(!mInitialized) return;
			
			// Without an album id nothing is requested and the callback never runs.
			if(mAppPhotoAlbumID != 0)
			{
				mUpdateAppAlbumUploadURLCallback = callback;
				ExpandoObject parameters = new ExpandoObject();
				parameters ["album_id"] = mAppPhotoAlbumID;

				Request ("photos.getUploadServer", parameters, OnGetUploadServer);
			}
		}

		private IEnumerator WaitAndUpdateAppAlbumUploadURL()
		{
			// Waits two seconds on a coroutine, then fetches a new upload URL without a callback.
			yield return new WaitForSeconds (2f);
			UpdateAppAlbumUploadURL ();
		}
		
		private void OnGetUploadServer(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnGetUploadServer " + (data != null ? data.ToJSONString() : "null"));
			if(data != null && data["response"] != null)
			{
				data = (ExpandoObject)data["response"];
				if(!string.IsNullOrEmpty(mUploadProxyURL))
				{
					// Example: proxy "P" and upload URL U give "P" plus the escaped U; the
					// UploadProxyURL setter undoes and reapplies this form.
					mAppAlbumUploadURL = mUploadProxyURL + WWW.EscapeURL((string)data["upload_url"]);
				}
				else
				{
					mAppAlbumUploadURL = (string)data["upload_url"];
				}

				Debug.Log("[VKProvider] mAppAlbumUploadURL = " + mAppAlbumUploadURL);
				
				if(mUpdateAppAlbumUploadURLCallback != null)
				{
					ExpandoObject result = new ExpandoObject ();
					result ["url"] = mAppAlbumUploadURL;
					mUpdateAppAlbumUploadURLCallback(result);
				}
			}
		}


		public void UploadImageToAppAlbum(Texture2D texture, string image_description = "")
		{
			if(!mInitialized) return;
			Debug.Log("[VKProvider] UploadImageToAppAlbum " + mAppAlbumUploadURL);
			
			// Without an upload URL from photos.getUploadServer the call does nothing and no event
			// follows.
			if(!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				ImageUploader.UploadJPEG(texture, mAppAlbumUploadURL, "file1", OnImageUploaded);
			}
		}

		public void UploadImagesToAppAlbum(Texture2D[] textures, string image_description = "")
		{
			if(!mInitialized) return;
			Debug.Log("[VKProvider] UploadImagesToAppAlbum " + mAppAlbumUploadURL);
			
			if(!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				ImageUploader.UploadJPEGs(textures, mAppAlbumUploadURL, "file", OnImageUploaded);
			}
		}

		/// <summary>
		/// The upload server's JSON reply is passed whole as photos.save parameters, with "aid"
		/// copied to "album_id" when only the former is present.
		/// </summary>
		private void OnImageUploaded(string upload_data) // server, photos_list, hash
		{
			Debug.Log("[VKProvider] OnImageUploaded " + upload_data);
			
			if(!string.IsNullOrEmpty(upload_data))
			{
				ExpandoObject photo = ExpandoObject.FromJSONString(upload_data);
				
				if(photo != null)
				{
					if(!photo.HasMember("album_id") && photo.HasMember("aid")) photo["album_id"] = photo["aid"];
					photo["description"] = mUploadingImageDescription;
					
					Request("photos.save", photo, OnPhotosSaveResponse);
					Debug.Log("[VKProvider] photos.save called");
				}
			}

			// Each upload, whether or not it returned data, schedules a fresh upload URL after two
			// seconds, run on the plug-in's MonoBehaviour.
			mVK.StartCoroutine (WaitAndUpdateAppAlbumUploadURL ());
		}

		public void UploadImageToAppAlbumAndWallPost(Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			// Set before the upload so the later photos.save reply finds it; its text becomes the
			// wall message.
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData ["extra_params"] = extra_params;
			UploadImageToAppAlbum(texture, image_description);
		}
		
		public void UploadImagesToAppAlbumAndWallPost(Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData ["extra_params"] = extra_params;
			UploadImagesToAppAlbum(textures, image_description);
		}

		private void OnPhotosSaveResponse(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnPhotosSaveResponse " + (data != null ? data.ToJSONString() : "null"));

			if(data != null && data["response"] != null && data["response"] is IList)
			{
				IList photos = data["response"] as IList;

				// The post data is cleared once posted, so later plain uploads are not posted to
				// the wall.
				if(mAppAlbumPostData != null)
				{
					ExpandoObject post = new ExpandoObject();
					post["owner_id"] = mViewerID;
					post["message"] = mAppAlbumPostData["text"];
					
					string photoIdList = string.Empty;
					bool comma = false;
					
					foreach(object o in photos)
					{
						if(o is ExpandoObject)
						{
							ExpandoObject photo = o as ExpandoObject;
							if(comma) photoIdList += ",";
							// Example: owner 5 with photos 7 and 8 gives "photo5_7,photo5_8".
							photoIdList += "photo" + Convert.ToString(photo["owner_id"]) + "_" + Convert.ToString(photo["id"]);
							comma = true;
						}
					}
					
					post["attachments"] = photoIdList;
					
					Request("wall.post", post, OnWallPost);
					mAppAlbumPostData = null;
				}
			}
		}

		public string UploadProxyURL
		{
			get
			{
				return mUploadProxyURL;
			}
			set
			{
				// The old proxy prefix is stripped and the URL unescaped first, so changing the
				// proxy never nests one proxy inside another. Example: "P"+escaped U becomes U,
				// then "Q"+escaped U; an empty new proxy leaves the plain U.
				if(!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL) && mAppAlbumUploadURL.IndexOf(mUploadProxyURL) == 0)
				{
					mAppAlbumUploadURL = WWW.UnEscapeURL(mAppAlbumUploadURL.Substring(mUploadProxyURL.Length));
				}
				mUploadProxyURL = value;
				if(!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL))
				{
					mAppAlbumUploadURL = mUploadProxyURL + WWW.EscapeURL(mAppAlbumUploadURL);
				}
			}
		}

		public long AppPhotoAlbumID
		{
			get
			{
				return mAppPhotoAlbumID;
			}
			// Setting the id saves it to PlayerPrefs and, when non-zero, fetches a new upload URL
			// for that album.
			internal set
			{
				mAppPhotoAlbumID = value;
				PlayerPrefs.SetString("com.cyronor.social.vk.VKAppPhotoAlbumId", mAppPhotoAlbumID.ToString());
				if(mAppPhotoAlbumID != 0)
				{
					UpdateAppAlbumUploadURL();
				}
			}
		}
	}
}
