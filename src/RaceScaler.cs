/*
 * Scales this object once on enable to fit the screen height: below 900 it shrinks (720 gives
 * 0.8), above 1080 it grows, then it disables itself.
 */
using UnityEngine;

public class RaceScaler : MonoBehaviour
{
	public float minDesignHeight = 900;
	public float maxDesignHeight = 1080;

	void OnEnable()
	{
		Debug.Log("+++++++++++  " + Screen.height);
		if (Screen.height < minDesignHeight)
		{
			float coef = Screen.height / minDesignHeight;
			this.transform.localScale = new Vector3(coef, coef, 1);
		}
		else if (Screen.height > maxDesignHeight)
		{
			float coef = Screen.height / maxDesignHeight;
			this.transform.localScale = new Vector3(coef, coef, 1);
		}

		this.enabled = false;

	}
}
