/*
 * Generic popup window. The static Show loads a prefab from Resources, instantiates it and shows
 * it: it reparents the window under a named container, localizes its labels, plays its panel
 * tweens and raises the screen fader. Hide reverses the tweens, drops the fader and notifies
 * sibling components through OnDialogHide. Update then destroys the window once no panel tween is
 * still enabled.
 */
using UnityEngine;

using CyroNor.Utils;

namespace CyroNor
{
	/// <summary>
	/// text is a LocaleManager key, and Show writes its localized string into label.
	/// </summary>
	[System.Serializable]
	public class LabelTextPair
	{
		public UILabel label;
		public string text;
	}

	public class UIDialogWindow : MonoBehaviour
	{
		private bool hiding = false;
		
		public bool shown { get; private set; }

		public UIPanel panel;
		
		public LabelTextPair[] labels;
		
		public string containerName = "Anchor Center";

		void Start()
		{
		}

		/// <summary>
		/// Does work only after Hide. A tweener that is still enabled counts as playing, so the
		/// whole window object is destroyed in the first frame in which none is enabled.
		/// </summary>
		void Update()
		{
			if(hiding)
			{
				bool is_animation_playing = false;
				
				if(panel != null)
				{
					UITweener[] tweens = panel.GetComponents<UITweener>();
					
					if(tweens != null)
					{
						foreach(UITweener tween in tweens)
						{
							if(tween != null && tween.enabled)
							{
								is_animation_playing = true;
								break;
							}
						}
					}
				}
				
				if(!is_animation_playing)
				{
					Destroy(gameObject);
				}
			}
		}

		public static GameObject Show(string prefab_path, bool click_to_close = true)
		{
			// Returns null when no GameObject prefab exists at the path. A prefab without
			// UIDialogWindow is still instantiated and returned, just not shown.
			GameObject window_prefab = Resources.Load(prefab_path) as GameObject;
			
			if(window_prefab != null)
			{
				GameObject window = GameObject.Instantiate(window_prefab);
				window.transform.localScale = Vector3.one;
				
				UIDialogWindow window_logic = window.GetComponent<UIDialogWindow>();
				
				if(window_logic != null)
				{
					window_logic.Show(click_to_close);
				}
				
				return window;
			}
			return null;
		}

		public virtual void Show(bool click_to_close = true)
		{
			// A second call on the same window does nothing.
			if(shown)
				return;
			
			shown = true;
			
			// The window stays where it was instantiated if the container name is empty or no such
			// active object exists.
			if(!string.IsNullOrEmpty(containerName))
			{
				GameObject container = GameObject.Find(containerName);
				
				if(container != null)
				{
					transform.parent = container.transform;
					transform.localScale = Vector3.one;
				}
			}
			
			foreach(LabelTextPair labelPair in labels)
			{
				if(labelPair != null && labelPair.label != null)
				{
					labelPair.label.text = LocaleManager.GetString(labelPair.text);
				}
			}
			
			NGUIUtil.PlayAllTweens(panel.gameObject, true);
			
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow, click_to_close, new System.Action(Hide));
		}

		public virtual void Hide()
		{
			hiding = true;
			
			GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			
			NGUIUtil.PlayAllTweens(panel.gameObject, false);
			
			// Reaches any component on this object that has an OnDialogHide method, such as
			// RateGameWindow.
			SendMessage("OnDialogHide", SendMessageOptions.DontRequireReceiver);
		}
	}
}
