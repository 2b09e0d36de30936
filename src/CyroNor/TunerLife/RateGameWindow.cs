/*
 * Shows a prompt asking the player to rate the game unless they have already rated it, which
 * PlayerPrefs remembers. If a race scene is loaded, the prompt waits for the main scene. GoRate
 * records the rating, closes the dialog and opens the store page, and shown tracks whether the
 * prompt is on screen.
 */
using UnityEngine;

using CyroNor;

namespace CyroNor.TunerLife
{
	/**
	 * Engine shows this window after Racing if player have not rated the game yet 
	 */
	[RequireComponent(typeof(UIDialogWindow))]
	public class RateGameWindow : MonoBehaviour
	{
		public const string RATE_GAME_PERFORMED = "rate_game_performed";

		public static bool shown
		{
			get; private set;
		}
		/// <summary>
		/// Set once a stored rating is found, so later calls in this session return at once without
		/// reading PlayerPrefs.
		/// </summary>
		private static bool mDontShowThisGameSession = false;

		public static void Show()
		{
			if(mDontShowThisGameSession)
				return;
			
			// Don't show the window if game already rated by player
			if(PlayerPrefs.GetInt(RATE_GAME_PERFORMED, 0) > 0)
			{
				mDontShowThisGameSession = true;
				return;
			}
			
			// While a race scene is loaded, Show registers itself to run again when the Main scene
			// loads, then returns.
			if(!string.IsNullOrEmpty(SceneLoader.loadedSceneName) && SceneLoader.loadedSceneName.Contains("Race"))
			{
				SceneLoader.AddCallback("Main", Show);
				return;
			}
			
			GameObject window = UIDialogWindow.Show("UI/_Panels/RateWindow", false);
			// Keeps the window alive across the scene load.
			DontDestroyOnLoad(window);
			UIDialogWindow window_logic = window.GetComponent<UIDialogWindow>();

			try
			{
				window_logic.panel.GetComponent<TweenAlpha>().PlayForward();
				window_logic.panel.GetComponent<TweenScale>().PlayForward();
			}
			catch(System.NullReferenceException)
			{
			}
			
			shown = true;
		}

		public void GoRate()
		{
			// Storing 1 makes every later Show call stop at the PlayerPrefs check.
			PlayerPrefs.SetInt(RATE_GAME_PERFORMED, 1);

			GetComponent<UIDialogWindow>().Hide();

			Application.OpenURL("market://details?id=com.cyronor.tunerlife");
		}

		/// <summary>
		/// Reached through the SendMessage call in UIDialogWindow.Hide.
		/// </summary>
		private void OnDialogHide()
		{
			shown = false;
		}
	}
}
