/*
 * Dialog asking the player to log in to a social network again. Show instantiates the relogin
 * prefab with click-to-close enabled, and the auth button opens the account-merging login screen.
 */
using UnityEngine;

using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.TunerLife;

namespace CyroNor
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class SocialAuthNeededWindow : MonoBehaviour 
	{
		public const string PREFAB_PATH = "UI/_Panels/ReloginWindow";
		
		public static void Show()
		{
			GameObject window = UIDialogWindow.Show(PREFAB_PATH, true);
			UIDialogWindow window_logic = window.GetComponent<UIDialogWindow>();
			
			//window may have any specific logic, just enable it here

		}
		
		/// <summary>
		/// Closes through the sibling UIDialogWindow, which the RequireComponent attribute keeps on
		/// this object.
		/// </summary>
		public void Hide()
		{
			UIDialogWindow window_logic = gameObject.GetComponent<UIDialogWindow>();
			window_logic.Hide();
		}
		
		public void OnButtonAuth()
		{
			MergeAccounts.ShowLoginScreen();
		}
	}
}
