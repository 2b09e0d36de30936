using System;
using System.Collections;
using UnityEngine;

namespace CyroNor.Utils
{
	/// <summary>
	/// Downloads one picture and hands its texture to the callback, with no cache and no queue.
	/// The callback is not called when the download fails.
	/// </summary>
	public class SimpleImageLoader : MonoBehaviour
	{
		private static SimpleImageLoader mInstance;

		public static void Load(string url, Action<Texture2D> callback)
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("SimpleImageLoader");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<SimpleImageLoader>();
			}
			mInstance.StartCoroutine(LoadImage(url, callback));
		}

		private static IEnumerator LoadImage(string url, Action<Texture2D> callback)
		{
			WWW loader = new WWW(url);
			yield return loader;

			if (string.IsNullOrEmpty(loader.error))
			{
				callback(loader.texture);
			}
			else
			{
				Debug.LogError("[SimpleImageLoader] " + url + ": " + loader.error);
			}
			loader.Dispose();
		}
	}
}
