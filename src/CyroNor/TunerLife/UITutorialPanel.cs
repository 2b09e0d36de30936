/*
 * Shows a tutorial message panel, plays its voice clip from a URL, and closes on the first click
 * after a short minimum time, which then advances the tutorial. The static shown flag tells
 * Tutorial.ShowStep whether a panel is on screen.
 */
using UnityEngine;
using System.Collections;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
	public class UITutorialPanel : MonoBehaviour
	{
		/// <summary>
		/// Seconds before a click can close the panel.
		/// </summary>
		private const float MIN_SHOW_TIMEOUT = 2;
		
		
		private float mTimeout;
		
		
		/// <summary>
		/// Becomes true only when the panel's Start runs, not when Show returns.
		/// </summary>
		internal static bool shown = false;
		
		
		public static GameObject Show(string prefab_path, string container_name, string text, string sound_url)
		{
			GameObject prefab = Resources.Load(prefab_path) as GameObject;
			if (prefab != null)
			{
				GameObject result = GameObject.Instantiate(prefab);
				UITutorialPanel component = result.AddComponent<UITutorialPanel>();
				
				result.SetLabelText("Label", text);
				
				// If the anchor is not found, the panel stays at the scene root.
				if (!string.IsNullOrEmpty(container_name))
				{
					GameObject anchor = GameObject.Find(container_name);
					if (anchor != null)
					{
						result.transform.parent = anchor.transform;
					}
				}
				result.transform.localPosition = Vector3.zero;
				result.transform.localScale = Vector3.one; // prefab has been normalized
				
				component.PlaySound(sound_url);
				
				return result;
			}
			// A missing prefab yields null and plays no sound.
			return null;
		}
		
		private void PlaySound(string url)
		{
			if (!MainApp.sound)
				return;
			StartCoroutine(LoadAndPlaySound(url));
		}
		
		private IEnumerator LoadAndPlaySound(string url)
		{
			WWW loader = new WWW(url);
			
			// Waits one frame at a time until the download finishes.
			while (!loader.isDone)
				yield return null;
			
			if (string.IsNullOrEmpty(loader.error))
			{
				// The download is decoded as MPEG audio. An AudioSource already on the panel is
				// stopped and reused; otherwise one is added.
				AudioClip clip = loader.GetAudioClip(false, false, AudioType.MPEG);
				if (clip != null)
				{
					AudioSource audio = gameObject.GetComponent<AudioSource>();
					if (audio != null)
						audio.Stop();
					else
						audio = gameObject.AddComponent<AudioSource>();
					
					audio.clip = clip;
					audio.Play();
				}
			}
			else
			{
				Debug.LogError("[UITutorialPanel] Could not play sound: " + url + " Error: " + loader.error);
			}
			
			loader.Dispose();
		}
		
		void Start()
		{
			mTimeout = MIN_SHOW_TIMEOUT;
			shown = true;
		}
		
		void Update()
		{
			if (mTimeout > 0)
			{
				mTimeout -= Time.deltaTime;
			}

			// Clicks are ignored during the first two seconds.
			if (mTimeout > 0)
				return;
			
			// Clears shown before asking for the next step, since ShowStep returns at once while
			// shown is true.
			if (Input.GetMouseButtonDown(0))
			{
				Destroy(gameObject);
				shown = false;
				Tutorial.ShowNextStep();
			}
		}
	}
}
