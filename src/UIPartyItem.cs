/*
 * Fills one row of a rating list with a player's place, name, rating and avatar. SetData picks a
 * rating badge by the list's name and writes the value into that badge's label. It then starts the
 * avatar download, and loaded stays false until the image arrives. Select opens a popup for the
 * row's user unless that user is the player.
 */
using UnityEngine;
using System.Collections.Generic;

using CyroNor;
using CyroNor.TunerLife;

public class UIPartyItem : MonoBehaviour
{
    public UILabel   labelPlace;
    /// <summary>
    /// Not set in the inspector: SetData takes it from the badge it activates. When a rating name
    /// matches no case, it keeps the label from the previous call.
    /// </summary>
    private UILabel  labelRating;
    public UILabel   labelName;
	public UITexture avatar;
    public GameObject frame;
    public GameObject objPlace;
    public List<GameObject> labelTypes;

    public DC_NetworkInfo networkInfo; 
    public DC_User        user;

    private static Dictionary<string, int> pk;

	/// <summary>
	/// Becomes true when the avatar callback runs, or at once for a row with no network ID.
	/// </summary>
	internal bool loaded { get; private set; }

	public void SetData(int index, string ratingName, DC_Rating rating)
	{
        loaded = false;

        string tNetwork = "FB";
        if (rating.name != null && rating.name.Length > 1) { tNetwork = rating.name.Substring(0, 2); }
        if (rating != null && rating.networkinfo != null) { networkInfo = rating.networkinfo; }
        // A row that pads a short list and has shown no one yet has no one to show and no avatar to wait for; its tap
        // opens nothing, as the player's own row's.
        if (string.IsNullOrEmpty(networkInfo.id)) { loaded = true; user = Player.Data; return; }
           
        user = User.SetNetworkInfo(networkInfo);

        // An index of zero or below hides the place marker instead of showing a number.
        if (index > 0)
            labelPlace.text = index.ToString();
        else
        if (objPlace != null)
            objPlace.SetActive(false);

        string name = networkInfo.first_name + "\n" + networkInfo.last_name;
        // Names are shown as stored in the "ru" locale and transliterated in every other locale.
        if (AppConfig.locale != "ru")
            name = Translit.Transliterate(name);

        labelName.text = name;

        foreach (GameObject item in labelTypes) { item.SetActive(false); }
        // Each known rating name maps to one badge by its position in labelTypes, so that list
        // needs at least five entries in this order.
        switch (ratingName) {
            case "eloRatings"  : labelTypes[0].SetActive(true); labelRating = labelTypes[0].GetComponentInChildren<UIPartyLabel>().label; break;
            case "euroRatings" : labelTypes[1].SetActive(true); labelRating = labelTypes[1].GetComponentInChildren<UIPartyLabel>().label; break;
            case "ratings"     : labelTypes[2].SetActive(true); labelRating = labelTypes[2].GetComponentInChildren<UIPartyLabel>().label; break;
            case "races0"      : labelTypes[3].SetActive(true); labelRating = labelTypes[3].GetComponentInChildren<UIPartyLabel>().label; break;        
            case "races1"      : labelTypes[4].SetActive(true); labelRating = labelTypes[4].GetComponentInChildren<UIPartyLabel>().label; break;        
        }

        if (labelRating != null) {

            if (ratingName=="races0" || ratingName == "races1") { 
                // Race ratings are split into whole part and remainder by 1000, e.g. 12345 shows
                // as "12.345"; the remainder is zero-padded, so 12045 shows as "12.045".
                labelRating.text = string.Format("{0}.{1:000}", (rating.rating / 1000), (rating.rating % 1000));
            } else {
                labelRating.text = rating.rating.ToString();
            }

        }

        // The "king" list loads the medium photo; every other list loads the small one.
        if (ratingName == "king") {
			ImageLoader.Load(networkInfo.photo_medium, OnAvatarLoaded, avatar);
		} else {
			ImageLoader.Load(networkInfo.photo_small, OnAvatarLoaded, avatar);
		}
	}

	public void Select()
	{
        if (user.id == Player.Data.id)
            return;

		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
	}

    private void OnAvatarLoaded(DataImage data)
	{
        loaded = true;
	}

}
