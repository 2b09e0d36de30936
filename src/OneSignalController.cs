/*
 * Single persistent object that starts OneSignal push setup and tags the device with the viewer's
 * combined user ID whenever that ID changes. It stops listening for profiles after tagging a
 * viewer from any network other than 100.
 */
using UnityEngine;

using CyroNor;
using CyroNor.Social;

public class OneSignalController : MonoBehaviour
{
    private const int NETWORK_ID_ANDROID = 100;

    private static MonoBehaviour mInstance;

	void Awake()
	{
        if(mInstance != null)
        {
            Destroy(gameObject);
            return;
        }
        mInstance = this;

		DontDestroyOnLoad(gameObject);
	}

    private string mPrevUserID = string.Empty;
	
    void Start()
    {
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
            .EndInit();

        SocialNetwork.ProfilesEvent += OnSocNetProfiles;
    }

    private void OnSocNetProfiles(DataEventArgs e)
    {
        // mPrevUserID starts empty, so the first non-null viewer profile is always tagged.
        if(SocialNetwork.ViewerProfile != null && mPrevUserID != SocialNetwork.ViewerProfile.CombinedUserID)
        {
            OneSignal.SendTag("userID", SocialNetwork.ViewerProfile.CombinedUserID);
            mPrevUserID = SocialNetwork.ViewerProfile.CombinedUserID;

            // For network 100 the handler stays subscribed, so a later profile change is tagged
            // again.
            if(SocialNetwork.ViewerProfile.network_type != NETWORK_ID_ANDROID)
            {
                SocialNetwork.ProfilesEvent -= OnSocNetProfiles;
            }
        }
    }
}
