/*
 * Scrolls a two-layer background by a shared distance and shows one theme container at a time.
 * Start keeps a weak static reference and looks up the sprites and the per-theme containers by
 * name. The ShiftDistance setter then moves the top layer slowly and the road layer fast, each
 * wrapped by its width. SetTheme, also reached through ThemeIndex, turns on the container whose
 * index matches. The setter repeats the lookup if either sprite is missing, so it also works
 * before Start has run.
 */
using UnityEngine;
using System.Collections;

namespace CyroNor.TunerLife
{
	public class ParallaxBackground : MonoBehaviour
	{
		/// <summary>
		/// Weak, so this static does not keep a destroyed background alive; ActiveInstance gives
		/// null before Start or once the object is collected.
		/// </summary>
		static System.WeakReference mInstance;

		public const float ROAD_SHIFT_SPEED = 300f;

		public float mTopWidth = 1997;
		public float mBottomWidth = 1997;
		public int mThemesCount = 5;
		public const int DARK_THEME_INDEX = 3; // The neon road, the cars should be illuminated

		GameObject mTopSprite;
		GameObject mBottomSprite;
		GameObject mReflectionSprite;

		float mTopStartX;
		float mBottomStartX;

		float mShiftDistance;

		public System.Collections.ArrayList mTopContainers;
		public System.Collections.ArrayList mBottomContainers;

		// == Unity Control

		public static ParallaxBackground ActiveInstance
		{
			get { return mInstance != null ? mInstance.Target as ParallaxBackground : null; }
		}

		void Start()
		{
			mInstance = new System.WeakReference(this);
			FindSprites();
			mShiftDistance = 0;
			return;
		}

		/// <summary>
		/// Theme containers start hidden; the lists hold one entry a theme, null where no container
		/// was found by name.
		/// </summary>
		void FindSprites()
		{
			mTopSprite = GameObject.Find("BackgroundTop");
			mBottomSprite = GameObject.Find("BackgroundBottom");
			if (mTopSprite && mBottomSprite)
			{
				// These starting x values are the offsets subtracted in the ShiftDistance setter.
				mTopStartX = mTopSprite.transform.position.x;
				mBottomStartX = mBottomSprite.transform.position.x;
			}

			mTopContainers = new System.Collections.ArrayList();
			mBottomContainers = new System.Collections.ArrayList();
			for (int i = 0; i < mThemesCount; i ++)
			{
				GameObject obj_top = GameObject.Find("BackgroundTopContainer" + i);
				GameObject obj_bottom = GameObject.Find("BackgroundBottomContainer" + i);
				mTopContainers.Add(obj_top);
				mBottomContainers.Add(obj_bottom);
				if (obj_top != null) {
					obj_top.SetActive(false);
				}
				if (obj_bottom != null) {
					obj_bottom.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Repeating the current index does nothing; a theme with no container shows none.
		/// </summary>
		public void SetTheme(int index)
		{
			// mThemeIndex starts at -1, so the first call with any other index applies.
			if (mThemeIndex == index)
				return;

			mThemeIndex = index;
			if (mTopContainers != null && mBottomContainers != null)
			{
				for (int i = 0; i < mThemesCount; i ++)
				{
					GameObject container_top = (GameObject)mTopContainers[i];
					if (container_top != null) {
						// An index outside 0..mThemesCount-1 switches every container off.
						container_top.SetActive(i == index);
					}
					GameObject container_bottom = (GameObject)mBottomContainers[i];
					if (container_bottom != null) {
						container_bottom.SetActive(i == index);
					}
				}
			}
		}

		void Update()
		{
			return;
		}

		public float ShiftDistance
		{
			get
			{
				return mShiftDistance;
			}
			set
			{
				mShiftDistance = value;
				if (mTopSprite == null || mBottomSprite == null)
				{
					FindSprites();
				}
				if (mTopSprite && mBottomSprite)
				{
					// The top layer moves at a third of the distance and the road at 300 times it.
					// Modulo wraps each layer every width units so the sprite repeats. For value
					// 10 the road offset is 3000 % 1997 = 1003, so x becomes -(1003 -
					// mBottomStartX), and the top offset is 3.33.
					float value_top = value / 3.0f;
					float sprite_pos_x = (value_top % mTopWidth) - mTopStartX;
					mTopSprite.transform.localPosition = new Vector3(-sprite_pos_x, 0, 0);

					float value_bottom = value * ROAD_SHIFT_SPEED;
					sprite_pos_x = (value_bottom % mBottomWidth) - mBottomStartX;
					mBottomSprite.transform.localPosition = new Vector3(-sprite_pos_x, 0, 0);
				}
			}
		}

		int mThemeIndex = -1;

		public int ThemeIndex
		{
			get
			{
				return mThemeIndex;
			}
			set
			{
				SetTheme(value);
			}
		}
	}
}
