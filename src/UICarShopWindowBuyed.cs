/*
 * Announces a car that has just been bought and, on closing, can post the purchase to the player's
 * social network. CarShopWindowBuyedShow supplies the car, and Show fills the localized text,
 * shows the share checkbox only when posting is allowed and marks the window as shown. Hide acts
 * once per Show: it posts when the checkbox is ticked, lowers the fader, reverses the tweens and
 * switches the garage scene to CarFront. GetWallPostImage reads the post image for the car from
 * the per-network posting config.
 */
using System.Xml;

using UnityEngine;
using System;

using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;

public class UICarShopWindowBuyed : GameEvent
{
    public UIPanel panel;

    public UILabel labelTitle;
    public UILabel labelMessage1;
    public UILabel labelMessage2;

    public UIToggle chkBoast;
    public GameObject checkerBlock;


    /// <summary>
    /// Decided in Show from the network type and checked again in Hide before any post is made.
    /// </summary>
    private bool mCanPost;

    void Start()
    {
        panel.alpha = 0.0f;
    }

    private DC_ShopCar car;

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.CarShopWindowBuyedShow:
                car = (DC_ShopCar)args[0];
                Show();
                break;
        }
    }

    /// <summary>
    /// Guards Hide, so a second call without a new Show neither posts again nor replays the closing
    /// events.
    /// </summary>
    private bool mShown = false;

    public void Show()
    {
        if (car == null)
            return;

        panel.GetComponent<TweenAlpha>().PlayForward();
        panel.GetComponent<TweenScale>().PlayForward();

        GameEventDispatcher.GameEvent(ClientEvent.FaderShow);


        labelTitle.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_HEADER");
        // The %carname% and %reputation% placeholders are replaced, with reputation cast to int
        // before it is printed.
        labelMessage1.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_TEXT").Replace("%carname%", car.name).Replace("%reputation%", ((int)car.attrs.reputation).ToString());
        labelMessage2.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_BTN_BOAST");

        // Posting is offered on every network except UNITY_SOCIAL_API; the checkbox block is hidden
        // otherwise.
        mCanPost = SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API) == false;

        if (checkerBlock != null)
            checkerBlock.SetActive(mCanPost);


        mShown = true;
    }

    public void Hide()
    {
        if (!mShown)
        {
            return;
        }

        mShown = false;


        // A post needs all of these: posting allowed, the checkbox present and ticked, and the
        // social network initialized; otherwise the window just closes.
        if (mCanPost && chkBoast != null && chkBoast.value && SocialNetwork.Initialized)
        {
            string title = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_POST_TITLE");
            string message = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_POST_TEXT");
            if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
                message += "\n" + CyroNor.Utils.LocaleManager.GetString("URL_GAME_VK");

            if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
            {
                // Открытый граф
                CyroNor.ExpandoObject args = new CyroNor.ExpandoObject();
                // On Facebook an Open Graph action named by the app namespace plus ":buy" is
                // posted, with the car value obtained from GetWallPostImage using the ogid
                // attribute.
                args["car"] = GetWallPostImage(car.itemid, "ogid");

                (SocialNetwork.Provider as FacebookProvider).PostOpenGraph((SocialNetwork.Provider as FacebookProvider).ApplicationNamespace + ":buy", args);
            }
            else
            {
                // Other networks get a wall post with the localized title and message and the
                // image path found for the car.
                SocialNetwork.Provider.WallPost(title, message, GetWallPostImage(car.itemid), null);
            }
        }

        GameEventDispatcher.GameEvent(ClientEvent.FaderHide);

        panel.GetComponent<TweenScale>().PlayReverse();
        panel.GetComponent<TweenAlpha>().PlayReverse();

        // Переключить на панель списка машин
        GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
    }

    /// <summary>
    /// Returns an empty string when the config has no usable entry for the network or car, or when
    /// any step throws.
    /// </summary>
    string GetWallPostImage(int item_id, string attr_name = "")
    {
        try
        {
            // Config is looked up first by the network's StringID, then by its cars node.
            XmlNode node = Global.postImagesConfig[SocialNetwork.NetworkType.StringID]["cars"];
            if (node != null)
            {
                XmlNode pattern_node = node["pattern"];
                if (pattern_node != null && !string.IsNullOrEmpty(pattern_node.InnerText))
                {
                    // A non-empty pattern takes precedence over per-item entries; for example, a
                    // pattern "%img_path%car_%item_id%.png" with item 12 gives
                    // WALL_POST_IMAGES_PATH followed by car_12.png.
                    return pattern_node.InnerText.Replace("%img_path%", Global.WALL_POST_IMAGES_PATH).Replace("%item_id%", item_id.ToString());
                }
                else
                {
                    // Without a pattern, the first item element whose id attribute equals the item
                    // id is used.
                    XmlNodeList list = node.SelectNodes("item[@id=\"" + item_id + "\"]");
                    if (list != null && list.Count > 0)
                    {
                        XmlNode item = list[0];
                        if (item != null)
                        {
                            // With an attribute name the attribute text is returned, otherwise the
                            // element text; a missing attribute makes the indexer yield null, and
                            // the resulting exception ends in the empty result.
                            if (attr_name != string.Empty)
                                return item.Attributes[attr_name].InnerText;
                            else
                                return item.InnerText;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        return string.Empty;
    }
}
