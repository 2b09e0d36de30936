using UnityEngine;

namespace CyroNor.Utils
{
	/// <summary>
	/// NGUIUtil's label helpers called on the parent object itself.
	/// </summary>
	public static class NGUIExtensions
	{
		public static void SetLabelText(this GameObject parent, string object_name, string text)
		{
			NGUIUtil.SetLabelText(parent, object_name, text);
		}

		public static void SetLabelText(this Transform parent, string object_name, string text)
		{
			NGUIUtil.SetLabelText(parent, object_name, text);
		}
	}
}
