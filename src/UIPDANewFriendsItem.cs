/*
 * A selectable cell for an invitable friend: SetData takes the user record directly, shows a
 * two-line name and avatar and clears the selection; Select toggles it.
 */
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using UnityEngine;
using Debug = CyroNor.Debug;

public class UIPDANewFriendsItem : UIPDABaseListItem
{
	public string netID;
	
	public UILabel labelName;
    public UITexture avatar;
    
    public void SetData(DC_User userData)
    {
        user = userData;
        SetInfo(userData);
        selected = false;
    }

    public void Select()
    {
        selected = !selected;
    }

    private void SetInfo(DC_User user)
    {
		labelName.text = user.networkInfo.first_name + "\n" + user.networkInfo.last_name;
		
		// Loading 
        if (user.avatar == null)
        {
            ImageLoader.Load(user.networkInfo.photo_small, avatar);
        }
        else
        {
            avatar.mainTexture = user.avatar;
        }
    }
}
