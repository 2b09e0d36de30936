// Stand-in for the Odnoklassniki Unity SDK's user info, media and widget types.
using UnityEngine;

namespace Odnoklassniki
{
	public delegate void OKGetInfoCallback(OKUserInfo[] users);

	/// <summary>
	/// A user's profile as users.getInfo gives it.
	/// </summary>
	public class OKUserInfo
	{
		public string uid;
		public string firstName;
		public string lastName;
		public string gender;
		public string online;
		public string pic1;
		public string pic2;
		public string pic128x128;
	}

	/// <summary>
	/// One part of a post for the publish dialog.
	/// </summary>
	public class OKMedia
	{
		private string mType;
		private object[] mContent;

		private OKMedia(string type, params object[] content)
		{
			mType = type;
			mContent = content;
		}

		public override string ToString()
		{
			return mType + " " + string.Join(" ", mContent);
		}

		public static OKMedia Text(string text)
		{
			return new OKMedia("text", text);
		}

		public static OKMedia Photo(Texture2D image)
		{
			return new OKMedia("photo", image);
		}

		public static OKMedia App(string text, string image_url, string mark, string title, string caption, string user_id)
		{
			return new OKMedia("app", text, image_url, mark, title, caption, user_id);
		}
	}

	/// <summary>
	/// The SDK's web widgets (the dialogs); none ever opens here.
	/// </summary>
	public static class OKWidgets
	{
		public static bool HasActiveWidget()
		{
			return false;
		}
	}
}
