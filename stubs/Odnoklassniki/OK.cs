// Stand-in for the Odnoklassniki Unity SDK's OK class.
using System;
using System.Collections.Generic;

namespace Odnoklassniki
{
	/// <summary>
	/// Signs in the local player. Their friends come from the friends setting (LocalPlayer.ReadFriends):
	/// friends.get lists them all and GetAppUsers those who play the game; a profile carries its pictures
	/// (pic1, pic128x128, pic2) on a stand-in host, from GetInfo those named in its fields (pic_1, pic128x128,
	/// pic_2), and GetInfo takes at most 100 ids, as users.getInfo does; any other request to OK's servers gets an
	/// empty list; the publish dialog keeps the post and closes; the invite and suggest dialogs cannot open: they
	/// answer with an error and close at once.
	/// </summary>
	public static class OK
	{
		private static string sUserId; // the signed-in user, null while signed out

		/// <summary>The posts published, each its media.</summary>
		public static readonly List<List<OKMedia>> Posts = new List<List<OKMedia>>();

		public static bool IsLoggedIn
		{
			get { return sUserId != null; }
		}

		public static void Init(Action<bool> callback)
		{
			callback(true);
		}

		public static void Auth(Action<bool> callback)
		{
			LocalPlayer player = LocalPlayer.Read();
			sUserId = (player != null ? player.id : null);
			callback(IsLoggedIn);
		}

		public static void Logout()
		{
			sUserId = null;
		}

		public static void GetCurrentUser(Action<OKUserInfo> callback)
		{
			OKUserInfo[] users = Users(new string[] { sUserId }, null);
			callback(users.Length > 0 ? users[0] : null);
		}

		/// <summary>
		/// Only the signed-in local player's and their friends' profiles are known here; other ids are left out.
		/// More than 100 ids are refused, with no users.
		/// </summary>
		public static void GetInfo(OKGetInfoCallback callback, string[] uids, string[] fields)
		{
			callback(uids.Length > 100 ? new OKUserInfo[0] : Users(uids, fields));
		}

		public static void API(string method, Action<HTTP.Response> callback)
		{
			HTTP.Response response = new HTTP.Response();
			if (IsLoggedIn && method == "friends.get")
			{
				response.Array.AddRange(LocalPlayer.ReadFriends().ConvertAll(f => f.id));
			}
			callback(response);
		}

		public static void GetAppUsers(Action<string[]> callback)
		{
			callback(IsLoggedIn ? LocalPlayer.ReadFriends().FindAll(f => f.app).ConvertAll(f => f.id).ToArray() : new string[0]);
		}

		public static void OpenPublishDialog(Action<HTTP.Response> callback, Action onClosed, List<OKMedia> media)
		{
			Posts.Add(media);
			UnityEngine.Debug.Log("[OK] OpenPublishDialog " + string.Join(", ", media));
			callback(new HTTP.Response());
			if (onClosed != null) onClosed();
		}

		public static void OpenInviteDialog(Action<HTTP.Response> callback, Action onClosed, string text, params string[] uids)
		{
			DialogNotAvailable(callback, onClosed);
		}

		public static void OpenSuggestDialog(Action<HTTP.Response> callback, Action onClosed, string text, params string[] uids)
		{
			DialogNotAvailable(callback, onClosed);
		}

		private static void DialogNotAvailable(Action<HTTP.Response> callback, Action onClosed)
		{
			HTTP.Response response = new HTTP.Response();
			response.Error = "Odnoklassniki is not available";
			callback(response);
			if (onClosed != null) onClosed();
		}

		/// <summary>The profiles asked for, with the pictures named in fields (all of them without fields).</summary>
		private static OKUserInfo[] Users(string[] uids, string[] fields)
		{
			List<OKUserInfo> users = new List<OKUserInfo>();
			foreach (LocalPlayer player in IsLoggedIn ? LocalPlayer.Known(sUserId) : new List<LocalPlayer>())
			{
				if (Array.IndexOf(uids, player.id) < 0)
				{
					continue;
				}
				OKUserInfo info = new OKUserInfo();
				info.uid = player.id;
				info.firstName = player.first_name;
				info.lastName = player.last_name;
				info.gender = player.gender;
				info.online = "mobile";
				info.pic1 = Asked(fields, "pic_1") ? "http://i.ok.example/" + player.id + "_50.png" : null;
				info.pic128x128 = Asked(fields, "pic128x128") ? "http://i.ok.example/" + player.id + "_128.png" : null;
				info.pic2 = Asked(fields, "pic_2") ? "http://i.ok.example/" + player.id + "_190.png" : null;
				users.Add(info);
			}
			return users.ToArray();
		}

		private static bool Asked(string[] fields, string field)
		{
			return fields == null || Array.IndexOf(fields, field) >= 0;
		}
	}
}
