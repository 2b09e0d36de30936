using UnityEngine;

namespace CyroNor.TunerLife.Net
{
	public class Platforms
	{
		public const string WEB = "web";
		public const string ANDROID = "android";
		public const string IOS = "ios";

		/// <summary>
		/// Any platform other than Android or iOS, the editor included, counts as web.
		/// </summary>
		public static string Current
		{
			get {
				return ((int) Application.platform) == ((int) RuntimePlatform.Android) ? ANDROID :
					((int) Application.platform) == ((int) RuntimePlatform.IPhonePlayer) ? IOS :
					WEB;
			}
		}
	}
}
