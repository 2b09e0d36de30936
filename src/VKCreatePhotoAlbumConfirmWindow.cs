/*
 * Confirmation dialog and static helpers for creating the app's photo album on VK. Creation runs
 * through the VK provider in two chained callbacks. The static callback runs once the upload URL
 * is updated and is then cleared.
 */
using UnityEngine;

using CyroNor;
using CyroNor.Utils;
using CyroNor.Social;

[RequireComponent(typeof(UIDialogWindow))]
public class VKCreatePhotoAlbumConfirmWindow : MonoBehaviour 
{
	public static System.Action callback;
	
	public static void Show()
	{
		CyroNor.UIDialogWindow.Show("UI/_Panels/VKCreatePhotoAlbumConfirmWindow", true);
	}
	
	public static void Show(System.Action callback)
	{
		// A new callback replaces any one still pending.
		VKCreatePhotoAlbumConfirmWindow.callback = callback;
		Show();
	}
	
	public void CreateAlbum()
	{
		DoCreateAlbum();
		GetComponent<UIDialogWindow>().Hide();
	}

	public static void DoCreateAlbum()
	{
		// The %game_url% placeholder in the description is filled from the key URL_GAME_ plus the
		// network's StringID.
		string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
		string title = LocaleManager.GetString("VK_PHOTO_ALBUM_TITLE");
		string description = LocaleManager.GetString("VK_PHOTO_ALBUM_DESCRIPTION").Replace("%game_url%", game_url);
		
		((VKProvider)SocialNetwork.Provider).CreateAppPhotoAlbum(title, description, OnAlbumCreated);
	}
	
	private static void OnAlbumCreated(ExpandoObject data)
	{
		// Without a positive id the chain stops here, and the stored callback is kept but not run.
		long aid = (long)data["id"];
		if(aid > 0)
		{
			((VKProvider)SocialNetwork.Provider).UpdateAppAlbumUploadURL(
				OnAlbumReady
			);
		}
	}
	
	private static void OnAlbumReady(ExpandoObject data)
	{
		if(callback != null)
		{
			callback();
		}

		// Cleared after running, so a stored callback fires at most once.
		callback = null;
	}

	public static void CheckNeedToCreateAlbum(System.Action clbk)
	{
		// Creation starts only on VK when the album id is not above zero. Otherwise clbk runs at
		// once.
		if(SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE) && ((VKProvider)SocialNetwork.Provider).AppPhotoAlbumID <= 0)
		{
			callback = clbk;
			DoCreateAlbum();
			return;
		}
		
		clbk();
	}
}
