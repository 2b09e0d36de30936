/*
 * A dialog for the photo magazine page: Show opens its prefab through UIDialogWindow. The share
 * button ends in SharePhoto, which renders the page, hands that image to PhotoMagazineRoot to
 * start the car shots and closes the window.
 */
using UnityEngine;
using System;
using CyroNor.Social;
using CyroNor.Analytics;

namespace CyroNor
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class PhotoMagazineWindow : MonoBehaviour 
	{
        public const string PREFAB_PATH = "UI/_Panels/Magazine";
		public PhotoMagazineContent content;

		public static void Show()
		{
			var go = UIDialogWindow.Show(PREFAB_PATH, true);
			var dialog_wnd = go.GetComponent<UIDialogWindow>();
		}

		public void Hide()
		{
			var dialog_wnd = this.gameObject.GetComponent<UIDialogWindow>();
			dialog_wnd.Hide();
		}
		
		public void OnButtonShareClick()
		{
			// Under the Unity social API, sharing is replaced by an authorisation prompt.
			if(SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API))
			{
				Hide();
				SocialAuthNeededWindow.Show();
				return;
			}
			
			VKCreatePhotoAlbumConfirmWindow.CheckNeedToCreateAlbum(this.SharePhoto);
		}
		
		public void SharePhoto()
		{
			PhotoMagazineRoot.TakeShots( this.content.TakeShot() );
			GATracker.TrackEvent("Social", "Boast screenshot", "Photo Magazine", 0); 
			Hide();
		}
	}
}
