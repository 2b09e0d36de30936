/*
 * Login screen that first signs in through the Unity Social API and only then opens the regular
 * networks. Start calls InitGameCenter; its success handler requests the viewer profile and stores
 * the provider in Global. Either its profile handler (after 3 seconds) or its failure handler then
 * calls SetGameCenterProfileInitialized. That sets the flag checked by SetFB, SetVK and SetOD and
 * runs InitRegularSocNet, which unlocks the buttons and auto-logs in with the network saved under
 * LAST_LOGIN_NETWORK_KEY. A regular network's profile event calls Play, which saves the network
 * and hands over to MainApp.InitApp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using CyroNor.TunerLife;
using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;
using Debug = CyroNor.Debug;

public class UILogin : GameEvent
{
    /// <summary>
    /// This key holds the code that InitRegularSocNet compares with "FB", "VK" and "OD"; Play
    /// writes the provider's StringID here, and LogOut writes the current socialNet.
    /// </summary>
    public const string LAST_LOGIN_NETWORK_KEY = "last_login_network";

    private const string FACEBOOK_PERMISSIONS = "public_profile,email,publish_actions,user_friends,user_photos";
    private const string PASSWORD_KEY = "YOUR_PASSWORD_KEY";

    private const string VK_APP_ID = "YOUR_VK_APP_ID";
    private const string VK_SCOPE = "friends,wall,photos";

    private const string FB_APP_NAMESPACE = "YOUR_FB_APP_NAMESPACE";

	public UILabel			labelPlay;
	public UILabel			labelLogOut;
	
	public GameObject		fader;
	
	public UIPanel			panelUserData;
	public UITexture		avatar;
	public UILabel			labelUserName;
	public GameObject		iconFB;
	public GameObject		iconVK;
	public TweenPosition	buttonLogOut;
	
	public GameObject		loginLock;	// object prevents login interaction while connecting to game server
	
	public UIButton			btnInitGameCenter;
	public GameObject		panelGPGNeeded;	// object with warning about installing Google Play Games
	
	/// <summary>
	/// Network code for this login: "FB", "VK", "OD", "AN" for the Unity Social API, or empty when
	/// none is chosen; StartGame passes it to MainApp.network_type.
	/// </summary>
	private string socialNet;

    /// <summary>
    /// Stays false until the Unity Social API sign-in finishes or fails; until then SetFB, SetVK
    /// and SetOD do nothing.
    /// </summary>
    private bool mGameCenterProfileInitialized = false;
	
	// Use this for initialization
	void Start ()
	{
		socialNet = String.Empty;
		
		if (panelUserData != null)
		{
			panelUserData.alpha = 0.0f;
		}
		if (iconFB != null)
		{
			iconFB.SetActive(false);
		}
		if (iconVK != null)
		{
			iconVK.SetActive(false);
		}
		if (fader != null)
		{
			fader.SetActive(false);
		}
		if (buttonLogOut != null)
		{
			buttonLogOut.PlayReverse();
		}
		if (panelGPGNeeded != null)
		{
			panelGPGNeeded.SetActive(false);
		}
		
		// Start always begins with the Unity Social API; the regular networks wait for its
		// outcome.
		InitGameCenter();
	}

    /// <summary>
    /// Called only from SetGameCenterProfileInitialized, so the login buttons unlock after the
    /// Unity Social API step.
    /// </summary>
    private void InitRegularSocNet()
    {
        // show login buttons
        if (loginLock != null)
        {
            loginLock.SetActive(false);
        }

        // add network listeners
        SocialNetwork.InitializedEvent += OnSocNetInit;
		SocialNetwork.InitializationFailedEvent += OnSocNetInitFailed;

        // check if login network is saved and auto login
		socialNet = PlayerPrefs.GetString(LAST_LOGIN_NETWORK_KEY);
        Debug.Log("LAST_LOGIN_NETWORK " + socialNet);
		
		// An unknown or empty saved code leaves the buttons for a manual choice and hides the
		// fader.
		if (socialNet == "FB")
		{
			SetFB();
		}
		else if (socialNet == "VK")
		{
			SetVK();
		}
        else if (socialNet == "OD")
        {
            SetOD();
        }
        else if (fader != null)
        {
            fader.SetActive(false);
        }
    }
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.LocaleSelect:
			MainApp.locale = (string)args[0];
			// Only "ru" gets the Russian labels; every other locale gets the English ones.
			if (MainApp.locale == "ru")
			{
				if (labelPlay != null)
				{
					labelPlay.text = "Играть!";
				}
				if (labelLogOut != null)
				{
					labelLogOut.text = "Выйти";
				}
			}
			else
			{
				if (labelPlay != null)
				{
					labelPlay.text = "Play!";
				}
				if (labelLogOut != null)
				{
					labelLogOut.text = "Exit";
				}
			}
			break;
		}
	}
	
	public void SetFB()
	{
        // Ignored until mGameCenterProfileInitialized is set, and SetVK and SetOD have the same
        // guard; the auto-login in InitRegularSocNet runs after the flag is set, so it passes.
        if (!mGameCenterProfileInitialized)
            return;

		fader.SetActive(true);
		socialNet = "FB";
		Init();
	}
	
	public void SetVK()
	{
        if (!mGameCenterProfileInitialized)
            return;

		fader.SetActive(true);
		socialNet = "VK";
		Init();
	}

    public void SetOD()
    {
        if (!mGameCenterProfileInitialized)
            return;

        fader.SetActive(true);
        socialNet = "OD";
        Init();
    }
	
	public void Play()
	{
		// Presses before a provider is initialized are ignored; the saved StringID is what
		// InitRegularSocNet compares with "FB", "VK" and "OD" on the next launch.
		if (SocialNetwork.Initialized)
		{
            PlayerPrefs.SetString(LAST_LOGIN_NETWORK_KEY, SocialNetwork.NetworkType.StringID);
            PlayerPrefs.Save();

			StartGame();
		}
	}
	
	private void StartGame()
	{
		// Removing every regular handler before the handover keeps later network events from
		// reaching this screen.
		SocialNetwork.InitializedEvent -= OnSocNetInit;
		SocialNetwork.InitializationFailedEvent -= OnSocNetInitFailed;
		SocialNetwork.ProfilesEvent -= OnSocNetPers;
		if (fader != null)
		{
			fader.SetActive(true);
		}
		MainApp.network_type = socialNet;
		MainApp.Instance.InitApp();
	}
	
	public void LogOut()
	{
		if (socialNet == String.Empty)
			return;
		
		SocialNetwork.Logout();
		
		// After leaving a regular network, a still-initialized Unity Social API provider becomes
		// the active one again and its profile, if any, stays shown; otherwise the user data is
		// cleared.
		if (Global.mGameCenterSocialProvider != null && Global.mGameCenterSocialProvider.Initialized)
		{
			socialNet = Global.mGameCenterSocialProvider.NetworkType.StringID;
			
			// reset provider after log out
			SocialNetwork.Provider = Global.mGameCenterSocialProvider;
			
			if (Global.mGameCenterSocialProvider.ViewerProfile != null)
			{
				SetSocNetProfile(Global.mGameCenterSocialProvider.ViewerProfile);
				MainApp.userProfile = Global.mGameCenterSocialProvider.ViewerProfile;
			}
			else
			{
				if (labelUserName != null)
				{
					labelUserName.text = String.Empty;
				}
				if (avatar != null)
				{
					avatar.mainTexture = null;
				}
				if (panelUserData != null)
				{
					panelUserData.alpha = 0.0f;
				}
			}
		}
		else
		{
			socialNet = String.Empty;
			
			if (labelUserName != null)
			{
				labelUserName.text = String.Empty;
			}
			if (avatar != null)
			{
				avatar.mainTexture = null;
			}
			if (panelUserData != null)
			{
				panelUserData.alpha = 0.0f;
			}
		}
		
		if (iconFB != null)
		{
			iconFB.SetActive(false);
		}
		if (iconVK != null)
		{
			iconVK.SetActive(false);
		}
		if (buttonLogOut != null)
		{
			buttonLogOut.PlayReverse();
		}
		
        // The saved code becomes that provider's StringID or empty, so on the next launch
        // InitRegularSocNet picks a regular network only if the code is "FB", "VK" or "OD".
        PlayerPrefs.SetString(LAST_LOGIN_NETWORK_KEY, socialNet);
        PlayerPrefs.Save();
    }
	
	private void Init()
	{
		if (iconFB != null)
		{
			iconFB.SetActive(false);
		}
		if (iconVK != null)
		{
			iconVK.SetActive(false);
		}
		
		// "AN" restarts the Unity Social API sign-in; any other code not listed only hides the
		// icons.
		switch (socialNet)
		{
		case "FB":
			InitFB();
			break;
		case "VK":
			InitVK();
			break;
		case "OD":
			InitOD();
			break;
		case "AN":
			InitGameCenter();
			break;
		}
	}
	
	private void InitFB()
	{
		Debug.Log("InitFacebook");
		
		if (iconFB != null)
		{
			iconFB.SetActive(true);
		}
		if (panelUserData != null)
		{
			panelUserData.alpha = 1.0f;
		}

		ExpandoObject userData = new ExpandoObject();
		
		// Facebook params
		userData["permissions"] = FACEBOOK_PERMISSIONS; // comma-separated permissions
		
		SocialNetwork.Init(SocialNetworkType.FACEBOOK, userData);
		Debug.Log("SocNet Init Called");
	}
	
	private void InitVK()
	{
		Debug.Log("InitVKontakte");
		
		if (iconVK != null)
		{
			iconVK.SetActive(true);
		}
		if (panelUserData != null)
		{
			panelUserData.alpha = 1.0f;
		}

		ExpandoObject userData = new ExpandoObject();
		
		// VK params
		userData["app_id"] = VK_APP_ID; // unique application Id
		userData["scope"] = VK_SCOPE; // comma-separated permissions
		
		SocialNetwork.Init(SocialNetworkType.VKONTAKTE, userData);
		Debug.Log("SocNet Init Called");
	}

    private void InitOD()
    {
        Debug.Log("InitOD");
        if (panelUserData != null)
        {
            panelUserData.alpha = 1.0f;
        }

        SocialNetwork.Init(SocialNetworkType.ODNOKLASSNIKI);
        Debug.Log("SocNet Init Called");
    }
	
	public void InitGameCenter()
	{
		Debug.Log("InitGameCenter");
		
		// hide login buttons
		if (loginLock != null)
		{
			loginLock.SetActive(true);
		}
		
		// check if play services are installed
		Debug.Log("Check if Google Play Services installed");
		// The warning panel only appears; the Unity Social API init below runs either way.
		if (!IsPlayServicesAvailable() && panelGPGNeeded != null)
		{
			panelGPGNeeded.SetActive(true);
		}
		
		// add listeners
		SocialNetwork.InitializedEvent += OnGCSocNetInit;
		SocialNetwork.InitializationFailedEvent += OnGCSocNetInitFailed;
		
		// initialize Unity Social through interface
        SocialNetwork.Init(SocialNetworkType.UNITY_SOCIAL_API);
		Debug.Log("SocNet Init Called");
		
		// disable button to exclude repeated calls
		if (btnInitGameCenter != null)
		{
			btnInitGameCenter.enabled = false;
		}
	}
	
	public bool IsPlayServicesAvailable()
	{
        AndroidJavaClass googleApiAvailabilityClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject googleApiAvailabilityObj = googleApiAvailabilityClass.CallStatic<AndroidJavaObject>("getInstance");

        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

        // Through Unity's Android bridge, the GoogleApiAvailability singleton checks the current
        // UnityPlayer activity.
        int gms_result = googleApiAvailabilityObj.Call<int>("isGooglePlayServicesAvailable", currentActivity);

        return (gms_result == 0); // com.google.android.gms.common.ConnectionResult.SUCCESS == 0
	}
	
	private void OnGCSocNetInit(DataEventArgs e)
	{
		Debug.Log("OnGCSocNetInit");
		Debug.Log(SocialNetwork.ViewerID);
		
		// The handlers are removed at once so that a later regular-network init does not reach
		// them.
		SocialNetwork.InitializedEvent -= OnGCSocNetInit;
		SocialNetwork.InitializationFailedEvent -= OnGCSocNetInitFailed;
		
		SocialNetwork.ProfilesEvent += OnGCSocNetPers;
		SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
		
		// set network type and save initialized provider to start a game
		Global.mGameCenterSocialProvider = SocialNetwork.Provider as UnitySocialAPIProvider;
		
		// set social network type
        socialNet = "AN";
	}
	
	private void OnGCSocNetInitFailed(DataEventArgs e)
	{
		Debug.Log("OnGCSocNetInitFailed");
		
		SocialNetwork.InitializedEvent -= OnGCSocNetInit;
		SocialNetwork.InitializationFailedEvent -= OnGCSocNetInitFailed;

		// with no Game Center profile the other networks' login opens at once
		SetGameCenterProfileInitialized();
	}
	
	private void OnGCSocNetPers(DataEventArgs e)
	{
		Debug.Log("OnGCSocNetPers");

		SocialNetwork.ProfilesEvent -= OnGCSocNetPers;
		
		object data = e.Data["data"];
		// Profiles were requested for the viewer only, so the first list item is taken as the
		// viewer; the list must hold at least one item.
		SocialUserProfile profile = (SocialUserProfile)((IList)data)[0];
		// The profile is tagged with the Unity Social API network type before it is stored.
		profile.network_type.setID(SocialNetworkType.UNITY_SOCIAL_API);
		
		SetSocNetProfile(profile);

        if (!mGameCenterProfileInitialized)
        {
            // Regular login opens 3 seconds after the profile arrives; when the flag is already
            // set, nothing is scheduled.
            Invoke("SetGameCenterProfileInitialized", 3.0f);
        }
	}

    private void SetGameCenterProfileInitialized()
    {
        mGameCenterProfileInitialized = true;

        InitRegularSocNet();
    }
	
	private void OnSocNetInit(DataEventArgs e)
	{
		Debug.Log("OnSocNetInit");
		Debug.Log(SocialNetwork.ViewerID);
		
		SocialNetwork.ProfilesEvent += OnSocNetPers;
		SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);

        // The casts expect the active provider to match the reported network type; the
        // Odnoklassniki fader is assigned only when none is set yet.
        if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
        {
            ((FacebookProvider)SocialNetwork.Provider).ApplicationNamespace = FB_APP_NAMESPACE;
        }
        else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) && ((OdnoklassnikiProvider)SocialNetwork.Provider).fader == null)
        {
            ((OdnoklassnikiProvider)SocialNetwork.Provider).fader = OdnoklassnikiFader.Instance.gameObject;
        }
    }
	
	private void OnSocNetInitFailed(DataEventArgs e)
	{
		Debug.Log("OnSocNetInitFailed");

        // delate last login preference and go to login/select menu
        PlayerPrefs.DeleteKey(LAST_LOGIN_NETWORK_KEY);
        PlayerPrefs.Save();

        // With the saved network deleted, InitRegularSocNet no longer picks it automatically.
        SceneLoader.GoToLogin();
    }
	
	private void OnSocNetPers(DataEventArgs e)
	{
		Debug.Log("OnSocNetPers");
		
		object data = e.Data["data"];
		SocialUserProfile profile = (SocialUserProfile)((IList)data)[0];
		
		SetSocNetProfile(profile);
		
		// For the regular networks the profile event itself starts the game, while a Unity Social
		// API profile waits for a Play call.
		if (!SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API))
		{
			// start game with default network type
			Play();
		}
	}
	
	private void SetSocNetProfile(SocialUserProfile profile)
	{
		// set user profile and login password
		MainApp.userProfile = profile;
		// The login password comes from the profile id and the fixed PASSWORD_KEY, so the same
		// account always gets the same password.
		MainApp.loginPass = GeneratePassword(profile.id);
		
		// fill user interface
		if (labelUserName != null)
		{
			labelUserName.text = profile.first_name + "\n" + profile.last_name;
		}
		// The avatar arrives later through a callback, so the widget is checked again there.
		profile.LoadPhotoMedium(delegate(Texture2D avatar_texture) {
			if (avatar != null)
			{
                avatar.mainTexture = avatar_texture;
			}
		});
	}
	
	public static string GeneratePassword(string profile_id)
	{
        // MD5 hash of the id followed by PASSWORD_KEY.
        return CyroNor.TunerLife.Net.Server.CalculateMD5Hash(profile_id + PASSWORD_KEY);
	}
}
