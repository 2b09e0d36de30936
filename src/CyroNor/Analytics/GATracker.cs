/*
 * Turns client game events into analytics category, action and label strings and passes them to
 * TrackEvent, which writes them to the Unity log. OnGameEvent picks the strings from the event
 * itself and, for some events, from the first argument or from whether Player.curFriend is set. An
 * event with no matching case leaves the category empty and is not reported. So does one whose
 * arguments fail to cast.
 */
using System;
using UnityEngine;

namespace CyroNor.Analytics
{
	public class GATracker : GameEvent
	{
		public GATracker()
		{
		}
		
		/// <summary>
		/// A single try block covers the whole mapping, so a missing or wrongly typed argument ends
		/// in the catch below instead of escaping to the caller that raised the event.
		/// </summary>
		public override void OnGameEvent(ClientEvent eName, params object[] args)
		{
			string resStr = "";
			
			if (args!=null)
			{
				for (int i=0; i<args.Length; i++)
				{
					resStr += ", " + args[i].ToString();
				}
			}
			
			
			string eCategory = string.Empty;
			string eAction = string.Empty;
			string eLabel = string.Empty;
			
			try{
			switch (eName)
			{
			case ClientEvent.SceneSetted:
				// The first argument is unboxed to int before the enum cast, so it must arrive as
				// a boxed int; any other type throws InvalidCastException, and a null args throws
				// NullReferenceException, both caught below. A scene type without a case here
				// leaves the category empty and sends nothing.
				GarageSceneType sceneType = (GarageSceneType)(int)args[0];
				switch (sceneType)
				{
				case GarageSceneType.CarShop:
					eCategory = "Page";
					eAction = "Open";
					eLabel = "Car Shop";
					break;
				case GarageSceneType.CarUnder:
					eCategory = "Page";
					eAction = "Open";
					// The same page gets an "_other" label when Player.curFriend is set, so visits
					// to a friend's car are counted apart from the player's own.
					if(Player.curFriend==null)
					{
						eLabel = "Underhood_RPM";
						
					}
					else
					{
						eLabel = "Underhood_RPM_other";
					}
					break;
				case GarageSceneType.PartsShop:
					eCategory = "Page";
					eAction = "Open";
					eLabel = "Shop";
					break;
				case GarageSceneType.Lottery:
					eCategory = "Page";
					eAction = "Open";
					eLabel = "Slot machine";
					break;
				case GarageSceneType.Styling:
					eCategory = "Page";
					eAction = "Open";
					eLabel = "Visual Shop";
					break;
				case GarageSceneType.Party:
					eCategory = "Page";
					eAction = "Open";
					eLabel = "Party";
					break;
				}
				break;
			case ClientEvent.UnderhoodECUShow:
				eCategory = "Page";
				eAction = "Open";
				if(Player.curFriend==null)
				{
					eLabel = "Underhood_CPU";
				}
				else
				{
					eLabel = "Underhood_CPU_other";
				}
				break;
			case ClientEvent.UnderhoodRPMShow:
				eCategory = "Page";
				eAction = "Open";
				eLabel = "Underhood_RPM";
				break;
			case ClientEvent.FriendGarageEnter:
				eCategory = "Page";
				eAction = "Open";
				eLabel = "Visit other garage";
				break;
			case ClientEvent.WindowPDAShow:
				eCategory = "Page";
				eAction = "Open";
				eLabel = "PDA Log";
				break;
			case ClientEvent.FriendInviteShow:
				eCategory = "Page";
				eAction = "Open";
				eLabel = "Open invite window";
				break;
			case ClientEvent.PartDeliveryWindowShow:
				// The argument must be a string; a null one makes the ToString call below throw,
				// and the catch then drops the event.
				string oldPartId = (string)args[0];
				eCategory = "Common";
				eAction = "Item upgrade";
				eLabel = oldPartId.ToString();
				break;
			// No label is set here, so TrackEvent falls back to using the action text as the
			// label.
			case ClientEvent.ErrorCodeNotEnoughEnergy:
				eCategory = "Common";
				eAction = "Not enough energy shown";
				break;
			case ClientEvent.ResponseGambleRoll:
				eCategory = "Gamble";
				eAction = "Gamble roll";
				break;
			case ClientEvent.CarShopWindowUnlockShow:
				eCategory = "Common";
				eAction = "Car unlock";
				eLabel = ((DC_ShopCar)args[0]).name;
				break;
			case ClientEvent.CarShopWindowBuyShow:
				eCategory = "Common";
				eAction = "Buy";
				eLabel = ((DC_ShopCar)args[0]).name;
				break;
			case ClientEvent.UserCarsWindowSellShow:
				eCategory = "Common";
				eAction = "Sell";
				eLabel = ((DC_CarData)args[0]).name;
				break;
			case ClientEvent.ServerConnected:
				eCategory = "Connect";
				eAction = "Connection succeeded";
				break;
			}
				}
			catch(Exception e)
			{
				// Clearing the category is what stops the report below, so a failed mapping sends
				// nothing rather than a half-filled event.
				Debug.Log("GATracker : " + e.Message);
				eCategory = string.Empty;
			}
			
			//if error no report.
			if(eCategory!=string.Empty)
				TrackEvent(eCategory, eAction, eLabel);
			
		}

		/// <summary>
		/// Only logs the id; nothing is stored for later TrackEvent calls.
		/// </summary>
		public static void SetUserID(string user_id)
		{
			Debug.Log("[GATracker] SetUserID " + user_id);
		}

		public static void TrackEvent(string category, string action, string label = null, long value = 0)
		{
			// Example: ("Connect", "Connection succeeded") with no label is logged with the label
			// "Connection succeeded".
			if(string.IsNullOrEmpty(label))
			{
				label = action;
			}

			Debug.Log("[GATracker] TrackEvent".SetFormating("color:orange;style:b"), category, action, label);
		}
	}
}
