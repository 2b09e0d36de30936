/*
 * Builds a race car's visuals from downloaded assets and animates them. Init clears old children
 * and starts LoadAssets, which fetches a per-model asset bundle and instantiates it. It then loads
 * the body, wheel and wheel-shadow textures into their sprites one after another. If a vinyl URL
 * is set, it bakes the vinyl onto the body through UpdateVinylPosition. Initialized turns true
 * only when this whole chain finishes after a successful bundle load. RotateWheels, TiltBody and
 * the nitro methods take their inputs from callers and do nothing for parts that are not loaded
 * yet. OnDestroy frees the textures created along the way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CyroNor.TunerLife
{
	public class RaceCar : MonoBehaviour
	{
		private const string RESOURCE_URL_SUBPATH = "/client/cars/";
		/// <summary>
		/// Hashed once so SetTrigger and ResetTrigger take an id instead of a string.
		/// </summary>
		private readonly int NITRO_ANIMATION_TRIGGER = Animator.StringToHash("nitro");

		bool mInitialized = false;

		GameObject mContainer;

		GameObject mBodyContainer;
		GameObject mBody;
		GameObject mWheelRear;
		GameObject mWheelFront;
		GameObject mLights;
		GameObject mVinyl;
		GameObject mNitroFlame;

		/// <summary>
		/// Rest x position; TiltBody slides the car forward and back around it.
		/// </summary>
		float mStartX;

		public int mModelID = 1;
		public int mColorID = 1;
		public int mWheelsID = 1;
		/// <summary>
		/// An empty value means no vinyl is downloaded or baked.
		/// </summary>
		public string mVinylImageURL = string.Empty;
		internal float mVinylX = 0;
		internal float mVinylY = 0;
		internal float mVinylScaleX = 1;
		internal float mVinylScaleY = 1;

		Texture2D mVinylTexture;
		Texture2D mBodyTexture;

		/// <summary>
		/// Body texture with the vinyl baked in. Each UpdateVinylPosition replaces it, and
		/// OnDestroy destroys it.
		/// </summary>
		Texture2D mPrerendereredBodyTexture;

		// == Unity Control

		void Start ()
		{
			mStartX = transform.position.x;
			return;
		}
		
		internal void Init(int model_id, int color_id, int whells_id, string user_id, int vinyl_id)
		{
			// Cleared first so Initialized reads false while the new assets load.
			mInitialized = false;
			mModelID = model_id;
			mColorID = color_id;
			mWheelsID = whells_id;
			mVinylImageURL = AppConfig.GetVinylImagePath(user_id, vinyl_id, 4);

			mContainer = gameObject;

			// Children whose names start with EngineSound are kept; everything else from an
			// earlier load is destroyed.
			for (int i = mContainer.transform.childCount - 1; i >= 0 ; i--)
			{
				GameObject child = mContainer.transform.GetChild(i).gameObject;
				if (child.gameObject.name.StartsWith("EngineSound"))
				{
					continue;
				}

				GameObject.Destroy(child);
			}

			mBodyContainer = null;
			mBody = null;
			mWheelRear = null;
			mWheelFront = null;
			mLights = null;
			mVinyl = null;
			mNitroFlame = null;

			Resources.UnloadUnusedAssets();
			
			StartCoroutine(LoadAssets());
		}


		public IEnumerator LoadAssets()
		{
			// Android and iOS get their own bundle files and other platforms use the plain name,
			// e.g. model 3 on Android loads .../client/cars/3/racecar_android.unity3d.
			string bundle_platform_suffix = Application.platform == RuntimePlatform.Android ? "_android" :
				(Application.platform == RuntimePlatform.IPhonePlayer ? "_ios" : string.Empty);
			string resource_url_base = AppConfig.ResourceServerAddress + RESOURCE_URL_SUBPATH;
			string bundle_url = resource_url_base + mModelID.ToString() + "/racecar" + bundle_platform_suffix + ".unity3d";
			string body_url = resource_url_base + mModelID.ToString() + "/race_car_" + mColorID.ToString() + ".png";
			string wheel_url = resource_url_base + mModelID.ToString() + "/wheel_" + mWheelsID + ".png";
			string wheel_shadow_url = resource_url_base + mModelID.ToString() + "/_wheel_" + mWheelsID + ".png";

			GameObject loaded_object = null;
			
			using (WWW bundle_loader = new WWW(bundle_url))
			{
				Debug.Log("[RaceCar] loading car bundle", bundle_url);

				yield return bundle_loader;

				if (string.IsNullOrEmpty(bundle_loader.error))
				{
					AssetBundle car_bundle = bundle_loader.assetBundle;
					loaded_object = GameObject.Instantiate(car_bundle.mainAsset as GameObject);
					// Unload(false) frees the bundle's data but keeps the instance just created
					// from it.
					car_bundle.Unload(false);

					// Parenting it here and resetting position and scale places the car at this
					// object's origin.
					loaded_object.transform.parent = mContainer.transform;
					loaded_object.transform.localPosition = Vector3.zero;
					loaded_object.transform.localScale = Vector3.one;

					Debug.Log("[RaceCar] Car from bundle instantiated", bundle_url, loaded_object.name);
				}
				else
				{
					Debug.LogError("[RaceCar] Error loading car bundle " + bundle_loader.error);
					if (bundle_loader.assetBundle != null)
					{
						bundle_loader.assetBundle.Unload(true);
					}
				}
			}

			// If the bundle failed, nothing below runs and Initialized stays false.
			if (loaded_object != null)
			{
				mBodyContainer = loaded_object.transform.Find("Body").gameObject;

				mBody = mBodyContainer.transform.Find("BodySprite").gameObject;
				// The body loads first with is_body set, so mBodyTexture exists before
				// UpdateVinylPosition reads its size.
				yield return StartCoroutine(LoadSprite(mBody, body_url, true, true));

				mNitroFlame = mBodyContainer.transform.Find("Nitro").gameObject;
				// The flame stays hidden until ShowNitroFlame.
				HideNitroFlame();

				mWheelRear = loaded_object.transform.Find("RearWheelSprite").gameObject;
				// Both wheels share one texture URL, and both shadows share another.
				yield return StartCoroutine(LoadSprite(mWheelRear, wheel_url));
				
				mWheelFront = loaded_object.transform.Find("FrontWheelSprite").gameObject;
				yield return StartCoroutine(LoadSprite(mWheelFront, wheel_url));

				GameObject wheel_shadow = loaded_object.transform.Find("RearWheelShadowSprite").gameObject;
				yield return StartCoroutine(LoadSprite(wheel_shadow, wheel_shadow_url));
				wheel_shadow = loaded_object.transform.Find("FrontWheelShadowSprite").gameObject;
				yield return StartCoroutine(LoadSprite(wheel_shadow, wheel_shadow_url));

				Transform lights_transform = mBodyContainer.transform.FindChild("Lights");
				if (lights_transform != null)
				{
					mLights = lights_transform.gameObject;
					if (mLights != null)
					{
						// Lights start off; UpdateVinylPosition switches them on for the dark
						// theme.
						mLights.SetActive(false);
					}
				}

				if (!string.IsNullOrEmpty(mVinylImageURL))
				{
					yield return StartCoroutine(LoadVinyl(mVinylImageURL));

					// Bakes the loaded vinyl into the body sprite and sets the lights.
					UpdateVinylPosition();
				}

				Debug.Log("[RaceCar] initialization complete");
				mInitialized = true;
			}
		}

		/// <summary>
		/// With clear at its default, the container's children are destroyed before the download.
		/// is_body keeps the texture for vinyl baking.
		/// </summary>
		System.Collections.IEnumerator LoadSprite(GameObject container, string url, bool clear = true, bool is_body = false)
		{
			if (container != null)
			{
				if (clear)
				{
					DestroyChildren(container);
				}

				SpriteRenderer renderer = container.GetComponent<SpriteRenderer>();
				// Without a SpriteRenderer nothing is downloaded.
				if (renderer != null)
				{
					WWW sprite_loader = new WWW(url);
					yield return sprite_loader;

					if (sprite_loader.isDone && string.IsNullOrEmpty(sprite_loader.error))
					{
						// Each read of texture makes a new one, so it is read once.
						Texture2D texture = sprite_loader.texture;
						if (is_body)
						{
							mBodyTexture = texture;
						}
						// The pivot is at the centre and the scale is one pixel per unit, so the
						// sprite spans as many units as the texture has pixels.
						renderer.sprite = Sprite.Create(
							texture,
							new Rect(0, 0, texture.width, texture.height),
							new Vector2(0.5f, 0.5f),
							1.0f);
					}
					else
					{
						Debug.LogError("[RaceCar] Could not load texture " + url);
					}
				}
			}
			else
			{
				Debug.LogError("[RaceCar] LoadSprite container == null " + url);
			}
		}
		
		System.Collections.IEnumerator LoadVinyl(string url)
		{
			WWW sprite_loader = new WWW(url);
			yield return sprite_loader;

			if (sprite_loader.isDone && string.IsNullOrEmpty(sprite_loader.error))
			{
				// Kept as a raw texture rather than a sprite; UpdateVinylPosition composes it with
				// the body.
				mVinylTexture = sprite_loader.texture;
			}
			else
			{
				Debug.LogError("[RaceCar] Could not load vinyl texture " + url);
			}
		}


		void DestroyChildren(GameObject container)
		{
			List<GameObject> children = new List<GameObject>();
			foreach (Transform child in container.transform) {
				children.Add(child.gameObject);
			}
			children.ForEach(child => GameObject.Destroy(child));
		}


		public bool Initialized
		{
			get
			{
				return mInitialized;
			}
		}

		/// <summary>
		/// Draws the vinyl scaled, crops a body-sized window centred on it and moved by mVinylX/Y,
		/// then blends it in the Custom/RaceCar shader. The render textures made here are freed
		/// before it returns.
		/// </summary>
		public void UpdateVinylPosition()
		{
			// A width of 1 or less counts as no vinyl. The body sprite is left as it is and only
			// the lights are updated.
			if (mVinylTexture != null && mVinylTexture.width > 1)
			{
				// The target is the vinyl size times its scale, e.g. 512×512 at scale 2 gives
				// 1024×1024.
				RenderTexture vinyl_rendering = new RenderTexture((int)((float)mVinylTexture.width * mVinylScaleX), (int)((float)mVinylTexture.height * mVinylScaleY), 24);
				RenderTexture.active = vinyl_rendering;
				GL.Clear(true, true, new Color(0, 0, 0, 0));
				
				// Сохраняет mVinylTexture в RenderTexture
				Graphics.Blit(mVinylTexture, vinyl_rendering);

				// Читаем текстуру из RenderTexture
				Texture2D activeTexture = new Texture2D(mBodyTexture.width, mBodyTexture.height, TextureFormat.ARGB32, false);
				// ReadPixels reads from RenderTexture.active, set above, so that order matters.
				// The window is centred: a 1024×1024 vinyl and a 512×256 body give x = 256 +
				// mVinylX and y = 384 + mVinylY.
				activeTexture.ReadPixels(new Rect((vinyl_rendering.width - mBodyTexture.width) * 0.5f + mVinylX, (vinyl_rendering.height - mBodyTexture.height) * 0.5f + mVinylY,
				                                  mBodyTexture.width, mBodyTexture.height), 0, 0, false);
				activeTexture.Apply();

				// Рисуем своим шейдером в RenderTexture
				Material material = new Material(Shader.Find("Custom/RaceCar"));
				material.SetTexture("_BodyTexture", mBodyTexture);
				material.SetTexture("_VinylTexture", activeTexture);
				
				// A scale of (-1, 1) mirrors the vinyl horizontally when the shader samples it.
				material.SetTextureScale("_VinylTexture", new Vector2(-1, 1));
				material.SetTextureOffset("_VinylTexture", new Vector2(0, 0));

				RenderTexture target = new RenderTexture(mBodyTexture.width, mBodyTexture.height, 24);
				RenderTexture.active = target;
				GL.Clear(true, true, new Color(0, 0, 0, 0));
					
				// With a null source, the material draws only from the two textures set on it.
				Graphics.Blit(null, target, material);
				

				if (mPrerendereredBodyTexture != null)
				{
					// Удаляем старую текстуру
					GameObject.Destroy(mPrerendereredBodyTexture);
				}
				// Облегченная версия (такая же RenderTexture, только дешевле)
				mPrerendereredBodyTexture = new Texture2D(target.width, target.height, TextureFormat.ARGB32, false);
				// Reads from target, which is the active render texture at this point.
				mPrerendereredBodyTexture.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0, false);
				mPrerendereredBodyTexture.Apply();

				// Active is cleared before the render textures it pointed at are destroyed.
				RenderTexture.active = null;

				GameObject.Destroy(target);

				GameObject.Destroy(vinyl_rendering);

				GameObject.Destroy(activeTexture);

				// Присваиваем результат
				if (mBody != null)
				{
					SpriteRenderer body_renderer = mBody.GetComponent<SpriteRenderer>();
					if (body_renderer != null)
					{
						body_renderer.sprite = Sprite.Create(
							mPrerendereredBodyTexture,
							new Rect(0, 0, mPrerendereredBodyTexture.width, mPrerendereredBodyTexture.height),
							new Vector2(0.5f, 0.5f),
							1.0f);
					}
				}
			}

			if (mLights != null)
			{
				// The lights are on only while the background shows the dark theme.
				mLights.SetActive(ParallaxBackground.ActiveInstance.ThemeIndex == ParallaxBackground.DARK_THEME_INDEX);
			}
		}

		private void OnDestroy()
		{
			// Textures made at runtime by downloads and ReadPixels are destroyed explicitly here.
			if (mBodyTexture != null)
			{
				GameObject.Destroy(mBodyTexture);
				mBodyTexture = null;
			}

			if (mVinylTexture != null)
			{
				GameObject.Destroy(mVinylTexture);
				mVinylTexture = null;
			}

			if (mPrerendereredBodyTexture != null)
			{
				GameObject.Destroy(mPrerendereredBodyTexture);
				mPrerendereredBodyTexture = null;
			}
		}


		/// <summary>
		/// The wheel angle follows distance, not time. A distance of 2.2808, half of 4.5615926,
		/// turns the rear wheel to -180 degrees.
		/// </summary>
		public void RotateWheels(float distance)
		{
			if (mWheelRear != null)
			{
				const float wheel_perimeter = 4.5615926f;
				const float degrees_in_meter = 360 / wheel_perimeter;
				mWheelRear.transform.localEulerAngles = new Vector3(0, 0, -(distance % wheel_perimeter) * degrees_in_meter);
			}
			if (mWheelFront != null)
			{
				const float wheel_perimeter = 4.5615926f;
				// The front wheel turns 1.001 times as far, so the two wheels slowly drift out of
				// phase.
				const float multiplier = 1.001f;
				const float degrees_in_meter = 360 / wheel_perimeter;
				mWheelFront.transform.localEulerAngles = new Vector3(0, 0, -((distance * multiplier) % wheel_perimeter) * degrees_in_meter);
			}
		}

		public void TiltBody(float speed, float acceleration, bool nitro, float delta_time)
		{
			if (mBodyContainer != null)
			{
				if (speed <= 0)
				{
					// Машина не едет - не наклоняем
					return;
				}

				// Наклон в сторону роста разгона.
				float target_x = mStartX + acceleration * 4 * (nitro ? 2 : 1);
				float speed_x = 50 * delta_time;				// наклоняется быстро
				if (nitro)
				{
					speed_x *= 2;
				}
				
				Vector3 new_position = this.transform.localPosition;
				if (new_position.x < target_x)
				{
					new_position.x = new_position.x + speed_x;
					if (new_position.x > target_x)
					{
						new_position.x = target_x;
					}
				}
				else if (new_position.x > target_x)
				{
					new_position.x = new_position.x - speed_x / 2;	// возвращается назад медленнее
					if (new_position.x < target_x)
					{
						new_position.x = target_x;
					}
				}

				this.transform.localPosition = new_position;

				
				// The target tilt is acceleration × 0.2, clamped to -1..3 degrees.
				float target_angle = acceleration * 0.2f;
				if (target_angle > 3)
				{
					target_angle = 3;
				}
				else if (target_angle < -1)
				{
					target_angle = -1;
				}

				float current_angle = mBodyContainer.transform.rotation.eulerAngles.z;
				// eulerAngles returns 0..360, so 359 becomes -1 before clamping.
				if (current_angle > 180)
				{
					current_angle -= 360;
				}
				if (current_angle > 3)
				{
					current_angle = 3;
				}
				else if (current_angle < -1)
				{
					current_angle = -1;
				}

				float stiffness_up = 12; // быстро наклоняем перед
				float stiffness_down = 4; // потом возвращаем ровно
				// The body leans at up to 12 degrees a second and levels at 4, never passing the
				// target.
				if (current_angle < target_angle) {
					current_angle += Mathf.Min(target_angle - current_angle, stiffness_up * delta_time);
				}
				else if (current_angle > target_angle) {
					current_angle -= Mathf.Min(current_angle - target_angle, stiffness_down * delta_time);
				}

				mBodyContainer.transform.rotation = Quaternion.Euler(0, 0, current_angle);
			}
		}

		public void ShowNitroFlame()
		{
			if (mNitroFlame != null)
			{
				mNitroFlame.SetActive(true);
				Animator animator = mNitroFlame.GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetTrigger(NITRO_ANIMATION_TRIGGER);
				}
			}
		}

		public void HideNitroFlame()
		{
			if (mNitroFlame != null)
			{
				Animator animator = mNitroFlame.GetComponent<Animator>();			
				if (animator != null)
				{
					// Any trigger not yet consumed is cleared so it does not fire when the flame
					// is next shown.
					animator.ResetTrigger(NITRO_ANIMATION_TRIGGER);
				}

				mNitroFlame.SetActive(false);
			}
		}
	}
}
