/*
 * Loads one of the numbered girl images from the assets path and, when it arrives, shows it in a
 * new UITexture child at its native size.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class PhotoMagazineGirl : MonoBehaviour 
{
	private const string GIRL_PATH = "girl/girl_#.png";
	private const int GIRL_COUNT = 5;

	void Start() 
	{
		// The upper bound is exclusive, so images 1 to 4 are used.
		int girl_num = UnityEngine.Random.Range(1, GIRL_COUNT);
		string url = AppConfig.AssetsPath + GIRL_PATH.Replace("#", girl_num.ToString());
		SimpleImageLoader.Load(url, OnImageLoaded);
	}
	
	private void OnImageLoaded(Texture2D loaded_texture)
	{
		var go = new GameObject("girl");
		go.transform.parent = this.gameObject.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		
		var sprite = go.AddComponent<UITexture>();
		sprite.mainTexture = loaded_texture;
		sprite.SetDimensions(loaded_texture.width, loaded_texture.height);
	}
}
