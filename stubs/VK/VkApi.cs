// Stand-in for the VK Unity plug-in's VkApi (com.playGenesis.VkUnityPlugin).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	/// <summary>
	/// Signs in the local player and answers VK API calls through the request's own callback:
	/// users.get gives the local player's and their friends' profiles, the friend lists come from the
	/// friends setting (LocalPlayer.ReadFriends), a request to a friend is sent, wall posts, albums and
	/// saved photos are kept here (the upload server is the stand-in web host), and any other method gets
	/// VK's error answer, as VK's servers are out of reach. The query is read URL-decoded, and
	/// friends.getOnline gives the ids as numbers, as VK does.
	/// </summary>
	public class VkApi : MonoBehaviour
	{
		public static VKToken CurrentToken = new VKToken();

		/// <summary>What VK keeps: the wall posts' and saved photos' arguments, the albums' titles (id = place + 1).</summary>
		public static readonly List<Dictionary<string, string>> WallPosts = new List<Dictionary<string, string>>();
		public static readonly List<Dictionary<string, string>> Photos = new List<Dictionary<string, string>>();
		public static readonly List<string> Albums = new List<string>();

		public event Action LoggedIn;
		public event EventHandler<Error> AccessDenied;

		private static VkApi sInstance;

		public static VkApi VkApiInstance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new GameObject("VkApi").AddComponent<VkApi>();
				}
				return sInstance;
			}
		}

		public bool IsUserLoggedIn
		{
			get { return !string.IsNullOrEmpty(CurrentToken.user_id); }
		}

		public void Login()
		{
			LocalPlayer player = LocalPlayer.Read();
			if (player == null)
			{
				if (AccessDenied != null) AccessDenied(this, new Error());
				return;
			}

			CurrentToken.user_id = player.id;
			CurrentToken.expires_in = 86400; // a day, VK's usual token lifetime
			if (LoggedIn != null) LoggedIn();
		}

		public void Call(VKRequest request)
		{
			string[] url = request.url.Split('?');
			Dictionary<string, string> args = new Dictionary<string, string>();
			if (url.Length > 1)
			{
				foreach (string pair in url[1].Split('&'))
				{
					int eq = pair.IndexOf('=');
					args[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = (eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1)));
				}
			}

			object answer = null;
			if (IsUserLoggedIn)
			{
				switch (url[0])
				{
				case "users.get":
					answer = Users(args["user_ids"].Split(','));
					break;
				case "friends.get":
					List<object> friends = Users(LocalPlayer.ReadFriends().ConvertAll(f => f.id).ToArray());
					answer = new Dictionary<string, object> { { "count", friends.Count }, { "items", friends } };
					break;
				case "friends.getAppUsers":
					answer = LocalPlayer.ReadFriends().FindAll(f => f.app).ConvertAll(f => f.id);
					break;
				case "friends.getOnline":
					answer = LocalPlayer.ReadFriends().ConvertAll(f => long.Parse(f.id));
					break;
				case "apps.sendRequest":
					// The request's id, when it goes to a friend.
					string to;
					if (args.TryGetValue("user_id", out to) && LocalPlayer.ReadFriends().Exists(f => f.id == to)) answer = 1;
					break;
				case "wall.post":
					WallPosts.Add(args);
					answer = new Dictionary<string, object> { { "post_id", WallPosts.Count } };
					break;
				case "photos.getAlbums":
					List<object> albums = new List<object>();
					for (int i = 0; i < Albums.Count; i++)
						albums.Add(new Dictionary<string, object> { { "id", i + 1 }, { "title", Albums[i] } });
					answer = new Dictionary<string, object> { { "count", albums.Count }, { "items", albums } };
					break;
				case "photos.createAlbum":
					Albums.Add(args["title"]);
					answer = new Dictionary<string, object> { { "id", Albums.Count }, { "title", args["title"] } };
					break;
				case "photos.getUploadServer":
					answer = new Dictionary<string, object> { { "album_id", args["album_id"] }, { "upload_url", "http://pu.vk.example/upload?aid=" + args["album_id"] } };
					break;
				case "photos.save":
					// A photo each of the upload server's list.
					List<object> saved = new List<object>();
					foreach (JsonElement photo in JsonDocument.Parse(args["photos_list"]).RootElement.EnumerateArray())
					{
						Photos.Add(new Dictionary<string, string>(args) { { "photo", photo.GetProperty("photo").GetString() } });
						saved.Add(new Dictionary<string, object> { { "id", Photos.Count }, { "owner_id", CurrentToken.user_id }, { "album_id", args["album_id"] } });
					}
					answer = saved;
					break;
				}
			}

			request.response = JsonSerializer.Serialize(answer != null
				? new Dictionary<string, object> { { "response", answer } }
				: new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "error_code", 1 }, { "error_msg", "VK is not available" } } } });
			if (request.CallBackFunction != null) request.CallBackFunction(request);
		}

		/// <summary>
		/// The profiles known here, of those asked for: the signed-in local player's and their friends'.
		/// </summary>
		private List<object> Users(string[] user_ids)
		{
			List<object> users = new List<object>();
			foreach (LocalPlayer player in LocalPlayer.Known(CurrentToken.user_id))
			{
				if (Array.IndexOf(user_ids, player.id) >= 0)
				{
					users.Add(new Dictionary<string, object> {
						{ "id", player.id }, { "first_name", player.first_name }, { "last_name", player.last_name },
						{ "sex", player.gender == "female" ? 1 : 2 }, { "domain", "id" + player.id }, { "online", 1 },
						{ "photo_50", "http://pp.vk.example/id" + player.id + "_50.png" }, { "photo_100", "http://pp.vk.example/id" + player.id + "_100.png" } });
				}
			}
			return users;
		}
	}
}
