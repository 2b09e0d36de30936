/*
 * Runs the staged tutorial: each stage, named by a STAGE_ constant, is a short sequence of steps
 * that show a localized message panel, an arrow, or both. Progress is kept in
 * Pers.Info["tutorialStage"] as the next step index per stage, while mShownState remembers the
 * last index shown in this session. OnGameEvent maps scene changes to stages and calls Show, which
 * reads the stored index and hands it to ShowStep. When the player dismisses a panel,
 * UITutorialPanel calls ShowNextStep, which runs Show again for the same stage and so moves one
 * step on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroNor;
using CyroNor.Utils;
using CyroNor.Analytics;

namespace CyroNor.TunerLife
{
	public class Tutorial : GameEvent
	{
		public const string STAGE_CARSHOP = "carshop"; 
		public const string STAGE_GARAGE = "garage"; 
		public const string STAGE_UNDERHOOD = "underhood";
		public const string STAGE_CHAT = "chat";
		public const string STAGE_PDA = "phone";
		public const string STAGE_SLOTS = "slotmachine";
		public const string STAGE_SHOP = "shop";
		public const string STAGE_PARTY = "party";
		public const string STAGE_VISUALSHOP = "visualshop";
		public const string STAGE_FRIEND_GARAGE = "friendgarage";
		public const string STAGE_FRIEND_UNDERHOOD = "underhoodfriend";
		
		
		private const string PANEL_PATH_LEFT = "UI/_Panels/TutorialLeft";
		private const string PANEL_PATH_RIGHT = "UI/_Panels/TutorialRight";
			
		private const string PANEL_ANCHOR_LEFT = "Anchor BottomLeft";
		private const string PANEL_ANCHOR_RIGHT = "Anchor BottomRight";
		
		
		
		/// <summary>
		/// Last step index shown for each stage in this session; static and not saved.
		/// </summary>
		private static ExpandoObject mShownState = new ExpandoObject();
		/// <summary>
		/// The stage that ShowNextStep continues.
		/// </summary>
		private static string mCurrentStepName;
		/// <summary>
		/// Holds a stage requested before the resource server address is known. A later request
		/// replaces an earlier one.
		/// </summary>
		private static string mStepWaitingForInit = string.Empty;
		
		
		private void Start()
		{
			// The wait coroutine starts only if a request is already pending when this component
			// starts.
			if (!string.IsNullOrEmpty(mStepWaitingForInit))
			{
				StartCoroutine(WaitForInitAndShowStep());
			}
		}
		
		private static IEnumerator WaitForInitAndShowStep()
		{
			// Polls once per frame until the address is set, then replays the pending stage.
			while (string.IsNullOrEmpty(AppConfig.ResourceServerAddress))
			{
				yield return null;
			}
			
			Show(mStepWaitingForInit);
			mStepWaitingForInit = string.Empty;
		}
		
		
		public static void ShowNextStep()
		{
			Show(mCurrentStepName);
		}
		
		public static void Show(string step_name)
		{
			if (string.IsNullOrEmpty(step_name))
				return;
			
			if (string.IsNullOrEmpty(AppConfig.ResourceServerAddress))
			{
				mStepWaitingForInit = step_name;
				return;
			}
			
			// Creates the progress map on first use, so later reads and writes find it.
			if (!Global.Server.Pers.Info.HasMember("tutorialStage"))
				Global.Server.Pers.Info["tutorialStage"] = new ExpandoObject();
			
			ExpandoObject stages = Global.Server.Pers.Info["tutorialStage"] as ExpandoObject;
			if (stages != null)
			{
				// The stored value is the next step to show; a stage never seen starts at 0.
				int step_index;
				if (stages.HasMember(step_name))
					step_index = Convert.ToInt32(stages[step_name]);
				else
					step_index = 0;
				
				// Step 4 is the carshop message, so a player who already owns a car skips the
				// greeting and buying hints.
				if (step_index == 0 && step_name == STAGE_CARSHOP && Global.Server.Pers.HasCar)
				{
					// Skip initial steps if already have a car
					step_index = 4; 
				}
				
				// A negative stored index keeps the stage from showing at all. A finished stage
				// stores one past its last step, so ShowStep runs but finds nothing to show.
				if (step_index >= 0)
				{
					ShowStep(step_name, step_index);
				}
			}
		}
		
		
		public static void ShowStep(string step_name, int step_index)
		{
			// Nothing new appears while a tutorial panel is on screen.
			if (UITutorialPanel.shown)
				return;
			
			if (step_index < 0)
				step_index = 0;
			
			// не показываем шаги с индексом, не большим чем последний показанный для данного этапа
			int lastShownIndex = Convert.ToInt32(mShownState[step_name]);
			// A last shown index of 0 never blocks, so step 0 may be requested again in the same
			// session.
			if (lastShownIndex > 0 && step_index <= lastShownIndex)
				return;
			
			// Hides every arrow before the step decides which one, if any, to show.
			TutorialArrowHolder.HideAll();
			
			// This is the same map object held in Pers.Info, so writing the next index into it
			// updates local progress at once.
			ExpandoObject newStages = Global.Server.Pers.Info["tutorialStage"] as ExpandoObject;
			if (newStages == null)
			{
				newStages = new ExpandoObject();
			}
			
			bool leftSide = true;
			string messageText = string.Empty;
			
			// Each case sets max_step_index to its last step. An unknown stage keeps -1, so
			// nothing is shown or recorded.
			int max_step_index = -1;
			switch (step_name)
			{
				case STAGE_CARSHOP:
					if (step_index < 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_MSG_HI_RACER");
					}
					else
					if (step_index == 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_MSG_PA");
						TutorialArrowHolder.Show(TutorialArrowPlace.TopPanel);
					}
					else
					if (step_index == 2) 
					{
						messageText = LocaleManager.GetString("TUTORIAL_MSG_BUY_CAR");
					}
					else
					if (step_index == 3) 
					{
						// Arrow-only step: with no message no panel opens, so progress is recorded
						// locally but not sent to the server. No dismiss click leads on to the
						// next step either.
						TutorialArrowHolder.Show(TutorialArrowPlace.Carshop);
					}
					else
					if (step_index == 4)
					{
						messageText = LocaleManager.GetString("TUTORIAL_MSG_CARSHOP");
					}
					max_step_index = 4;
				break;
				
				case STAGE_GARAGE:
					if (step_index < 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_GARAGE_MSG_HI");
					}
					else
					if (step_index == 1) 
					{
						TutorialArrowHolder.Show(TutorialArrowPlace.RaceButton);
					}
					else
					if (step_index == 2 || step_index == 3) //2 - для случая, когда гаражный тутор производится не сразу после покупки машины
					{
						// Steps 2 and 3 both show the gadget message and store 4 as the next step.
						step_index = 3;
						messageText = LocaleManager.GetString("TUTORIAL_GADGET_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.Gadgets);
					}
					else
					if (step_index == 4) 
					{
						// leftSide false picks the right-hand panel prefab and anchor.
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_FRIENDSLIST_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.Friendslist);
					}
					else
					if (step_index == 5) 
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_BOTTOM_PANEL_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.BottomPanel);
					}
					else
					if (step_index == 6) 
					{
						messageText = LocaleManager.GetString("TUTORIAL_UNDERHOOD_MSG_HI");
					}
					else
					if (step_index == 7)
					{
						TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
					}
					max_step_index = 7;
				break;
				
				case STAGE_UNDERHOOD:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_UNDERHOOD_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_CHAT:
					if (step_index < 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_CHAT_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_PDA:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_PHONE_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_SLOTS:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_SLOTMACHINE_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_SHOP:
					if (step_index < 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_SHOP_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_PARTY:
					if (step_index < 1)
					{
						messageText = LocaleManager.GetString("TUTORIAL_PARTY_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_VISUALSHOP:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_VISUALSHOP_MSG");
					}
					max_step_index = 0;
				break;
				
				case STAGE_FRIEND_GARAGE:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_GARAGE_FRIEND_MSG_HI");
					}
					else
					if (step_index == 1) 
					{
						TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
					}
					max_step_index = 1;
				break;
				
				case STAGE_FRIEND_UNDERHOOD:
					if (step_index < 1)
					{
						leftSide = false;
						messageText = LocaleManager.GetString("TUTORIAL_UNDERHOOD_FRIEND_MSG");
					}
					max_step_index = 0;
				break;
			}
			
			// Example: showing garage step 5 stores 6 as the next step for "garage", marks 5 as
			// shown and makes "garage" the stage ShowNextStep continues.
			if (step_index <= max_step_index)
			{
				newStages[step_name] = step_index + 1;
				mCurrentStepName = step_name;
				
				mShownState[step_name] = step_index;
				
				if (!string.IsNullOrEmpty(messageText))
				{
					string panel_path = leftSide ? PANEL_PATH_LEFT : PANEL_PATH_RIGHT;
					string container_name = leftSide ? PANEL_ANCHOR_LEFT : PANEL_ANCHOR_RIGHT;
					
					UITutorialPanel.Show(panel_path, container_name, messageText, GetStepSoundPath(step_name, step_index));
					
					// Progress goes to the server only for steps that open a message panel.
					Global.Server.Pers.SetTutorialStage(newStages);
				}
				
				// Every shown step is tracked, including arrow-only ones.
				GATracker.TrackEvent("Tutorial", "Show tutorial", step_name + " " + step_index, 0);
			}
		}
		
		
		private static string GetStepSoundPath(string step_name, int step_index)
		{
			// For example, stage "garage" step 3 gives TutorialSoundsPath followed by
			// "garage3.mp3".
			return AppConfig.TutorialSoundsPath + step_name + step_index + ".mp3";
		}
		
		
		
		public override void OnGameEvent(ClientEvent eName, params object[] args)
		{
			if (eName == ClientEvent.SceneSetted)
			{
				// args[0] is unboxed to int first, then cast to the scene enum.
				GarageSceneType scene = (GarageSceneType)(int)args[0];
				
				// The garage stage starts only in the player's own garage, and only once they own
				// a car.
				if (scene == GarageSceneType.Main && Player.curFriend == null && Global.Server.Pers.HasCar)
				{
					Show(STAGE_GARAGE);
				}
				
				if (scene == GarageSceneType.Styling)
				{
					Show(STAGE_VISUALSHOP);
				}
				
				if (scene == GarageSceneType.PartsShop)
				{
					Show(STAGE_SHOP);
				}
				
				if (scene == GarageSceneType.CarShop)
				{
					Show(STAGE_CARSHOP);
				}
				
				if (scene == GarageSceneType.Party)
				{
					Show(STAGE_PARTY);
				}
				
				if (scene == GarageSceneType.Lottery)
				{
					Show(STAGE_SLOTS);
				}
				
				if (scene == GarageSceneType.Chat)
				{
					Show(STAGE_CHAT);
				}
				
				if (scene == GarageSceneType.CarUnder)
				{
					// Entering the engine view removes the underhood arrow shown by garage step 7
					// and friend garage step 1. It then picks the player's own or the friend
					// variant of the stage.
					TutorialArrowHolder.Hide(TutorialArrowPlace.Underhood);
					if (Player.curFriend == null)
					{
						Show(STAGE_UNDERHOOD);
					}
					else
					{
						Show(STAGE_FRIEND_UNDERHOOD);
					}
				}
			}
			else
			if (eName == ClientEvent.FriendGarageEnter)
			{
				Show(STAGE_FRIEND_GARAGE);
			}
		}
	}
}
