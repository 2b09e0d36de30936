/*
 * Renders the player's car from three views and posts these images, with an optional first image,
 * to the current social network. TakeShots resets the image list and shows the front view. Each
 * view's prefab is placed under this object, and a coroutine waits for it to become Ready, renders
 * it with this object's camera, stores the image, destroys the view and moves from Front to Angle
 * to Side. After the side shot, PostImages uploads everything and DestroyTextures frees the
 * images.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor.TunerLife;
using CyroNor.Social;
using CyroNor.Utils;



[RequireComponent(typeof(Camera))]

public class PhotoMagazineRoot : MonoBehaviour 
{
	private const string PREFAB_PATH_FRONT = "PhotoMagazine/PhotoMagazineCar Front";
	private const string PREFAB_PATH_ANGLE = "PhotoMagazine/PhotoMagazineCar Angle";
	private const string PREFAB_PATH_SIDE  = "PhotoMagazine/PhotoMagazineCar Side";

	private static PhotoMagazineRoot mInstance;
	private PhotoMagazineCar mCarView;
	private Camera mCamera;
	
	private List<Texture2D> mImages;
	
	private string mPostTitle;
	private string mPostText;
	
	void Awake()
	{
		// TakeShots and SetView go through this static instance, so this object must be awake
		// before a shot is requested.
		mInstance = this;
	}


	void Start()
	{
		this.mCamera = this.gameObject.GetComponent<Camera>();
		this.mCamera.enabled = false;
		ScreenManager.AddOnScreenChanged (OdnoklassnikiOnResize);
	}
	
	private static void OdnoklassnikiOnResize()
	{
	}
	
	public static void TakeShots(Texture2D first_image = null)
	{
		// Room for the optional page image plus the three views.
		mInstance.mImages = new List<Texture2D>(4);
		if(first_image != null)
		{
			mInstance.mImages.Add(first_image);
		}
		
		SetView(PhotoMagazineCar.CarView.Front);
	}

	private static void SetView(PhotoMagazineCar.CarView view)
	{
		string prefab_path = 
			view == PhotoMagazineCar.CarView.Angle? PREFAB_PATH_ANGLE : 
			( view == PhotoMagazineCar.CarView.Front? PREFAB_PATH_FRONT : PREFAB_PATH_SIDE );
		
        var go_prefab = Resources.Load(prefab_path) as GameObject;
		
		// If the prefab can't be loaded, the sequence stops here and nothing is posted.
		if(go_prefab != null)
		{
			var go = GameObject.Instantiate(go_prefab);
			go.transform.parent = mInstance.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			
			mInstance.mCarView = go.GetComponent<PhotoMagazineCar>();
			
			mInstance.StartCoroutine( mInstance.WaitPicturesAndPost() );
		}
	}
	
	private IEnumerator WaitPicturesAndPost()
	{
		yield return new WaitForSeconds(0.5f);
		
		if(mCarView == null)
		{
			yield break;
		}
		
		while(!mCarView.Ready)
		{
			yield return new WaitForFixedUpdate();
		}
		
		// The capture takes the background texture's size, so a 600x400 background gives a 600x400
		// image.
		int texture_w = mCarView.textureBack.mainTexture.width;
		int texture_h = mCarView.textureBack.mainTexture.height;
		
		var camera_texture = new RenderTexture(texture_w, texture_h, 24);
		mCamera.enabled = true;
		mCamera.targetTexture = camera_texture;
		mCamera.Render();
		
		RenderTexture.active = camera_texture;
		
		Texture2D rendered_texture = new Texture2D(camera_texture.width, camera_texture.height, TextureFormat.RGB24, false);
		rendered_texture.ReadPixels(new Rect(0, 0, camera_texture.width, camera_texture.height), 0, 0);
		rendered_texture.Apply(false);
		
		RenderTexture.active = null;
		mCamera.targetTexture = null;
		// The pixels are read, so the render target is released.
		GameObject.Destroy(camera_texture);
		
		mCamera.enabled = false;
		
		mImages.Add(rendered_texture);
		
		PhotoMagazineCar.CarView current_view = mCarView.view;
		
		GameObject.Destroy(mCarView.gameObject);
		mCarView = null;
		
		if(current_view == PhotoMagazineCar.CarView.Front)
		{
			SetView(PhotoMagazineCar.CarView.Angle);
		}
		else
		if(current_view == PhotoMagazineCar.CarView.Angle)
		{
			SetView(PhotoMagazineCar.CarView.Side);
		}
		else
		{
			this.PostImages();
		}
	}
	
	private void PostImages()
	{
		Debug.Log("[PhotoMagazine] All images are ready. Trying to post");

		// When the social network isn't initialized, nothing is posted and the images are kept.
		if(SocialNetwork.Initialized)
		{
			string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
			mPostTitle = LocaleManager.GetString("PHOTO_MAGAZINE_POST_TITLE").Replace("%game_url%", game_url);
			mPostText = LocaleManager.GetString("PHOTO_MAGAZINE_POST_TEXT").Replace("%game_url%", game_url);

			if( SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE) )
			{
				// Without an app album the user is asked to create one. PostImages becomes the
				// window's callback and returns before DestroyTextures, so the images survive for
				// that retry.
				if( (SocialNetwork.Provider as VKProvider).AppPhotoAlbumID > 0 )
				{
					(SocialNetwork.Provider as VKProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
				}
				else
				{
					// Создать альбом
					VKCreatePhotoAlbumConfirmWindow.callback = PostImages;
					VKCreatePhotoAlbumConfirmWindow.Show();
					return;
				}
			}
			else
			if( SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK) )
			{
				(SocialNetwork.Provider as FacebookProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
			}
			else
			if( SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) )
			{
				(SocialNetwork.Provider as OdnoklassnikiProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
			}
			
			// Reached for every initialized network, including those with no upload branch above.
			this.DestroyTextures();
		}
	}

	private void DestroyTextures()
	{
		// While an Odnoklassniki widget is active, the check repeats every 2 seconds by invoking
		// this method by name.
		if( SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) && Odnoklassniki.OKWidgets.HasActiveWidget() )
		{
			//В ОК пока идет перелогаривание под оффером, ждем и разрушаем картинки попозже
			this.Invoke("DestroyTextures", 2.0f);
			return;
		}
		
		foreach(var im in mImages)
		{
			GameObject.Destroy(im);
		}
		
		mImages.Clear();
		mImages = null;
	}
}
