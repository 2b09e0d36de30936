/*
 * Maps the running Unity platform to a short name. Android and iPhone players get their own value,
 * and every other platform returns "web".
 */
using UnityEngine;

namespace CyroNor.TunerLife.Net
{
	public class Platforms
	{
		public const string WEB = "web";
		public const string ANDROID = "android";
		public const string IOS = "ios";

		public static string Current
		{
			get {
				return Application.platform == RuntimePlatform.Android ? ANDROID :
					Application.platform == RuntimePlatform.IPhonePlayer ? IOS :
					WEB;
			}
		}
	}
}
