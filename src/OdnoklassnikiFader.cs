/*
 * Keeps one persistent overlay that starts hidden, hides itself on networks other than
 * Odnoklassniki, and while enabled polls OKWidgets so it turns off once no widget is active.
 */
using UnityEngine;
using UnityEngine.UI;

using CyroNor;
using CyroNor.Social;

using Odnoklassniki;


public class OdnoklassnikiFader : MonoBehaviour
{
	private static OdnoklassnikiFader mInstance = null;

	public OdnoklassnikiFader() { }

	public static OdnoklassnikiFader Instance
	{
		get
		{
			return OdnoklassnikiFader.mInstance;
		}
	}

	private void Awake()
	{
		if (OdnoklassnikiFader.mInstance != null)
		{
			// A later copy destroys its own object, so only the first instance survives scene
			// loads.
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		OdnoklassnikiFader.mInstance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		base.gameObject.SetActive(false);
	}

	private void Start()
	{
		if (SocialNetwork.Initialized)
		{
			if (!SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
			{
				base.gameObject.SetActive(false);
			}
		}
		else
		{
			// The network is not known yet, so the check waits for initialization.
			SocialNetwork.InitializedEvent += OnSocNetInitialized;
		}
	}

	private void OnSocNetInitialized(CyroNor.DataEventArgs data)
	{
		if (!SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
		{
			base.gameObject.SetActive(false);
		}
	}

	public void OnBackClick()
	{
		// Back does nothing while a widget is still open.
		if (!OKWidgets.HasActiveWidget())
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		// First check after 2 s, then every 0.5 s; a widget closing at 3.2 s hides the overlay at
		// the 3.5 s check.
		base.Invoke("CheckWidgetInactive", 2f);
	}

	private void CheckWidgetInactive()
	{
		if (OKWidgets.HasActiveWidget())
		{
			base.Invoke("CheckWidgetInactive", 0.5f);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}
}
