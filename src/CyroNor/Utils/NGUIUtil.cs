/*
 * Helpers for NGUI objects. One group sets a UILabel's text on an object found by name. The other
 * plays or resets every UITweener on an object, and in some overloads on all its descendants.
 */
using CyroNor;
using UnityEngine;

namespace CyroNor.Utils
{
	public class NGUIUtil
	{
        #region Constructor
        private NGUIUtil() { }
		#endregion

		public static void		SetLabelText(string object_name, string text)
		{
			// GameObject.Find searches the whole scene and finds only active objects. A missing
			// object or label makes the call do nothing, silently.
			GameObject labelObj = GameObject.Find(object_name);
			if (labelObj != null)
			{
				UILabel label = labelObj.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = text;
				}
			}
		}

		public static void		SetLabelText(GameObject parent, string object_name, string text)
		{
			SetLabelText(parent.transform, object_name, text);
		}

		public static void		SetLabelText(Transform parent, string object_name, string text)
		{
			// FindInChildren returns the first depth-first match among descendants; the parent
			// itself is not checked.
			Transform labelObj = parent.FindInChildren(object_name);
			if (labelObj != null)
			{
				UILabel label = labelObj.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = text;
				}
			}
		}

        public static void PlayAllTweens(GameObject game_object)
        {
            PlayAllTweens(game_object, true);
        }
        /// <summary>
        /// Acts only on components of this object, not its children. A forward value of false plays
        /// each tween in reverse.
        /// </summary>
        public static void PlayAllTweens(GameObject game_object, bool forward)
        {
            UITweener[] tweens = game_object.GetComponents<UITweener>();
            foreach (UITweener t in tweens)
            {
                t.Play(forward);
            }
        }
    
        public static void PlayAllTweensRecursively(GameObject game_object)
        {
            PlayAllTweensRecursively(game_object, true);
        }
        /// <summary>
        /// Plays this object's tweens first, then recurses into each child in index order.
        /// </summary>
        public static void PlayAllTweensRecursively(GameObject game_object, bool forward)
        {
            UITweener[] tweens = game_object.GetComponents<UITweener>();
            foreach (UITweener t in tweens)
            {
                t.Play(forward);
            }
                
            for (int i = 0; i < game_object.transform.childCount; ++i)
            {
                PlayAllTweensRecursively(game_object.transform.GetChild(i).gameObject, forward);
            }
        }
    
        /// <summary>
        /// Rewinds each tween to its start without playing it.
        /// </summary>
        public static void ResetAllTweensRecursively(GameObject game_object)
        {
            UITweener[] tweens = game_object.GetComponents<UITweener>();
            foreach (UITweener t in tweens)
            {
                t.ResetToBeginning();
            }
    
            for (int i = 0; i < game_object.transform.childCount; ++i)
            {
                ResetAllTweensRecursively(game_object.transform.GetChild(i).gameObject);
            }
        }
	}
}
