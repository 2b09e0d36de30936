/*
 * Settings panel driven by game events: SoundOptionShow and SoundOptionHide slide the panel in or
 * out and toggle the screen fader. Start restores the sound and music flags from PlayerPrefs and
 * fills the language popup. Show fills the social account area from SocialNetwork. Sound, music
 * and language changes are written to PlayerPrefs, and a new language or a logout sends the player
 * back to the login scene.
 */
using System.Collections.Generic;

using UnityEngine;

using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
	public class SettingsWindow : GameEvent
	{
		/// <summary>
		/// Static, so it reflects the last Show or Hide call made on any instance.
		/// </summary>
		public static bool shown = false;

		public UIPanel panel;
		
		public GameObject buttonSoundOff;
		public GameObject buttonMusicOff;
		public GameObject panelAuth;
		public GameObject panelUser;
		public GameObject iconVK;
		public GameObject iconFB;
		public GameObject iconOD;
		public UITexture avatar;
		public GameObject preloader;
		public UILabel labelUserName;
		
		public UIPopupList popupLanguages;
		public UILabel labelSelectedLanguage;

		/// <summary>
		/// False until one second after the component is enabled. Until then OnLanguageSelected
		/// only updates the label and changes nothing else.
		/// </summary>
		bool mFullyShown = false;

		void Start()
		{
			MainApp.sound = System.Convert.ToBoolean(PlayerPrefs.GetInt("sound", 1));
			MainApp.music = System.Convert.ToBoolean(PlayerPrefs.GetInt("music", 1));
			
			// SoundOff and MusicOff set the flags to true, SoundOn and MusicOn to false: these calls
			// sync the buttons (and the music) to the kept state.
			if (MainApp.sound) SoundOff(); else SoundOn();
			if (MainApp.music) MusicOff(); else MusicOn();
	
			// Start hides the panel, and Show reactivates it before playing its slide tween.
			if (panel != null) panel.gameObject.SetActive(false);
			
			if(popupLanguages != null)
			{
				// The display names are localized in the current language, and OnLanguageSelected
				// maps the chosen name back to a code by comparing it against these same keys.
				List <string> languages = new List<string>(4);
				languages.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_RU"));
				languages.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_EN"));
				languages.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_DE"));
				languages.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_FR"));

				popupLanguages.items = languages;
			}
		}

		/// <summary>
		/// Any other event is ignored.
		/// </summary>
		public override void OnGameEvent(ClientEvent eName, params object[] args)
		{
			switch (eName)
			{
				case ClientEvent.SoundOptionShow:
					Show();
					break;
				
				case ClientEvent.SoundOptionHide:
					Hide();
					break;
			}
		}
		
		public void Show()
		{
			shown = true;
			
			panel.gameObject.SetActive(true);
			panel.GetComponent<TweenPosition>().PlayForward();
			
			// Hide sends FaderHide to close this fader again.
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
			
			// NONE and UNITY_SOCIAL_API both count as not logged in to a social network.
			bool logged_in = !SocialNetwork.NetworkType.Equals(SocialNetworkType.NONE) && !SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API);
			
			if(panelUser != null)
			{
				panelUser.SetActive(logged_in);
			}
			
			if(panelAuth != null)
			{
				panelAuth.SetActive(!logged_in);
			}

			if(iconVK != null)
			{
				iconVK.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE));
			}
			
			if(iconFB != null)
			{
				iconFB.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK));
			}
			
			if(iconOD != null)
			{
				iconOD.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI));
			}
		
			// Without a profile, the avatar and the name label keep whatever they last showed.
			if(SocialNetwork.ViewerProfile != null)
			{
				if(avatar != null)
				{
					if(preloader != null)
					{
						preloader.SetActive(true);
					}
					
					// The preloader stays visible until OnAvatarLoaded hides it.
					ImageLoader.Load(SocialNetwork.ViewerProfile.photo_small, avatar, true);
				}
				
				if(labelUserName != null)
				{
					labelUserName.text = SocialNetwork.ViewerProfile.first_name + "\n" + SocialNetwork.ViewerProfile.last_name;
				}
			}
		}
		
		public void Hide()
		{
			shown = false;
			GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			// Only reverses the slide tween, so the panel object stays active.
			panel.GetComponent<TweenPosition>().PlayReverse();
		}
		
		private void OnEnable()
		{
			mFullyShown = false;
			// Schedules SetFullyShown by name one second after enabling, and OnDisable clears the
			// flag again.
			Invoke("SetFullyShown", 1.0f);
		}
		
		private void OnDisable()
		{
			mFullyShown = false;
		}
		
		private void SetFullyShown()
		{
			mFullyShown = true;
		}
		
		private void OnAvatarLoaded(DataImage data)
		{
			if(preloader != null)
			{
				preloader.SetActive(false);
			}
		}
		
		public void SoundOn()
		{
			MainApp.sound = false;
			buttonSoundOff.SetActive(true);
			// Stored as 1 or 0 under "sound", the key Start reads back with a default of 1.
			PlayerPrefs.SetInt("sound", System.Convert.ToInt32(MainApp.sound));
		}
	
		public void SoundOff()
		{
			MainApp.sound = true;
			buttonSoundOff.SetActive(false);
			PlayerPrefs.SetInt("sound", System.Convert.ToInt32(MainApp.sound));
		}
	
		public void MusicOn()
		{
			MainApp.music = false;
			buttonMusicOff.SetActive(true);
			CheckMusic();
		}
	
		public void MusicOff()
		{
			MainApp.music = true;
			buttonMusicOff.SetActive(false);
			CheckMusic();
		}
		
		private void CheckMusic()
		{
			// Looks the audio up by object name on every call, so an active object named
			// AmbientSound with an AudioSource must exist in the scene.
			AudioSource audio = GameObject.Find("AmbientSound").GetComponent<AudioSource>();
			
			if (MainApp.music)
			{
				// Play is skipped when the source is already playing, so a running track is not
				// started again.
				if(!audio.isPlaying)
					audio.Play();
			}
			else
			{
				audio.Pause();
			}
	
			PlayerPrefs.SetInt("music", System.Convert.ToInt32(MainApp.music));
		}
	
		public void ShowRules()
		{
			Application.OpenURL(LocaleManager.GetString("URL_RULES"));
		}
	
		public void ShowFAQ()
		{
			Application.OpenURL(LocaleManager.GetString("URL_FAQ"));
		}
		
		public void ShowGroup()
		{
			string network_name = SocialNetwork.NetworkType.StringID;
			// An empty ID falls back to FB, which gives the key URL_GROUP_FB. A StringID of X
			// gives URL_GROUP_X.
			if(string.IsNullOrEmpty(network_name)) network_name = "FB";
			
			Application.OpenURL(LocaleManager.GetString("URL_GROUP_" + network_name));
		}

		public void Logout()
		{
			// Clears the remembered network and flushes PlayerPrefs before logging out and
			// changing scene.
			PlayerPrefs.SetString("last_login_network", string.Empty);
			PlayerPrefs.Save();
			SocialNetwork.Logout();
			SceneLoader.GoToLogin();
		}
		
		public void OnLanguageSelected()
		{
			if(labelSelectedLanguage != null)
			{
				// The label follows every popup change, even before mFullyShown is set.
				labelSelectedLanguage.text = popupLanguages.value;
			}
			
			if(!mFullyShown)
			{
				return;
			}
			
			string old_language = UILoginLocalization.localization;
			
			// Matches the selected display name against each localized language name. Anything
			// unmatched, including the English name, falls through to "en".
			if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_RU"))
			{
				UILoginLocalization.localization = "ru";
			}
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_DE"))
			{
				UILoginLocalization.localization = "de";
			}
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_FR"))
			{
				UILoginLocalization.localization = "fr";
			}
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_ES"))
			{
				UILoginLocalization.localization = "es";
			}
			else
			{
				UILoginLocalization.localization = "en";
			}
			
			// Only a real change is broadcast, saved under "localization" and followed by a return
			// to the login scene. Picking the current language again does nothing more.
			if(old_language != UILoginLocalization.localization)
			{
				GameEventDispatcher.GameEvent(ClientEvent.LocaleSelect, UILoginLocalization.localization);
				PlayerPrefs.SetString("localization", UILoginLocalization.localization);
				PlayerPrefs.Save();

				SceneLoader.GoToLogin();
			}
		}

	}
}
