// Stand-in for the VK Unity plug-in's request, token and error types (com.playGenesis.VkUnityPlugin).
using System;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	/// <summary>
	/// One VK API call: the method with its query, an optional form, and the raw JSON answer.
	/// </summary>
	public class VKRequest
	{
		public string url;
		public WWWForm form;
		public string response;
		public Action<VKRequest> CallBackFunction;
	}

	/// <summary>
	/// The signed-in user's access: the user id and the seconds the token has left.
	/// </summary>
	public class VKToken
	{
		public string user_id;
		public int expires_in;

		public static void ResetToken()
		{
			VkApi.CurrentToken = new VKToken();
		}
	}

	/// <summary>
	/// Why a login was refused.
	/// </summary>
	public class Error
	{
	}
}
