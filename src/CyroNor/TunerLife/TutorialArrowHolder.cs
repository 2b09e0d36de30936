/*
 * Places tutorial arrows at holder objects in the UI. Each holder marks one TutorialArrowPlace and
 * registers itself in a static list while it exists. The static Show, Hide and HideAll go through
 * that list and create or destroy the arrow under each matching holder.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyroNor.TunerLife
{
	public class TutorialArrowHolder : MonoBehaviour
	{
		public TutorialArrowPlace place;
		public Vector3 position = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;
		
		private static string PREFAB_PATH = "UI/_Panels/TutorialArrow";
		
		
		/// <summary>
		/// Static, so it spans scenes; holders leave it in OnDestroy.
		/// </summary>
		private static List<TutorialArrowHolder> mInstances;
		
		
		private GameObject mArrow;
		
		
		void Awake()
		{
			if (mInstances == null)
			{
				mInstances = new List<TutorialArrowHolder>();
			}
			
			mInstances.Add(this);
		}
		
		void OnDestroy()
		{
			if (mInstances != null)
			{
				mInstances.Remove(this);
			}
		}
		
		
		private void Show()
		{
			// At most one arrow per holder; a second Show keeps the existing one.
			if (mArrow != null || gameObject == null)
				return;
			
			// The arrow is parented to the holder and placed with the holder's configured local
			// position, rotation and scale.
			mArrow = Instantiate(Resources.Load(PREFAB_PATH)) as GameObject;
			mArrow.transform.parent = this.transform;
			mArrow.transform.localPosition = position;
			mArrow.transform.localRotation = Quaternion.Euler(rotation);
			mArrow.transform.localScale = scale;
		}
		
		private void Hide()
		{
			if (mArrow != null)
				Destroy(mArrow);
			// Destroy takes effect at the end of the frame: the reference goes now, so a Show in the
			// same frame makes a new arrow.
			mArrow = null;
		}
		
		
		public static void Show(TutorialArrowPlace place)
		{
			if (mInstances != null)
			{
				foreach (TutorialArrowHolder arrowHolder in mInstances)
				{
					// Shows the arrow on every holder for this place, several if several share it,
					// and hides all other arrows. Only one place is marked at a time.
					if (arrowHolder.place == place)
						arrowHolder.Show();
					else
						arrowHolder.Hide();
				}
			}
		}
		
		public static void Hide(TutorialArrowPlace place)
		{
			if (mInstances != null)
			{
				foreach (TutorialArrowHolder arrowHolder in mInstances)
				{
					if (arrowHolder.place == place)
						arrowHolder.Hide();
				}
			}
		}
		
		public static void HideAll()
		{
			if (mInstances != null)
			{
				foreach (TutorialArrowHolder arrowHolder in mInstances)
				{
					arrowHolder.Hide();
				}
			}
		}
	}
}
