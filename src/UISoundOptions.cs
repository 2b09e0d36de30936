/*
 * Keeps MainApp's sound and music flags, their saved PlayerPrefs values and the two off-buttons in
 * step. It also slides the options panel in and out on its events. Start reads both saved flags,
 * which default to on, and reapplies them through the same handlers the buttons call.
 */
using UnityEngine;
using System;

using CyroNor.TunerLife;

public class UISoundOptions : GameEvent
{
	public static bool show = false;
	
	public UIPanel panel;
	
	public GameObject buttonSoundOff;
	public GameObject buttonMusicOff;	
	
	void Start()
	{
		MainApp.sound = Convert.ToBoolean(PlayerPrefs.GetInt("sound", 1));
		MainApp.music = Convert.ToBoolean(PlayerPrefs.GetInt("music", 1));
		
		if (MainApp.sound)
			SoundOff();
		else
			SoundOn();
		
		if (MainApp.music)
			MusicOff();
		else
			MusicOn();
	}
	
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.SoundOptionShow :
			Show();
			break;
		case ClientEvent.SoundOptionHide :
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		show = true;
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
	}
	
	public void Hide()
	{
		show = false;
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
    }

    /// <summary>
    /// This clears MainApp.sound and shows the off-button; SoundOff does the reverse, and Start
    /// calls SoundOff when the stored value is 1.
    /// </summary>
    public void SoundOn()
	{
		MainApp.sound = false;
		buttonSoundOff.SetActive(true);
		PlayerPrefs.SetInt("sound", Convert.ToInt32(MainApp.sound));
	}
	
	public void SoundOff()
	{
		MainApp.sound = true;
		buttonSoundOff.SetActive(false);
		PlayerPrefs.SetInt("sound", Convert.ToInt32(MainApp.sound));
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
	
	/// <summary>
	/// Finds the Music object on each call. Music plays only if it is not already playing, so it
	/// never restarts mid-track, and it is paused rather than stopped so it can resume.
	/// </summary>
	void CheckMusic()
	{
		AudioSource audio = GameObject.Find("Music").GetComponent<AudioSource>();
		if (MainApp.music)
		{
			if (!audio.isPlaying)
				audio.Play();
		}
		else
			audio.Pause();
		
		PlayerPrefs.SetInt("music", Convert.ToInt32(MainApp.music));
	}
}
