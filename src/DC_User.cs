/*
 * Pairs one social-network user with the game's user info and an avatar texture. The constructor
 * seeds a DC_NetworkInfo with the id and network type; SetProfile or SetNetworkInfo then fill it,
 * and every avatar load ends in SetAvatar, which stores the texture and announces
 * UserAvatarLoaded.
 */
using System;
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Social;
[Serializable]
public class DC_User
{
	public string id;
	public string nt;
    public DC_NetworkInfo networkInfo;
	public DC_UserInfo userInfo;
    private SocialUserProfile mProfile = null;
    public Texture2D avatar = null;
    public bool friend = false;
    public bool friendApp = false;

    public DC_User(string id, string nt)
    {
        networkInfo = new DC_NetworkInfo();
        this.id = id;
        this.nt = nt;
        networkInfo.id = id;
        networkInfo.networktype = nt;
    }

    public int level
    {
        get
        {
            // Without user info the level is 0; otherwise it is derived from reputation.
            return userInfo != null ? Global.CalculateUserLevel(userInfo.reputation) : 0;
        }
    }

    public void SetProfile(SocialUserProfile profile, bool load_avatar = true)
    {
        // Copies the profile's fields into networkInfo; an avatar already loaded on the profile is
        // reused, otherwise one is loaded only when load_avatar is true.
        mProfile = profile;
        networkInfo.first_name = profile.first_name;
        networkInfo.last_name = profile.last_name;
        networkInfo.link = profile.link;
        networkInfo.photo_big = profile.photo_big;
        networkInfo.photo_medium = profile.photo_medium;
        networkInfo.photo_small = profile.photo_small;
        networkInfo.gender = profile.gender;

        if (profile.loaded_photo_small != null)
        {
            SetAvatar(profile.loaded_photo_small);
        }
        else if (load_avatar)
        {
            LoadAvatar();
        }
    }

    public void SetNetworkInfo(DC_NetworkInfo networkInfo)
    {
        // Replaces networkInfo with the given object; a load starts only when no avatar is set yet
        // and a small photo address exists.
        this.networkInfo = networkInfo;
        if (avatar == null && networkInfo.photo_small != null)
        {
            ImageLoader.Load(networkInfo.photo_small, SetAvatar);
        }
    }

    public void LoadAvatar()
    {
        // Starts a load even when an avatar is already set.
        ImageLoader.Load(networkInfo.photo_small, SetAvatar);
    }

    private void SetAvatar(DataImage dataImage)
    {
        SetAvatar(dataImage.texture);
    }

    /// <summary>
    /// The first texture loaded is cached on the profile for other users that share it, and a user
    /// with a profile shows the cached one; UserAvatarLoaded fires once.
    /// </summary>
    private void SetAvatar(Texture2D texture)
    {
        if (mProfile != null)
        {
            if (mProfile.loaded_photo_small == null)
            {
                mProfile.loaded_photo_small = texture;
            }
            avatar = mProfile.loaded_photo_small;

            GameEventDispatcher.GameEvent(ClientEvent.UserAvatarLoaded, this);
            return;
        }
        avatar = texture;

        GameEventDispatcher.GameEvent(ClientEvent.UserAvatarLoaded, this);
    }
}
