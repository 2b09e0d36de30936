// Stand-in for the Facebook SDK for Unity's FB class (Facebook.Unity).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST
	}

	/// <summary>
	/// Signs in the local player. Of the Graph API it answers what it knows: the local player's
	/// profile and empty friend lists; it keeps posts (answering their id); app requests and other users' profiles get an error,
	/// as Facebook's servers are out of reach.
	/// </summary>
	public static class FB
	{
		private const string NOT_AVAILABLE = "Facebook is not available";

		/// <summary>What was posted (feed, photos, Open Graph actions): each edge with its form.</summary>
		public static readonly List<KeyValuePair<string, WWWForm>> Posts = new List<KeyValuePair<string, WWWForm>>();

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LocalPlayer player = LocalPlayer.Read();
			AccessToken.CurrentAccessToken = (player != null ? new AccessToken(player.id) : null);
			callback(new Result(null, IsLoggedIn ? null : "Login failed: no local player"));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
		{
			object answer = null;
			LocalPlayer player = LocalPlayer.Read();
			if (method == HttpMethod.GET && IsLoggedIn && player != null && player.id == AccessToken.CurrentAccessToken.UserId)
			{
				string[] url = query.Split('?');
				Dictionary<string, object> profile = new Dictionary<string, object> {
					{ "id", player.id }, { "first_name", player.first_name }, { "last_name", player.last_name }, { "gender", player.gender } };

				if (url[0] == "/me" || url[0] == "/" + player.id)
				{
					answer = profile;
				}
				else if (url[0] == "/me/friends" || url[0] == "/me/invitable_friends")
				{
					answer = new Dictionary<string, object> { { "data", new object[0] } };
				}
				else if (url[0] == "/" && url.Length > 1 && url[1].StartsWith("ids="))
				{
					// Several users at once, keyed by id: only the local player is known here.
					Dictionary<string, object> users = new Dictionary<string, object>();
					if (Array.IndexOf(url[1].Split('&')[0].Substring(4).Split(','), player.id) >= 0)
					{
						users[player.id] = profile;
					}
					answer = users;
				}
			}
			else if (method == HttpMethod.POST && IsLoggedIn)
			{
				Posts.Add(new KeyValuePair<string, WWWForm>(query, formData));
				answer = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId + "_" + Posts.Count } };
			}
			callback(answer != null ? new Result(JsonSerializer.Serialize(answer), null) : new Result(null, NOT_AVAILABLE));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			callback(new Result(null, NOT_AVAILABLE));
		}
	}

	/// <summary>
	/// The signed-in user's access.
	/// </summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }

		internal AccessToken(string user_id)
		{
			UserId = user_id;
		}
	}
}
