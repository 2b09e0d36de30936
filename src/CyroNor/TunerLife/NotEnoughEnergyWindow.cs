/*
 * Shows the dialog offered when the player runs out of energy, with choices to buy coffee or ask a
 * friend. The static shown flag is set by Show and cleared by OnDialogHide.
 */
using UnityEngine;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class NotEnoughEnergyWindow : MonoBehaviour
	{
		public static bool shown
		{
			get;
			private set;
		}
		
		public static void Show()
		{
			//don't show windows when player is in race and wait till he returns to garage
			if(SceneLoader.loadedSceneName.Contains("Race"))
			{
				// Show re-registers itself to run again once the "Main" scene loads.
				SceneLoader.AddCallback("Main", Show);
				return;
			}
		
			GameObject panel = UIDialogWindow.Show("UI/_Panels/Ask Energy Window", false);
			// The panel survives scene loads, so it stays open after leaving the scene it opened
			// in.
			DontDestroyOnLoad(panel);
			UIDialogWindow wnd = panel.GetComponent<UIDialogWindow>();
			wnd.panel.gameObject.GetComponent<TweenAlpha>().PlayForward();
			wnd.panel.gameObject.GetComponent<TweenScale>().PlayForward();
			
			shown = true;
		}
		
		public void BuyCoffee()
		{
			GetComponent<UIDialogWindow>().Hide();

			// Opens the coffee gadget's window, or does nothing more when the shop has no such
			// gadget.
			DC_ShopGadget gadget = ShopModule.GetGadget(UIGadgets.STRINGID_COFFEE);

			if(gadget == null)
				return;
			
			GameEventDispatcher.GameEvent(ClientEvent.WindowGadgetShow, new object[] { gadget });
		}
		
		public void AskFriend()
		{
			GetComponent<UIDialogWindow>().Hide();
			
			// Opens the phone on its energy page.
			GameEventDispatcher.GameEvent(ClientEvent.WindowPDAShow, new object[] { pagePDA.Energy });
		}
		
		private void OnDialogHide()
		{
			shown = false;
		}
	}
}
