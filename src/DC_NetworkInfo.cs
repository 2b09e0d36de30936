/*
 * Social profile data for one user, plus a loaded avatar texture and the game's user info.
 */
using System;
using UnityEngine;

[Serializable]
public class DC_NetworkInfo : DataClass
{
	public string id;
	public string networktype;
	public string first_name;
	public string last_name;
	public string link;
	public string photo_big;
	public string photo_medium;
	public string photo_small;
	public int gender;
    public bool online;

	public Texture avatar;
	public DC_UserInfo userInfo;

    /// <summary>
    /// Alias for networktype, not for id.
    /// </summary>
    public string netid
    {
        get { return networktype; }
        set { networktype = value; }
    }
}
