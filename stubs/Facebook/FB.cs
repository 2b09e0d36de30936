// Stand-in for the Facebook SDK for Unity's FB class (Facebook.Unity).
using System;
using System.Collections;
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
	/// Signs in the local player. Of the Graph API it answers what it knows: the local player's and
	/// their friends' profiles, the friends who play the game (/me/friends) and those who could be
	/// invited (/me/invitable_friends) from the friends setting (LocalPlayer.ReadFriends); it keeps posts
	/// (answering their id); an app request goes to the friends among its recipients; other users' profiles
	/// get an error, as Facebook's servers are out of reach. Graph calls are answered on the next frame.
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

				if (url[0] == "/me" || url[0] == "/" + player.id)
				{
					answer = Profile(player);
				}
				else if (url[0] == "/me/friends" || url[0] == "/me/invitable_friends")
				{
					bool app = (url[0] == "/me/friends");
					answer = new Dictionary<string, object> { { "data", LocalPlayer.ReadFriends().FindAll(f => f.app == app).ConvertAll(Profile) } };
				}
				else if (url[0] == "/" && url.Length > 1 && url[1].StartsWith("ids="))
				{
					// Several users at once, keyed by id: the local player and their friends are known here.
					Dictionary<string, object> users = new Dictionary<string, object>();
					foreach (LocalPlayer user in LocalPlayer.Known(player.id))
					{
						if (Array.IndexOf(url[1].Split('&')[0].Substring(4).Split(','), user.id) >= 0)
						{
							users[user.id] = Profile(user);
						}
					}
					answer = users;
				}
			}
			else if (method == HttpMethod.POST && IsLoggedIn)
			{
				Posts.Add(new KeyValuePair<string, WWWForm>(query, formData));
				answer = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId + "_" + Posts.Count } };
			}
			Result result = (answer != null ? new Result(JsonSerializer.Serialize(answer), null) : new Result(null, NOT_AVAILABLE));
			Network.Answer(() => callback(result));
		}

		/// <summary>
		/// Sent to the recipients who are the player's friends (none chosen in the dialog when no one is named).
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			List<string> recipients = new List<string>(to ?? new string[0]).FindAll(id => LocalPlayer.ReadFriends().Exists(f => f.id == id));
			callback(IsLoggedIn ? new Result(JsonSerializer.Serialize(new Dictionary<string, object> { { "request", "1" }, { "to", recipients } }), null, recipients) : new Result(null, NOT_AVAILABLE));
		}

		private static Dictionary<string, object> Profile(LocalPlayer user)
		{
			return new Dictionary<string, object> { { "id", user.id }, { "first_name", user.first_name }, { "last_name", user.last_name }, { "gender", user.gender } };
		}

		/// <summary>
		/// Gives a Graph call its answer on the next frame, as over the network, from an object kept across scenes.
		/// </summary>
		private class Network : MonoBehaviour
		{
			private static Network sInstance;

			public static void Answer(Action answer)
			{
				if (sInstance == null)
				{
					sInstance = new GameObject("Facebook").AddComponent<Network>();
					DontDestroyOnLoad(sInstance.gameObject);
				}
				sInstance.StartCoroutine(Later(answer));
			}

			private static IEnumerator Later(Action answer)
			{
				yield return null;
				answer();
			}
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
