/*
 * Shows the player's car for one camera view, loading body, wheel and vinyl images named after ids
 * in the server's player info. A counter tracks outstanding loads, and Update sets Ready once it
 * reaches zero with every needed texture set. PhotoMagazineRoot waits on Ready before rendering.
 */
using UnityEngine;
using System;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class PhotoMagazineCar : MonoBehaviour 
{
	[Serializable]
	public enum CarView
	{
		Front = 0,
		Angle = 1,
		Side = 2
	}
	
	public CarView view;
	
	public UITexture textureBack;
	public UITexture textureCar;
	public UITexture textureWheels;
	public UITexture textureVinyl;

	private bool mHasVinyl;

	private bool mReady;
	/// <summary>
	/// Starts at -1 so the car is never ready unless Load runs; Load sets it to the number of
	/// images requested, from 1 to 3.
	/// </summary>
	private int mAwaitingLoadingTexturesCount = -1;


	void Start()
	{
		// Without a logged-in server session nothing is loaded, and Ready stays false.
		if(Global.Server != null && Global.Server.LoggedIn)
		{
			this.Load();
		}
	}

	private void Load()
	{
		this.mReady = false;
		
		int car_model_id = (int)Global.Server.Pers.Info["carID"];
		int car_color_id = (int)Global.Server.Pers.Info["carColorID"];
		int car_wheel_id = (int)Global.Server.Pers.Info["carDiskID"];
		int vinyl_id = (int)Global.Server.Pers.Info["carVinylID"];
		
		// Front maps to "close" and 2, Angle to "angle" and 3, Side to "side" and 4.
		string name_suff = this.view == CarView.Angle? "angle" : (this.view == CarView.Front? "close" : "side");
		int num_symbol = this.view == CarView.Angle? 3 : (this.view == CarView.Front? 2 : 4);
		
		// The placeholder stands in for each layer until its own image arrives.
		var empty_texture = Resources.Load<Texture2D>( "UI/Meterials/empty.png" );
		this.textureCar.mainTexture = empty_texture;
		this.textureWheels.mainTexture = empty_texture;
		this.textureVinyl.mainTexture = empty_texture;
		
		textureCar.transform.localPosition = Vector3.zero;
		textureWheels.transform.localPosition = Vector3.zero;
		textureVinyl.transform.localPosition = Vector3.zero;
		
		this.mAwaitingLoadingTexturesCount = 1; //car
		SimpleImageLoader.Load(AppConfig.GetCarSpritePath(car_model_id, name_suff, car_color_id, false), OnCarLoaded);
		
		// The front view has no wheel layer, and TexturesLoaded skips the wheel check for it as
		// well.
		if(this.view != CarView.Front)
		{
			this.mAwaitingLoadingTexturesCount++; //wheels
			SimpleImageLoader.Load(AppConfig.GetWheelsSpritePath(car_model_id, name_suff, car_wheel_id, false), OnWheelLoaded);
		}
		
		bool vinyl_set = Convert.ToBoolean( Global.Server.Pers.Info["carVinylSet"] );
		if(vinyl_set)
		{
			this.mAwaitingLoadingTexturesCount++; //vinyl
			this.mHasVinyl = true;
			SimpleImageLoader.Load(AppConfig.GetVinylImagePath( Convert.ToString(Global.Server.Pers.Info["infoUID"]), vinyl_id, num_symbol), OnVinylLoaded);
		}
		
	}
	
	private void OnCarLoaded(Texture2D tex)
	{
		this.mAwaitingLoadingTexturesCount--;
		this.textureCar.mainTexture = tex;
	}
	
	private void OnWheelLoaded(Texture2D tex)
	{
		this.mAwaitingLoadingTexturesCount--;
		this.textureWheels.mainTexture = tex;
	}
	
	private void OnVinylLoaded(Texture2D tex)
	{
		this.mAwaitingLoadingTexturesCount--;
		this.textureVinyl.mainTexture = tex;
	}
	
	public bool TexturesLoaded
	{
		get
		{
			// mHasVinyl is set only by Load and is never cleared.
			bool vinyl_ok = !this.mHasVinyl || this.textureVinyl.mainTexture != null;
			bool wheels_ok = this.view == CarView.Front || this.textureWheels.mainTexture != null;
			
			return this.mAwaitingLoadingTexturesCount == 0 && this.textureCar.mainTexture != null && wheels_ok && vinyl_ok;
		}
	}

	
	public bool Ready
	{
		get { return mReady; }
	}
	
	void Update()
	{
		if(!this.mReady && this.TexturesLoaded)
		{
			this.mReady = true;
		}
	}
}
