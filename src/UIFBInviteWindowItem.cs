/*
 * One friend tile in the invite grids: SetData stores the user, copies its network id, shows first
 * and last name on two lines, and uses the cached avatar or loads the small photo. It then toggles
 * selection, with buttonSelect shown only while the tile is selected.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using CyroNor.Social;
using CyroNor.Utils;

public class UIFBInviteWindowItem : UIPDABaseListItem {

	public string netID;
	public UILabel labelName;
	public UITexture avatar;

	public DC_NetworkInfo networkInfo;

	public void SetData(DC_User user) {
		this.user = user;
		if(user == null) {
			return;
		}
		netID = user.networkInfo.id;
		SetInfo(user);
		Select();
	}
	
	public void Select() {
		SetSelected(!selected);
	}

	public void SetSelected(bool value) {
		selected = value;
		buttonSelect.SetActive(selected);
	}

	private void SetInfo(DC_User user) {
		this.labelName.text = user.networkInfo.first_name + '\n' + user.networkInfo.last_name;

		if(user.avatar == null) {
			ImageLoader.Load(user.networkInfo.photo_small, this.avatar);
		} else {
			this.avatar.mainTexture = user.avatar;
		}
	}
}
