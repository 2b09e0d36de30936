/*
 * Shows a dialog announcing a completed quest and, on close, can post it to the player's social
 * network wall. Show keeps the quest data and the posting permission in static fields and fills
 * the name and money reward labels. OnButtonCloseClick later reads those statics to build the
 * post, then hides the dialog.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.TunerLife;

namespace CyroNor
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class QuestCompleteWindow : GameEvent
	{
		public const string PREFAB_PATH = "UI/_Panels/QuestCompleteWindow";
		
		public UIToggle toggleShare;
		public GameObject checkerBlock;
		/// <summary>
		/// Static, so it is shared by every window; the latest Show call decides it.
		/// </summary>
		private static bool mCanPost;
		
		/// <summary>
		/// Static as well: it holds the quest from the latest Show until a close click posts it.
		/// </summary>
		private static ExpandoObject mQuestData;
		
		
		public static void Show(ExpandoObject quest_data)
		{
			mQuestData = quest_data;
			
			GameObject panel = UIDialogWindow.Show(PREFAB_PATH, true);
			UIDialogWindow wnd = panel.GetComponent<UIDialogWindow>();
			QuestCompleteWindow script = panel.GetComponent<QuestCompleteWindow>();
			
			// The Unity social API disables posting and hides the share checkbox.
			mCanPost = !SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API);
			if (script.checkerBlock != null)
			{
				script.checkerBlock.SetActive(mCanPost);
			}
			
			if (quest_data != null)
			{
				wnd.panel.transform.SetLabelText("Label QuestName", quest_data["name"] as string);
				
				string rewardValue = string.Empty;
				
				if (quest_data.HasMember("results"))
				{
					// Only the first money entry counts. A result named "moneyEU" with value 500
					// gives "500 " plus the localized MONEY_EUR text; results with other names are
					// skipped.
					foreach (ExpandoObject value in quest_data["results"] as IList)
					{
						string valueType = value["name"] as string;
						
						if (valueType == "moneyEU" || valueType == "moneyRU")
						{
							rewardValue = Convert.ToString(value["value"]) + " " + LocaleManager.GetString(valueType == "moneyEU" ? "MONEY_EUR" : "MONEY_RUR");
							break;
						}
					}
				}
				
				wnd.panel.transform.SetLabelText("Label Reward Value", rewardValue);
				
				// With no money reward the "Label Reward" caption is blanked too, so no empty
				// heading remains.
				if (string.IsNullOrEmpty(rewardValue))
				{
					wnd.panel.transform.SetLabelText("Label Reward", string.Empty);
				}
			}
		}
		
		
		public void Hide()
		{
			UIDialogWindow wnd = gameObject.GetComponent<UIDialogWindow>();
			wnd.Hide();
		}
		
		public void OnButtonCloseClick()
		{
			if (SocialNetwork.Initialized)
			{
				// share??
				bool needToShare = mCanPost;
				if (mCanPost && toggleShare != null)
				{
					needToShare = toggleShare.value;
				}
				
				if (needToShare && mQuestData != null)
				{
					string rewardTitle = LocaleManager.GetString("QUEST_COMPLETE_POST_TITLE");
					string rewardText = LocaleManager.GetString("QUEST_COMPLETE_POST_TEXT");
					string gameUrl = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
					
					rewardTitle = rewardTitle.Replace("%game_url%", gameUrl).Replace("%name%", mQuestData["name"] as string);
					rewardText = rewardText.Replace("%game_url%", gameUrl).Replace("%name%", mQuestData["name"] as string);
					
					// The data is cleared before posting, so a second close click finds nothing
					// and posts nothing.
					mQuestData = null;
					
					string imageUrl = string.Empty;
					try
					{
						imageUrl = ((System.Xml.XmlNode)Global.postImagesConfig[SocialNetwork.NetworkType.StringID])["quest_complete"].InnerText;
						if (!string.IsNullOrEmpty(imageUrl))
						{
							imageUrl = imageUrl.Replace("%img_path%", Global.WALL_POST_IMAGES_PATH);
						}
					}
					catch
					{
						imageUrl = string.Empty;
					}
						
					SocialNetwork.WallPost(rewardTitle, rewardText, imageUrl, null);
				}
			}
			
			// The dialog hides whatever the social network state.
			Hide();
		}
	}
}
