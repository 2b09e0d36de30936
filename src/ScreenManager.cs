using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Watches the screen size and calls the listeners once a frame in which it has changed.
/// </summary>
public class ScreenManager : MonoBehaviour
{
	private static List<Action> mListeners = new List<Action>();
	private static ScreenManager mInstance;

	private int mWidth;
	private int mHeight;

	public static void AddOnScreenChanged(Action listener)
	{
		mListeners.Add(listener);
		if (mInstance == null)
		{
			GameObject go = new GameObject("ScreenManager");
			DontDestroyOnLoad(go);
			mInstance = go.AddComponent<ScreenManager>();
		}
	}

	void Awake()
	{
		mWidth = Screen.width;
		mHeight = Screen.height;
	}

	void Update()
	{
		if (Screen.width == mWidth && Screen.height == mHeight)
			return;

		mWidth = Screen.width;
		mHeight = Screen.height;
		foreach (Action listener in mListeners.ToArray())
			listener();
	}
}
