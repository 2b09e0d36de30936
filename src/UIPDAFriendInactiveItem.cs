/*
 * A selectable friend cell in the inactive list: SetData looks up the user by network id and shows
 * a two-line name and avatar, and Select toggles the selection.
 */
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using UnityEngine;
using Debug = CyroNor.Debug;

public class UIPDAFriendInactiveItem : UIPDABaseListItem
{
	public string netID;
	
	public UILabel labelName;
    public UITexture avatar;
    
    public void SetData(string id)
    {
        netID = id;
        user = User.GetUser(id, SocialNetwork.NetworkType.StringID);
        // With no matching user it returns early: netID is kept, the labels are untouched and
        // selected is not reset.
        if (user == null)
            return;
        SetInfo(user);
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
            ImageLoader.Load(user.networkInfo.photo_medium, avatar);
        }
        else
        {
            avatar.mainTexture = user.avatar;
        }
    }
}
