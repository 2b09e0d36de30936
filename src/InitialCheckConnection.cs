/*
 * Checks at startup whether a newer app version is published before entering the game. Each enable
 * hides both panels and starts a coroutine that downloads a version text while Update counts down
 * in parallel. An expired countdown shows the no-connection sign, and a download in time shows the
 * new-version panel or loads Main.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class InitialCheckConnection : MonoBehaviour
{
	public GameObject noConnectionSign;
	public GameObject panelNewVersion;
	public UILabel labelVersion;

	private bool mLoading = false;
	private float mTimeout;
	public float timeout = 6f;

	void OnEnable ()
	{
		Debug.Log("[InitialCheckConnection] Version: " + Application.version);

		noConnectionSign.SetActive(false);
		panelNewVersion.SetActive(false);

		StartCoroutine(Load ());
	}

	IEnumerator Load()
	{
		mLoading = true;
		mTimeout = timeout;

		string url = "http://cdn.example/tl2/version_android.txt?v=";
		// The random query value gives every request a different URL, so a cached copy of the file
		// is not reused.
		WWW loader = new WWW(url + Random.Range(0, int.MaxValue).ToString());

		yield return(loader);

		if (string.IsNullOrEmpty(loader.error))
		{
			OnLoadComplete(loader.text);
		}
		else
		{
			OnLoadFailed();
		}
	}

	void Update ()
	{
		if (mLoading && mTimeout > 0f)
		{
			mTimeout -= Time.deltaTime;
			if (mTimeout <= 0f) OnLoadFailed();
		}
	}

	void OnLoadComplete (string text)
	{
		// A result that arrives after Update's countdown has expired is ignored, because the
		// no-connection sign is already showing.
		if (mTimeout > 0f)
		{
			mLoading = false;

			text = text.Trim();
			Debug.Log("[InitialCheckConnection] OnLoadComplete - Available Version: " + text);

			string[] appVersion = Application.version.Split('.');
			string[] fileVersion = text.Split('.');

			// A version with fewer than three parts or a non-numeric part throws inside IsNewer,
			// and the catch then enters the game.
			try {
				if (panelNewVersion != null)
				{
					if (IsNewer(fileVersion, appVersion))
					{
						panelNewVersion.SetActive(true);
						if (labelVersion != null) labelVersion.text = "New version is available\n(" + text + ")";
					}
					else
					{
						GoToMainScene();
					}
				}
				else
					GoToMainScene();
			}
			catch(System.Exception)
			{
				GoToMainScene();
			}
		}
	}

	bool IsNewer (string[] fileVersion, string[] appVersion)
	{
		// Compares the first three parts as numbers. For example, file 1.2.10 against app 1.2.9
		// returns true at the third part, and equal versions return false.
		for (int i = 0; i < 3; i++)
		{
			int fileNumber = System.Convert.ToInt32(fileVersion[i]);
			int appNumber = System.Convert.ToInt32(appVersion[i]);
			if (fileNumber != appNumber) return fileNumber > appNumber;
		}
		return false;
	}

	void OnLoadFailed ()
	{
		mLoading = false;
		noConnectionSign.SetActive(true);
	}

	public void GoToMainScene()
	{
		SceneManager.LoadScene("Main");
	}

	public void GoToDownload()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
	}
}
