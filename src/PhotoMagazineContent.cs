/*
 * Fills the magazine page with the viewer's name and a random localized quote. Through TakeShot,
 * it renders the page camera into a new texture, first letting PhotoMagazineCameraSize fit the
 * camera so that the capture takes the page's pixel size.
 */
using UnityEngine;
using CyroNor.Social;
using CyroNor.Utils;

public class PhotoMagazineContent : MonoBehaviour 
{
	private const int QUOTES_COUNT = 3;

	public UILabel input_label;
	public UILabel cite_label;
	public UISprite background;

	public Camera mCamera;
	private PhotoMagazineCameraSize cameraSizeController;

	void Start() 
	{
		mCamera.enabled = false;
		this.cameraSizeController = mCamera.gameObject.GetComponent<PhotoMagazineCameraSize>();
		
		if(SocialNetwork.Initialized && SocialNetwork.ViewerProfile != null)
		{
			this.transform.SetLabelText("User Name", SocialNetwork.ViewerProfile.first_name + "\n" + SocialNetwork.ViewerProfile.last_name + ":");
		}
		
		// The integer overload excludes the maximum, so this yields 1 or 2.
		int quot_index = UnityEngine.Random.Range(1, QUOTES_COUNT);
		string quot_text = LocaleManager.GetString("PHOTO_MAGAZINE_QUOT_" + quot_index);
		this.cite_label.text = this.input_label.text = quot_text;
	}
	
	public void UpdateCiteLabel()
	{
		this.cite_label.text = this.input_label.text;
	}

	public Texture2D TakeShot()
	{
		if(this.cameraSizeController != null)
		{
			this.cameraSizeController.UpdateSize();
		}
		
		// The size comes from the fitted viewport; the rect is then reset to full so that the
		// render fills the whole render texture.
		int texture_w = (int)mCamera.pixelRect.width;
		int texture_h = (int)mCamera.pixelRect.height;
		
		mCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		
		RenderTexture camera_texture = new RenderTexture(texture_w, texture_h, 24);
		mCamera.enabled = true;
		mCamera.targetTexture = camera_texture;
		mCamera.Render();
		
		// ReadPixels copies from the active render texture.
		RenderTexture.active = camera_texture;
		
		Texture2D rendered_texture = new Texture2D(camera_texture.width, camera_texture.height, TextureFormat.RGB24, false);
		rendered_texture.ReadPixels(new Rect(0, 0, camera_texture.width, camera_texture.height), 0, 0);
		rendered_texture.Apply(false);
		
		RenderTexture.active = null;
		mCamera.targetTexture = null;
		// The pixels are read, so the render target is released.
		Destroy(camera_texture);
		
		mCamera.enabled = false;
		
		// PhotoMagazineRoot adds the returned texture to its shot list and destroys that list
		// after posting.
		return rendered_texture;
	}
}
