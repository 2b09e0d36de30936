/*
 * Sets the UILabel on the same object to a fixed notice once, on Awake.
 */
using UnityEngine;

public class LoginLockLabel : MonoBehaviour
{
	void Awake()
	{
		GetComponent<UILabel>().text = "Google Play autorization needed";
	}
}
