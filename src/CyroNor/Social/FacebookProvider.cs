/*
 * Signs the player in to Facebook and serves the game's social calls over the Facebook SDK and the
 * Graph API. Init parses the read permissions and starts FB.Init; its callback logs in when
 * needed, and OnLoggedIn fetches the viewer's profile before marking the provider initialized and
 * dispatching InitializedEvent. Profile and friend requests turn each Graph object into a
 * SocialUserProfile through PrepareProfile, while invites, requests and posts report their outcome
 * as SocialNetwork events. Most public calls do nothing until mInitialized is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace CyroNor.Social
{
	/// <summary>
	/// Social network provider over the Facebook SDK: login with read permissions, profiles and
	/// friends from the Graph API, invites and requests as app requests, posts to the feed.
	/// </summary>
	public class FacebookProvider : SocNetProvider, ISocNetUserRequestSender, ISocNetInvitableFriendsRequester
	{
		/// <summary>
		/// These fields are asked for in every profile and friends request, and PrepareProfile
		/// reads these names.
		/// </summary>
		protected const string PROFILE_FIELDS = "id,first_name,last_name,gender,link";
		private const string GRAPH_URL = "https://graph.facebook.com/";

		/// <summary>
		/// The app's Open Graph namespace, put in front of its actions.
		/// </summary>
		public string ApplicationNamespace = string.Empty;

		private string[] mPermissions;

		public FacebookProvider() : base(SocialNetworkType.FACEBOOK)
		{
		}

		public override void Init(ExpandoObject parameters, string private_key = null)
		{
			if (mInitialized)
			{
				Debug.LogWarning("FacebookProvider is already initialized");
				return;
			}

			// "permissions" holds the read permissions, comma-separated.
			string permissions = (parameters != null ? parameters["permissions"] as string : null);
			// Spaces are removed before the split, so "email, user_friends" gives ["email",
			// "user_friends"]; a missing or empty value gives no permissions.
			mPermissions = (string.IsNullOrEmpty(permissions) ? new string[0] : permissions.Replace(" ", string.Empty).Split(','));

			FB.Init(OnFBInitialized);
		}

		private void OnFBInitialized()
		{
			// A session that is still valid skips the login dialog.
			if (FB.IsLoggedIn)
			{
				OnLoggedIn();
			}
			else
			{
				FB.LogInWithReadPermissions(mPermissions, OnLogin);
			}
		}

		private void OnLogin(ILoginResult result)
		{
			if (FB.IsLoggedIn)
			{
				OnLoggedIn();
			}
			else
			{
				Debug.Log("[FacebookProvider] login failed: " + result.Error);
				// A cancelled or refused login leaves FB.IsLoggedIn false and ends here.
				DispatchEvent(SocialNetwork.InitializationFailedEvent);
			}
		}

		private void OnLoggedIn()
		{
			mViewerID = AccessToken.CurrentAccessToken.UserId;

			// As with Odnoklassniki, the viewer's profile is cached before InitializedEvent, so
			// ViewerProfile can be read in its handlers.
			FB.API("/me?fields=" + PROFILE_FIELDS, HttpMethod.GET, delegate(IGraphResult result) {
				ExpandoObject data = ParseResult(result);
				if (data == null)
				{
					// A failed profile request fails the whole initialization, even though the
					// login succeeded.
					DispatchEvent(SocialNetwork.InitializationFailedEvent);
					return;
				}

				PrepareProfile(data);
				// This is set only after the profile arrives, so every call guarded by
				// mInitialized stays a no-op until InitializedEvent.
				mInitialized = true;
				DispatchEvent(SocialNetwork.InitializedEvent);
			});
		}

		public override void Logout()
		{
			FB.LogOut();

			mViewerID = string.Empty;
			// With mInitialized cleared, the guarded calls are blocked again and Init passes its
			// guard anew.
			mInitialized = false;
		}

		//--------------------------------------

		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			// One Graph call answers for all ids, an object keyed by id.
			FB.API("/?ids=" + string.Join(",", userids) + "&fields=" + PROFILE_FIELDS, HttpMethod.GET, delegate(IGraphResult result) {
				// On a Graph error or an unparseable reply, the callback is never called.
				ExpandoObject data = ParseResult(result);
				if (data != null)
				{
					List<SocialUserProfile> profiles = new List<SocialUserProfile>();
					// Each member name is an id and its value is that user's profile object, so
					// the profiles follow the reply's members rather than the order of userids.
					foreach (string id in data.GetDynamicMemberNames())
					{
						profiles.Add(PrepareProfile((ExpandoObject)data[id]));
					}

					ExpandoObject response = new ExpandoObject();
					response["data"] = profiles;
					callback(response);
				}
			});
		}

		protected override void DoRequestAppFriends()
		{
			// Since Graph API 2.0 /me/friends lists only the friends who use the app too.
			RequestFriendsList("/me/friends", SocialNetwork.ApplicationFriendsEvent);
		}

		protected override void DoRequestFriends()
		{
			RequestFriendsList("/me/friends", SocialNetwork.FriendsEvent);
		}

		public void RequestInvitabeFriends()
		{
			if (!mInitialized) return;

			RequestFriendsList("/me/invitable_friends", SocialNetwork.InvitableFriendsEvent);
		}

		private void RequestFriendsList(string edge, SocialNetwork.SocNetEventHandler event_type)
		{
			// Answers with an error dispatch nothing, as with the other networks.
			FB.API(edge + "?fields=" + PROFILE_FIELDS, HttpMethod.GET, delegate(IGraphResult result) {
				ExpandoObject data = ParseResult(result);
				// The list sits under "data"; a reply without it dispatches nothing.
				if (data != null && data["data"] is IList)
				{
					List<SocialUserProfile> profiles = new List<SocialUserProfile>();
					foreach (ExpandoObject item in (IList)data["data"])
					{
						profiles.Add(PrepareProfile(item));
					}

					ExpandoObject response = new ExpandoObject();
					response["data"] = profiles;
					DispatchEvent(event_type, response);
				}
			});
		}

		private ExpandoObject ParseResult(IGraphResult result)
		{
			// Any error text makes the reply count as failed, whatever RawResult holds.
			if (!string.IsNullOrEmpty(result.Error))
			{
				Debug.Log("[FacebookProvider] " + result.Error);
				return null;
			}
			// A reply that is not a JSON object also comes back as null.
			return ExpandoObject.FromJSONString(result.RawResult);
		}

		protected SocialUserProfile PrepareProfile(ExpandoObject data)
		{
			// Convert.ToString turns a missing id into an empty string, and a numeric id parsed as
			// int or long into its digits.
			SocialUserProfile profile = new SocialUserProfile(Convert.ToString(data["id"]), NetworkType);
			profile.first_name = data["first_name"] as string;
			profile.last_name = data["last_name"] as string;
			profile.link = data["link"] as string;
			// Picture addresses are built from the id without a request: id "1001" gives GRAPH_URL
			// + "1001/picture?type=square", with "normal" and "large" for the bigger sizes.
			profile.photo_small = GRAPH_URL + profile.id + "/picture?type=square";
			profile.photo_medium = GRAPH_URL + profile.id + "/picture?type=normal";
			profile.photo_big = GRAPH_URL + profile.id + "/picture?type=large";
			// As with Odnoklassniki, female is 2 and anything else 1.
			profile.gender = ("female".Equals(data["gender"]) ? (int)GameConst.GENDER_TYPE.FEMALE : (int)GameConst.GENDER_TYPE.MALE);

			SetProfileData(profile);

			return profile;
		}

		//--------------------------------------

		public override void ShowInviteWindow(string text = "")
		{
			if (!mInitialized) return;

			FB.AppRequest(text, callback: delegate(IAppRequestResult result) {
				ExpandoObject response = new ExpandoObject();
				// Only success or failure is reported here, not the recipients.
				response["result"] = string.IsNullOrEmpty(result.Error);
				DispatchEvent(SocialNetwork.UsersInvitedEvent, response);
			});
		}

		public void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null)
		{
			SendUserRequest(new string[] { user_id }, title, text, extra_data);
		}

		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			if (!mInitialized) return;

			// extra_data travels as JSON text in the request's data field, and as an empty string
			// when there is none.
			string data = (extra_data != null ? extra_data.ToJSONString() : string.Empty);
			FB.AppRequest(text, user_ids, null, null, null, data, title, delegate(IAppRequestResult result) {
				if (string.IsNullOrEmpty(result.Error))
				{
					ExpandoObject response = new ExpandoObject();
					response["result"] = true;
					// These are the ids from result.To.
					response["to"] = new List<string>(result.To);
					DispatchEvent(SocialNetwork.UsersRequestSentEvent, response);
				}
				else
				{
					// The string overload hands the error to the handlers as the data's "text"
					// member.
					DispatchEvent(SocialNetwork.UsersRequestFailedEvent, result.Error);
				}
			});
		}

		// The Facebook SDK on phones has no payment window.
		public override void ShowPaymentWindow(float price = 0, string id = "", string name = "")
		{
		}

		//--------------------------------------

		public override void WallPost(string title, string text, string image = "", ExpandoObject extra_params = null)
		{
			WWWForm form = new WWWForm();
			form.AddField("name", title);
			form.AddField("message", text);
			if (!string.IsNullOrEmpty(image))
			{
				// An image is sent as a "picture" field only when one is given.
				form.AddField("picture", image);
			}
			PostToGraph("/me/feed", form);
		}

		/// <summary>
		/// Publishes an Open Graph action, e.g. "namespace:buy", with its objects as arguments.
		/// </summary>
		public void PostOpenGraph(string action, ExpandoObject args)
		{
			WWWForm form = new WWWForm();
			foreach (string key in args.GetDynamicMemberNames())
			{
				// Every value is sent as text through Convert.ToString, so int 5 goes as "5".
				form.AddField(key, Convert.ToString(args[key]));
			}
			PostToGraph("/me/" + action, form);
		}

		public void UploadImageToAppAlbumAndWallPost(Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			UploadImagesToAppAlbumAndWallPost(new Texture2D[] { texture }, image_description, post_title, post_text, extra_params);
		}

		/// <summary>
		/// Each photo goes to the app's album, and with its message it shows in the feed.
		/// </summary>
		public void UploadImagesToAppAlbumAndWallPost(Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			// Each texture gets its own POST, so handlers receive one WallPostEvent per picture,
			// each carrying the same post_text.
			foreach (Texture2D texture in textures)
			{
				WWWForm form = new WWWForm();
				form.AddBinaryData("image", texture.EncodeToPNG(), "image.png");
				form.AddField("message", post_text);
				PostToGraph("/me/photos", form);
			}
		}

		private void PostToGraph(string edge, WWWForm form)
		{
			// Feed posts, Open Graph actions and photos all report through WallPostEvent with only
			// a result flag, so handlers cannot tell them apart.
			if (!mInitialized) return;

			FB.API(edge, HttpMethod.POST, delegate(IGraphResult result) {
				ExpandoObject response = new ExpandoObject();
				response["result"] = string.IsNullOrEmpty(result.Error);
				DispatchEvent(SocialNetwork.WallPostEvent, response);
			}, form);
		}
	}
}
