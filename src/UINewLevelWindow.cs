/*
 * Level-up dialog. A ResponseUserLevel event parses its payload, shows the new level, copies
 * reputation and energy into the player's info and announces PlayerDataChanged. Show decides
 * whether wall posting is offered on the current social network. The close button may post a
 * localized level-up message, with an image path from per-network config, before hiding the
 * dialog.
 */
using UnityEngine;
using CyroNor.Social;
using CyroNor.TunerLife;

// User level data class
public class DC_UserLevel : DataClass {
	public int energy = 0;
	public int reputation = 0;
	public int level = 0;
}
//-------------------------------------------

// Shows user level when it was reached
public class UINewLevelWindow : GameEvent {
    public UIPanel panel;                           // show/hide dialog
    public UILabel labelHeader;                     // header text (send for reward)
    public UILabel labelText;                       // message text (ask to share)
    public UILabel labelLevel;                      // new level

    public UIToggle toggleShare;                    // Checkbox
    public GameObject checkerBlock;                 // Image with checker

    /// <summary>
    /// Recomputed on each Show; the close handler treats it as the gate for posting, so a close
    /// before any Show never posts.
    /// </summary>
    private bool mCanPost = false;                  // Ok-Level-up-posts disallowed
    //-------------------------------------------

    // Dialog data
    private DC_UserLevel data = null;
    //-------------------------------------------

    // Initialisation
    void Start () {
        // Playing the tweens in reverse at startup makes the dialog begin hidden.
        Hide();
    }
    //-------------------------------------------
    
    // Processing GameEvent messages
    public override void OnGameEvent(ClientEvent eName, params object[] args){
        switch(eName){
            // level reached
            case ClientEvent.ResponseUserLevel:
                // data is stored before Show because Show reads data.level.
                data = DataClass.Parse<DC_UserLevel>((CyroNor.ExpandoObject)args[0]);
                Show();
                Player.UserInfo.reputation = data.reputation; // # medals
                Player.UserInfo.energy = data.energy; // # stars
                GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
                break;
        }
    }
    //-------------------------------------------
	
    // Show level dialog
    public void Show(){
        labelHeader.text = CyroNor.Utils.LocaleManager.GetString("USER_LEVEL_REACHED_WIN_HEADER");
        labelText.text = CyroNor.Utils.LocaleManager.GetString("USER_LEVEL_REACHED_WIN_TEXT");
        labelLevel.text = data.level.ToString();

        // On UNITY_SOCIAL_API, posting is switched off and the share checkbox block is hidden.
        mCanPost = !SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API);

        if (checkerBlock != null) {
            checkerBlock.SetActive(mCanPost);
        }

        panel.GetComponent<TweenAlpha>().PlayForward();
        panel.GetComponent<TweenScale>().PlayForward();
	}
    //-------------------------------------------
	
    // Hide dialog
    public void Hide(){
        panel.GetComponent<TweenScale>().PlayReverse();
        panel.GetComponent<TweenAlpha>().PlayReverse();
	}
    //-------------------------------------------

    // Button "Yes" is clicked
    public void OnButtonCloseClick() {
        // Without an initialized social network nothing is posted, but the dialog still hides.
        if (SocialNetwork.Initialized) {

            // When posting is allowed and a share toggle exists, the toggle decides; with no
            // toggle, an allowed network always posts.
            bool post_allowed = mCanPost;
            if (mCanPost && (toggleShare != null)) {
                post_allowed = toggleShare.value;
            }

            if (post_allowed && (data != null)) {

                string title = CyroNor.Utils.LocaleManager.GetString("USER_LEVEL_REACHED_POST_TITLE");
                string text = CyroNor.Utils.LocaleManager.GetString("USER_LEVEL_REACHED_POST_TEXT").Replace("%level%", data.level.ToString());

                // The game link is a localized string keyed by network ID, e.g. an ID "ab" reads
                // "URL_GAME_ab", then substituted into both title and text.
                string gameurl = CyroNor.Utils.LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
                title = title.Replace("%game_url%", gameurl);
                text = text.Replace("%game_url%", gameurl);

                string image = "";
                // Any failure looking up the levelup entry in the per-network config leaves image
                // empty, so WallPost is still called, with an empty image.
                try {
                    image = Global.postImagesConfig[SocialNetwork.NetworkType.StringID]["levelup"].InnerText;
                    if(!string.IsNullOrEmpty(image)) {
                        // Placeholders are filled in, e.g. "%img_path%lvl%level%.png" at level 5
                        // becomes WALL_POST_IMAGES_PATH followed by "lvl5.png".
                        image = image.Replace("%img_path%", Global.WALL_POST_IMAGES_PATH)
                                     .Replace("%level%", data.level.ToString());
                    }
                }
                catch(System.Exception) {
                    image = "";
                }

                SocialNetwork.WallPost(title, text, image);
            }
        }

        Hide();
    }
    //-------------------------------------------

}
