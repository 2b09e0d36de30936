// Stand-in for the VK Unity plug-in's VkApi (com.playGenesis.VkUnityPlugin).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	/// <summary>
	/// Signs in the local player and answers VK API calls through the request's own callback:
	/// users.get gives the local player's profile, the friend lists come back empty, and any other
	/// method (wall posts, photos, requests) gets VK's error answer, as VK's servers are out of reach.
	/// </summary>
	public class VkApi : MonoBehaviour
	{
		public static VKToken CurrentToken = new VKToken();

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
					args[eq < 0 ? pair : pair.Substring(0, eq)] = (eq < 0 ? string.Empty : pair.Substring(eq + 1));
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
					answer = new Dictionary<string, object> { { "count", 0 }, { "items", new object[0] } };
					break;
				case "friends.getAppUsers":
				case "friends.getOnline":
					answer = new object[0];
					break;
				}
			}

			request.response = JsonSerializer.Serialize(answer != null
				? new Dictionary<string, object> { { "response", answer } }
				: new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "error_code", 1 }, { "error_msg", "VK is not available" } } } });
			if (request.CallBackFunction != null) request.CallBackFunction(request);
		}

		/// <summary>
		/// The profiles known here: the signed-in local player's, if asked for.
		/// </summary>
		private List<object> Users(string[] user_ids)
		{
			List<object> users = new List<object>();
			LocalPlayer player = LocalPlayer.Read();
			if (player != null && Array.IndexOf(user_ids, player.id) >= 0)
			{
				users.Add(new Dictionary<string, object> {
					{ "id", player.id }, { "first_name", player.first_name }, { "last_name", player.last_name },
					{ "sex", player.gender == "female" ? 1 : 2 }, { "domain", "id" + player.id }, { "online", 1 } });
			}
			return users;
		}
	}
}
