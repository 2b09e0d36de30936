/*
 * Keeps the local player's profile in mInfo and a cache of other users' profiles in mUsersInfo,
 * keyed by user name. It sends user, car, premium and tutorial requests through the server.
 * Replies reach OnResponse, which routes them by their "type" field. Every reply is merged through
 * UpdateUserInfo, which copies keys and writes renamed aliases. Changes to the local profile are
 * announced by Validate as PersInfoUpdated, and a level rise is announced as PersNewLevel.
 */
using System;
using System.Collections;
using System.Dynamic;
using System.Collections.Generic;

using CyroNor.TunerLife.Net;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife.Net
{
	public class Pers : ServerModule
	{
		/// <summary>
		/// Local profile. Gender and both money fields start at 0, so they can be read before the
		/// first user.info reply. Once the player's own info arrives, this same object is also
		/// stored in mUsersInfo under the login name.
		/// </summary>
		internal ExpandoObject mInfo;
		/// <summary>
		/// Member names are user names. GetUserID and GetUserInfo search it by the stored
		/// networkid, networktype or id values, not by key.
		/// </summary>
		internal ExpandoObject mUsersInfo;

		private int mRequestedPremiumPeriod;

		public Pers(Server server) : base(server)
		{
			mInfo = new ExpandoObject();
			mUsersInfo = new ExpandoObject();
			mInfo["gender"] = 0;
			mInfo["moneyRUR"] = 0;
			mInfo["moneyEUR"] = 0;

			JustRegistered = false;
		}

		public bool JustRegistered { get; internal set; }

		public void Update()
		{
			Request();
		}

		public void Request()
		{
			Request(string.Empty);
		}

		public void Request(string networkid, string networktype = "")
		{
			// Without a login name, a lookup is sent only when a networkid is given. With neither,
			// no request is made.
			if(mServer.MyLoginName.Length <= 0 && networkid.Length <= 0)
				return;

			ExpandoObject data = new ExpandoObject();
			// A cached numeric id is preferred over the networkid. For example, networkid "abc"
			// cached with id 42 sends {id: 42, networktype}. An unknown networkid is sent as is.
			// An empty networkid sends empty data, which asks for the player's own info.
			if(networkid.Length > 0)
			{
				int id = GetUserID(networkid, networktype);
				if(id > 0)
				{
					data["id"] = id;
				}
				else
				{
					data["networkid"] = networkid;
				}
				data["networktype"] = networktype;
			}

			mServer.Request("user.info", data);
		}

		public int GetUserID()
		{
			return GetUserID(null, null);
		}

		public int GetUserID(string networkid, string networktype)
		{
			// A null or empty networkid means the local player, so the id comes from the own
			// profile.
			if(networkid == null || networkid.Length < 1)
				return (int) mInfo["id"];

			int userid = 0;
			ExpandoObject user = null;
			if(mUsersInfo != null)
			{
				// Linear scan that stops at the first cached user whose networkid and networktype
				// both match. The result stays 0 when nothing matches or the match has no id, and
				// Request treats 0 as unknown.
				foreach(string id in mUsersInfo.GetDynamicMemberNames())
				{
					ExpandoObject obj = (ExpandoObject) mUsersInfo[id];
					if((obj["networkid"] as string) == networkid && (obj["networktype"] as string) == networktype)
					{
						user = obj;
						break;
					}
				}
			}

			if(user != null && user.HasMember("id"))
			{
				userid = (int) user["id"];
			}

			return userid;
		}

		protected override void OnResponse(ExpandoObject data)
		{
			string command = (string) data["type"];
			switch(command)
			{
				case "user.info":
					OnResponseUserInfo(data);
					break;

				case "user.setCurrentCar":
					OnResponseSetCurrentCar(data);
					break;

				case "premium.buy":
					OnResponseBuyPremium(data);
					break;
			}
		}

		/// <summary>
		/// The reply is taken as the player's own only when its name equals the login name. Any
		/// other name is cached as another user.
		/// </summary>
		private void OnResponseUserInfo(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "ok")
			{
				if((data["name"] as string) == mServer.MyLoginName)
				{
					UpdateInfo(data);

					// Placing the own profile in the cache lets GetUserInfo find the player by id
					// like any other user.
					mUsersInfo[mServer.MyLoginName] = mInfo;

					Validate();
				}
				else
				{
					// other users
					ExpandoObject userinfo = null;
					Debug.Log(data.ToJSONString());
					if(data.HasMember("name"))
					{
						// An existing cache entry is reused, so fields missing from this reply
						// keep their earlier values.
						userinfo = (ExpandoObject) mUsersInfo[(string) data["name"]];
					}

					if(userinfo == null)
					{
						userinfo = new ExpandoObject();
					}

					UpdateUserInfo(userinfo, data);

					mUsersInfo[((string) userinfo["name"])] = userinfo;

					// Listeners receive the cached object itself, not a copy made here.
					mServer.DispatchEvent(mServer.UserInfoReceived, userinfo);
				}
			}
			else if(error == "noSuchUser")
			{
				mServer.DispatchEvent(mServer.UserInfoReceiveError, data);
			}
		}

		protected void OnResponseBuyPremium(ExpandoObject data)
		{
			if((string) data["errorCode"] == "ok")
			{
				// Only a positive premiumLeft forces isPremium to true. Otherwise isPremium stays
				// as the reply sent it.
				if(((int) data["premiumLeft"]) > 0)
				{
					data["isPremium"] = true;
				}

				UpdateInfo(data);
				mServer.DispatchEvent(mServer.PremiumBought);
			}
		}

		public void UpdateMoney(ExpandoObject data)
		{
			UpdateMoney(data, true);
		}

		/// <summary>
		/// Copies only the two balances, energy and reputation, renaming moneyRU and moneyEU as
		/// UpdateUserInfo does. Passing notify false skips the PersInfoUpdated event, so the caller
		/// can batch several updates.
		/// </summary>
		public void UpdateMoney(ExpandoObject data, bool notify)
		{
			if(data != null)
			{
				if(data.HasMember("moneyRU"))
				{
					mInfo["moneyRUR"] = data["moneyRU"];
				}
				if(data.HasMember("moneyEU"))
				{
					mInfo["moneyEUR"] = data["moneyEU"];
				}
				if(data.HasMember("energy"))
				{
					mInfo["energy"] = data["energy"];
				}
				if(data.HasMember("reputation"))
				{
					mInfo["reputation"] = data["reputation"];
				}

				if(notify) Validate();
			}
		}

		public void UpdateInfo(ExpandoObject data)
		{
			UpdateUserInfo(mInfo, data);
		}

		public void UpdateUserInfo(ExpandoObject userinfo, ExpandoObject data)
		{
			if(userinfo == null || data == null)
				return;

			foreach(string key in data.GetDynamicMemberNames())
			{
				object value = data[key];
				// Every key is copied as is, after the cases below: they write aliases the rest of
				// the profile expects, and the level case compares against the stored level.
				switch(key)
				{
					case "infoUID":
						userinfo["id"] = value;
						break;

					case "moneyRU":
						userinfo["moneyRUR"] = value;
						break;

					case "moneyEU":
						userinfo["moneyEUR"] = value;
						break;

					case "level":
						// The check runs before the copy on the line after the switch overwrites
						// the stored level. Stored 3 and new 4 dispatches PersNewLevel with the
						// name and 4. A missing or zero stored level, as on the first load,
						// dispatches nothing.
						if(userinfo.HasMember("level") && ((int) userinfo["level"]) > 0 && ((int) userinfo["level"]) < ((int)data["level"]))
						{
							ExpandoObject newlevel_data = new ExpandoObject();
							newlevel_data["name"] = userinfo["name"];
							newlevel_data["level"] = data["level"];
							mServer.DispatchEvent(mServer.PersNewLevel, newlevel_data);
						}
						break;
				}
				userinfo[key] = value;
			}

			if(data["infoUID"] != null || data["id"] != null)
			{
				userinfo["carID"] = data["carID"];
			}
		}

		public ExpandoObject GetUserInfoByNetworkID(string networkid, string networktype)
		{
			return GetUserInfo(GetUserID(networkid, networktype));
		}

		public ExpandoObject GetUserInfo(int userid)
		{
			// Search by the id value, not by key. Returns null when no cached user has this id.
			foreach(string key in mUsersInfo.GetDynamicMemberNames())
			{
				ExpandoObject obj = (ExpandoObject) mUsersInfo[key];
				if((int)(obj["id"]) == userid) return obj;
			}

			return null;
		}

		public object GetUserVariable(string stringid)
		{
			if(mInfo != null && mInfo["variables"] != null)
			{
				// Variables are a list of records holding stringid and value. The first record
				// whose stringid matches wins.
				foreach(ExpandoObject obj in mInfo["variables"] as IList)
				{
					string name = (string) obj["stringid"];
					if(name == stringid)
					{
						return obj["value"];
					}
				}
			}

			return null;
		}

		public void ChangeCar(int car_id)
		{
			// No request is sent when the car is already current. The server's answer is handled
			// by OnResponseSetCurrentCar.
			if(car_id == Convert.ToInt32(mInfo["currentCarID"]))
				return;

			ExpandoObject data = new ExpandoObject();
			data["id"] = car_id;

			mServer.Request("user.setCurrentCar", data);
		}

		public void RequestCarInfo(string user_id, int car_id)
		{
			ExpandoObject data = new ExpandoObject();
			data["id"] = user_id;
			data["carID"] = car_id;

			mServer.Request("user.infoCarFull", data);
		}

		protected void OnResponseSetCurrentCar(ExpandoObject data)
		{
			if((string) data["errorCode"] == "ok")
			{
				// The merge comes first, then carColorID is also kept as boughtCarColorID, and
				// only then are listeners told.
				UpdateInfo(data);
				RememberCarColor(data);
				Validate();
			}
		}

		protected void RememberCarColor(ExpandoObject data)
		{
			if(data["carColorID"] != null)
			{
				mInfo["boughtCarColorID"] = data["carColorID"];
			}
		}

		public void BuyPremium(int period_id)
		{
			mRequestedPremiumPeriod = period_id;

			ExpandoObject data = new ExpandoObject();
			data["type"] = period_id;
			// Asks the server to return both balances in the reply, which UpdateInfo then stores
			// as moneyRUR and moneyEUR.
			data["get"] = new string[] {"moneyRU", "moneyEU"};

			mServer.Request("premium.buy", data);
		}

		public void SetTutorialStage(ExpandoObject stage)
		{
			if(mInfo != null)
			{
				// The local stage is set before the request, so readers see it without waiting for
				// a reply. No reply handler exists in this class.
				mInfo["tutorialStage"] = stage;
			}

			ExpandoObject data = new ExpandoObject();
			data["stage"] = stage;

			mServer.Request("user.setTutorialStage", data);
		}

		public void Validate()
		{
			mServer.DispatchEvent(mServer.PersInfoUpdated, mInfo);
		}

		public ExpandoObject Info
		{
			get { return mInfo; }
			private set { mInfo = value; }
		}

		public ExpandoObject Users
		{
			get { return mUsersInfo; }
		}

		public bool HasCar
		{
			get
			{
				return mInfo != null && mInfo["carID"] != null && mInfo["carName"] != null;
			}
		}

		public ExpandoObject CurrentCarInfo
		{
			get
			{
				if(!HasCar)
					return null;

				// Matched with object.Equals on the boxed values, so the id and currentCarID must
				// hold the same numeric type to be equal.
				foreach(ExpandoObject obj in mInfo["cars"] as IList)
				{
					if(object.Equals(obj["id"], mInfo["currentCarID"]))
					{
						return obj;
					}
				}

				return null;
			}
		}
	}
}
