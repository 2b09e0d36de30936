/*
 * Fills one account card with name, avatar, network icon, level and money, and tracks selection
 * through the required UIToggle. UIChooseAccountWindow reads networkType and networkID to build
 * the merge request.
 */
using UnityEngine;
using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
    [RequireComponent(typeof(UIToggle))]
    public class UIChooseAccountWindowAccount : MonoBehaviour
    {
        /// <summary>
        /// Matched against the numeric network type id to pick the visible icon; the iOS icon is
        /// always hidden.
        /// </summary>
        private const int NETWORK_ID_VK = 1;
        private const int NETWORK_ID_OD = 3;
        private const int NETWORK_ID_FB = 4;
        private const int NETWORK_ID_ANDROID = 100;

        public GameObject iconVK;
        public GameObject iconFB;
        public GameObject iconOD;
        public GameObject iconAndroid;
        public GameObject iconIOS;
        public UITexture avatar;
        public UILabel labelName;
        public UILabel labelLevel;
        public UILabel labelGold;
        public UILabel labelSilver;
        public GameObject frameSelected;

        internal string networkType;
        internal string networkID;

        // Use this for initialization
        void Start()
        {
            GetComponent<UIToggle>().onChange.Add(new EventDelegate(OnSelectionChange));
        }

        public void SetNetworkType(int nt)
        {
            if (iconVK != null) iconVK.SetActive(nt == NETWORK_ID_VK);
            if (iconFB != null) iconFB.SetActive(nt == NETWORK_ID_FB);
            if (iconOD != null) iconOD.SetActive(nt == NETWORK_ID_OD);
            if (iconAndroid != null) iconAndroid.SetActive(nt == NETWORK_ID_ANDROID);
            if (iconIOS != null) iconIOS.SetActive(false);
        }

        /// <summary>
        /// Uses the already loaded small photo when present; otherwise it loads photo_small
        /// asynchronously into the avatar.
        /// </summary>
        public void SetProfile(SocialUserProfile profile)
        {
            networkID = profile.id;
            networkType = profile.network_type.StringID;

            labelName.text = profile.first_name + "\n" + profile.last_name;

            if(profile.loaded_photo_small != null)
            {
                SetAvatarTexture(profile.loaded_photo_small);
            }
            else
            {
                Utils.SimpleImageLoader.Load(profile.photo_small, SetAvatarTexture);
            }

            SetNetworkType(profile.network_type.id);
        }
        
        /// <summary>
        /// Same as the social-profile overload, but the network type arrives as a string and is
        /// turned into a numeric id for the icon.
        /// </summary>
        public void SetProfile(DC_NetworkInfo profile)
        {
            networkID = profile.id;
            networkType = profile.networktype;

            labelName.text = profile.first_name + "\n" + profile.last_name;

            if(profile.avatar != null)
            {
                SetAvatarTexture(profile.avatar);
            }
            else
            {
                Utils.SimpleImageLoader.Load(profile.photo_small, SetAvatarTexture);
            }

            SetNetworkType(SocialNetworkType.GetIDByStringID(profile.networktype));
        }

        public void SetUser(DC_UserInfo user)
        {
            labelGold.text = user.moneyEU.ToString() + " " + LocaleManager.GetString("MONEY_EUR");
            labelSilver.text = user.moneyRU.ToString() + " " + LocaleManager.GetString("MONEY_RUR");
            labelLevel.text = LocaleManager.GetString("TOPPANEL_LEVEL") + " " + user.level;
        }

        /// <summary>
        /// Fills only the parts present. With no networkInfo, networkID and networkType are not set
        /// by this call.
        /// </summary>
        public void SetUser(DC_User user)
        {
            if(user.networkInfo != null)
            {
                SetProfile(user.networkInfo);
            }

            if(user.userInfo != null)
            {
                SetUser(user.userInfo);
            }
        }

        void SetAvatarTexture(Texture texture)
        {
            if(avatar != null)
            {
                avatar.mainTexture = texture;
            }
        }

        /// <summary>
        /// Turns off optionCanBeNone on every state change and makes the selection frame follow the
        /// toggle.
        /// </summary>
        public void OnSelectionChange()
        {
            var toggle = GetComponent<UIToggle>();
            toggle.optionCanBeNone = false;

            if(frameSelected != null)
            {
                frameSelected.SetActive(toggle.value);
            }
        }

        /// <summary>
        /// Reads the toggle state. The setter updates the frame and then the toggle value.
        /// </summary>
        public bool Selected
        {
            get { return GetComponent<UIToggle>().value; }

            set
            {
                if(frameSelected != null)
                {
                    frameSelected.SetActive(value );
                }

                GetComponent<UIToggle>().value = value;
            }
        }
    }
}
