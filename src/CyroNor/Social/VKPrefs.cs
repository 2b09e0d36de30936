/*
 * Groups string constants, each a namespaced key, for the user id, access token, token expiry
 * date, login settings and app photo album id.
 */
using UnityEngine;
using CyroNor;
using CyroNor.Social;

namespace CyroNor.Social
{
	public class VKPrefs
	{
		public const string USER_ID = "com.cyronor.social.vk.VKAccessUserId";
		public const string ACCESS_TOKEN = "com.cyronor.social.vk.VKAccessToken";
		public const string ACCESS_TOKEN_EXPIRY_DATE = "com.cyronor.social.vk.VKAccessTokenExpiryDate";
		public const string LOGIN_SETTINGS = "com.cyronor.social.vk.VKLoginSettings";
		public const string APP_PHOTO_ALBUM_ID = "com.cyronor.social.vk.VKAppPhotoAlbumId";
	}
}
