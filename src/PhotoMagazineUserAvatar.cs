/*
 * Loads the viewer's small profile photo into this object's UITexture and hides the preloader once
 * it arrives.
 */
using UnityEngine;
using CyroNor.Social;
using CyroNor.Utils;

public class PhotoMagazineUserAvatar : MonoBehaviour 
{
	public GameObject preloader;
	
	private UITexture mUITexture;

	void Start() 
	{
		mUITexture = this.GetComponent<UITexture>();
		
		if(SocialNetwork.Initialized && SocialNetwork.ViewerProfile != null)
		{
			SimpleImageLoader.Load(SocialNetwork.ViewerProfile.photo_small, OnImageLoaded);
		}
	}
	
	private void OnImageLoaded(Texture2D loaded_texture)
	{
		// With no UITexture, the loaded image is ignored and the preloader stays visible.
		if(mUITexture != null)
		{
			mUITexture.mainTexture = loaded_texture;
			if(this.preloader != null)
			{
				this.preloader.SetActive(false);
			}
		}
	}
}
