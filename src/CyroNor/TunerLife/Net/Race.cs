/*
 * Runs one two-car race against a human or a bot. It sends start, challenge, ready, report, finish
 * and track requests through the server and turns replies into server events. StartRace resets
 * mInitialized and starts a 3-second timer that polls race.check until a race.start reply stops
 * it. The race.start reply fills the player and opponent car records, the nitro values and the
 * distance. For a bot, that reply builds the opponent car from bot parameters. The broken, stop
 * and finished replies clear the opponent state, and mActive gates whether Report sends anything.
 */
using System;
using System.Collections;
using System.Dynamic;

using CyroNor.TunerLife.Net;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife.Net
{
	public partial class Race : ServerModule
	{
		/// <summary>
		/// raceType 1 selects DISTANCE_LONG and 0 selects DISTANCE_SHORT, both in outgoing requests
		/// and when reading race.start.
		/// </summary>
		public const int DISTANCE_LONG = 1600;
		public const int DISTANCE_SHORT = 402;

		protected ExpandoObject mCarPlayer;
		protected ExpandoObject mCarOpponent;
		protected bool mOpponentIsBot;
		/// <summary>
		/// The bot's log taken from botParams. It is null for human opponents.
		/// </summary>
		protected ArrayList mBotLog;
		protected int mDistance;
		protected string mOpponentUserID = string.Empty;
		protected string mOpponentNetworkID = string.Empty;
		protected ExpandoObject mOpponentNetworkInfo;

		/// <summary>
		/// mInitialized is true only after a successful race.start reply. mActive is also true
		/// while waiting in the pool and after race.ready, and Report sends only while it is true.
		/// </summary>
		protected bool mInitialized;
		protected bool mActive;

		/// <summary>
		/// Last race.challenged payload. Accept and Refuse send it back unchanged.
		/// </summary>
		protected ExpandoObject mChallengeData;

		protected System.Timers.Timer mCheckTimer;
		/// <summary>
		/// Counts timer ticks since the last StartRace and is sent as the poll's "time".
		/// </summary>
		protected int mCheckTime;

		public int championship_trackID;
		public int championship_last_count_medal;
		/// <summary>
		/// Set from outside. race.start reads it to decide whether the player uses fuel.
		/// </summary>
		public bool championship_challenge;
		public bool championship_nitro_disabled;
		public bool championship_player_use_fuel;

		public Race(Server server) : base(server)
		{

		}

		public float nitroTime
		{
			get; private set;
		}

		public float nitroForceCoef
		{
			get; private set;
		}

		protected override void OnResponse(ExpandoObject data)
		{
			string command = (string) data["type"];
			switch(command)
			{
				case "race.start":
					OnRaceStart(data);
					break;

				case "race.ready":
					OnRaceReady(data);
					break;

				case "race.go":
					OnRaceGo(data);
					break;

				case "race.broken":
					OnRaceBroken(data);
					break;

				case "race.stop":
					OnRaceStop(data);
					break;

				case "race.report":
					OnRaceReport(data);
					break;

				case "race.finish":
					OnRaceFinish(data);
					break;

				case "race.finished":
					OnRaceFinished(data);
					break;

				case "race.otherFinished":
					OnRaceOtherFinished(data);
					break;

				case "race.challenge":
					OnRaceChallenge(data);
					break;
				
				case "race.challenged":
					OnRaceChallenged(data);
					break;

				case "race.accept":
					OnRaceAccept(data);
					break;
				
				case "race.refused":
					OnRaceRefused(data);
					break;

				case "race.getCount":
					OnCountActivity(data);
					break;

				case "race.check":
					OnRaceCheck(data);
					break;

				case "track.get":
					OnTracksGet(data);
					break;

				case "track.start":
					OnTrackStart(data);
					break;

				case "track.reward":
					OnTrackReward(data);
					break;

				case "track.isKing":
					OnTrackIsKing(data);
					break;
			}
		}

		private void OnRaceStart(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "ok")
			{
				// Convert.ToString accepts otherID whether the server sends a number or a string.
				mOpponentUserID = Convert.ToString(data["otherID"]);

				// Absent network fields keep their previous values. The broken, stop and finished
				// handlers clear them to empty and null.
				if(data.HasMember("otherNetworkID"))
				{
					mOpponentNetworkID = (string) data["otherNetworkID"];
				}
				if(data.HasMember("otherNetworkInfo"))
				{
					mOpponentNetworkInfo = (ExpandoObject) data["otherNetworkInfo"];
				}

				// Championship
				championship_player_use_fuel = false;
				if(championship_challenge && ((bool)data["selfHasFuel"])){
					championship_player_use_fuel = true;
				}
				// end of Championship

				mCarPlayer = (ExpandoObject) data["carSelf"];
				mCarOpponent = (ExpandoObject) data["carOther"];

				mOpponentIsBot = data.HasMember("isBot") && (bool) data["isBot"];
				Debug.Log("[RACE] mOpponentIsBot " + Convert.ToString(mOpponentIsBot));
				if(mOpponentIsBot)
				{
					// Every bot parameter except the log is copied onto the opponent car,
					// overwriting same-named fields. If carOther was missing, the opponent car is
					// created first.
					ExpandoObject botparams = (ExpandoObject) data["botParams"];
					this.mBotLog = (ArrayList)botparams["log"];

					if(mCarOpponent == null)
					{
						mCarOpponent = new ExpandoObject();
					}

					foreach(string key in botparams.GetDynamicMemberNames())
					{
						if(key != "log")
						{
							mCarOpponent[key] = botparams[key];
						}
					}

					// Without a network id, the bot mirrors the player's car name and model.
					if(mOpponentNetworkID == string.Empty)
					{
						mCarOpponent["name"] = Global.Server.Pers.Info["carName"];
						mCarOpponent["modelID"] = mCarPlayer["modelID"];
					}

					// A missing or non-positive colorID or diskID falls back to 1.
					if(!mCarOpponent.HasMember("colorID") || ((int) mCarOpponent["colorID"]) <= 0)
					{
						mCarOpponent["colorID"] = 1;
					}

					if(!mCarOpponent.HasMember("diskID") || ((int) mCarOpponent["diskID"]) <= 0)
					{
						mCarOpponent["diskID"] = 1;
					}
				}
				else
				{
					mBotLog = null;
				}

				mCarPlayer["nitro"] = data["selfHasNitro"];
				mCarOpponent["nitro"] = data["otherHasNitro"];

				// nitroTime arrives in milliseconds and is turned into seconds, so 2500 becomes
				// 2.5. The nitro bonus arrives in percent and is turned into a multiplier, so 25
				// becomes 1.25.
				nitroTime = Convert.ToSingle(data["nitroTime"]) * 0.001f;
				nitroForceCoef = 1.0f + Convert.ToSingle(data["nitroForceBonus"]) * 0.01f;

				// The server's raceType overrides the distance chosen when the request was sent.
				mDistance = (int) data["raceType"] > 0 ? DISTANCE_LONG : DISTANCE_SHORT;

				mInitialized = true;
				mActive = true;

				mServer.Pers.Info["carPower"] = mCarPlayer["enginePower"];

				// A race was found, so pool polling stops.
				if(mCheckTimer != null)
					mCheckTimer.Stop();

				// RaceInitialized fires for bot races, or when the reply has no raceHost. A human
				// race whose reply carries raceHost does not fire it here.
				if(mOpponentIsBot || (! data.HasMember("raceHost")))
				{
					// только для одной из сторон!
					//Race inited
					mServer.DispatchEvent(mServer.RaceInitialized);
				}
			}
			else if(error == "inPool")
			{
				// Waiting in the pool: not initialized yet, but active, and the check timer keeps
				// polling.
				mInitialized = false;
				mActive = true;
				//Player in pool
				mServer.DispatchEvent(mServer.RaceInPool);
			}
			else if(error == "notEnoughReputation")
			{
				mServer.DispatchEvent(mServer.RaceNotEnoughReputation);
			}
			else
			{
				//Race init failed
				mServer.DispatchEvent(mServer.RaceInitFailed, data);
			}
		}

		private void OnRaceReady(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "ok")
			{
				mActive = true;
			}
		}

		private void OnRaceGo(ExpandoObject data)
		{
			mServer.DispatchEvent(mServer.RaceStarted);
		}

		private void OnRaceBroken(ExpandoObject data)
		{
			Debug.Log("[Race] OnRaceBroken");
			mInitialized = false;
			mActive = false;
			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;
			mServer.DispatchEvent(mServer.RaceBroken, data);
		}

		private void OnRaceStop(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			// On this code the state is left as it is and no event fires.
			if(error == "waitingCannotStop")
				{ return; }

			mInitialized = false;
			mActive = false;

			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;

			mServer.DispatchEvent(mServer.RaceCanceled);
		}

		private void OnRaceReport(ExpandoObject data)
		{
			if(mOpponentIsBot)
				{ return; } // ignore RACE_REPORT events from bot

			float distance = Convert.ToSingle(data["distance"]);
			float speed = Convert.ToSingle(data["speed"]);
			float accel = Convert.ToSingle(data["accel"]);

			// Values arrive as integers scaled by 100, the same scaling Report uses, and are
			// divided back. For example, 15025 becomes 150.25. The report is dropped only when
			// both distance and speed are negative.
			if(distance >= 0 || speed >= 0)
			{
				mCarOpponent["distance"] = distance / 100.0f;
				mCarOpponent["speed"] = speed / 100.0f;
				mCarOpponent["acceleration"] = accel / 100.0f;

				mServer.DispatchEvent(mServer.RaceReport, data);
			}
		}

		private void OnRaceFinish(ExpandoObject data)
		{
		}

		private void OnRaceFinished(ExpandoObject data)
		{
			mInitialized = false;
			mActive = false;
			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;

	#pragma warning disable 0618
			mServer.DispatchEvent(mServer.RaceFinished, data);
	#pragma warning restore 0618
		}

		private void OnRaceOtherFinished(ExpandoObject data)
		{
			mServer.DispatchEvent(mServer.RaceOpponentFinished, data);
		}

		private void OnRaceChallenge(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "userNotOnline")
			{
				mServer.DispatchEvent(mServer.RaceChallengeOffline);
			}
			else if(error == "userInTop")
			{
				mServer.DispatchEvent(mServer.RaceChallengeInTop);
			}
			else if(error != "ok")
			{
				mServer.DispatchEvent(mServer.RaceInitFailed, data);
			}
		}

		private void OnRaceChallenged(ExpandoObject data)
		{
			Debug.Log("[Race] OnRaceChallenged");
			mChallengeData = data;
			mOpponentIsBot = false;
			mServer.DispatchEvent(mServer.RaceChallenged, data);
		}

		private void OnRaceAccept(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "notChallenger")
			{
				mServer.DispatchEvent(mServer.RaceChallengeCanceled);
			}
		}

		private void OnRaceRefused(ExpandoObject data)
		{
			mServer.DispatchEvent(mServer.RaceChallengeRefused, data);
		}

		private void OnCountActivity(ExpandoObject data)
		{
			mServer.DispatchEvent(mServer.RaceActivityReceived, data);
		}

		private void OnRaceCheck(ExpandoObject data)
		{
			string error = (string) data["errorCode"];
			if(error == "notInPool")
			{
				// The server no longer has the player in the pool, so polling stops and the race
				// is reported broken with isTimeout set.
				if(mCheckTimer != null) mCheckTimer.Stop();

				ExpandoObject error_data = new ExpandoObject();
				error_data["isTimeout"] = true;

				mServer.DispatchEvent(mServer.RaceBroken, error_data);
			}
		}

		public void Start(bool long_distance, int bet, bool currency_eur)
		{
			Start(long_distance, bet, currency_eur, 0);
		}

		public void Start(bool long_distance, int bet, bool currency_eur, int opponent_id)
		{
			// Currency code 1 is sent for EUR and 0 otherwise. The free-race variants send code 2
			// with a bet of 0.
			StartRace(long_distance, bet, currency_eur ? 1 : 0, opponent_id);
		}

		public void StartFreeRace(bool long_distance)
		{
			StartRace(long_distance, 0, 2, 0);
		}

		protected void StartRace(bool long_distance, int bet, int currency, int opponent_id)
		{
			// Clearing mInitialized here makes Initialized reflect only the reply to this request.
			mInitialized = false;
			mDistance = long_distance ? DISTANCE_LONG : DISTANCE_SHORT;

			ExpandoObject data = new ExpandoObject();
			data["raceType"] = long_distance ? 1 : 0;
			data["bet"] = bet;
			data["betCurrency"] = currency; // 1 == EU
			// A non-positive opponent_id is sent as 0.
			data["id"] = opponent_id > 0 ? opponent_id : 0;

			mServer.Request("race.start", data);

			// The timer is created once and reused. Stop followed by Start restarts the 3-second
			// interval, and mCheckTime starts counting again from 0.
			if(mCheckTimer == null)
			{
				mCheckTimer = new System.Timers.Timer(3000);
				mCheckTimer.Elapsed += OnCheckTimer;
			}
			mCheckTime = 0;
			mCheckTimer.Stop();
			mCheckTimer.Start();
		}

		private void OnCheckTimer(object sender, EventArgs e)
		{
			mCheckTime ++;

			ExpandoObject data = new ExpandoObject();
			data["time"] = mCheckTime;

			mServer.Request("race.check", data);
		}

		public void Challenge(bool long_distance, int bet, bool currency_eur, string opponent_network_id, string opponent_network_type)
		{
			ChallengeRace(long_distance, bet, currency_eur ? 1 : 0, opponent_network_id, opponent_network_type);
		}

		public void ChallengeFreeRace(bool long_distance, string opponent_network_id, string opponent_network_type)
		{
			ChallengeRace(long_distance, 0, 2, opponent_network_id, opponent_network_type);
		}

		public void ChallengeRace(bool long_distance, int bet, int currency, string opponent_network_id, string opponent_network_type)
		{
			// Unlike StartRace, a challenge neither starts the check timer nor clears
			// mInitialized.
			mDistance = long_distance ? DISTANCE_LONG : DISTANCE_SHORT;

			ExpandoObject data = new ExpandoObject();
			data["raceType"] = long_distance ? 1 : 0;
			data["bet"] = bet;
			data["betCurrency"] = currency; // 1 == EU
			data["networkid"] = opponent_network_id;
			data["networktype"] = opponent_network_type;

			mServer.Request("race.challenge", data);
		}

		public void Accept()
		{
			// mChallengeData is only set by a race.challenged message, so call Accept and Refuse
			// after one has arrived.
			mServer.Request("race.accept", mChallengeData);
		}

		public void Refuse()
		{
			mServer.Request("race.refuse", mChallengeData);
		}

		public void Ready()
		{
			mServer.Request("race.ready");
		}

		public void Report(float racetime, float distance, float speed, float acceleration, int rpm, bool nitro)
		{
			if (mActive) {
				ExpandoObject data = new ExpandoObject ();
				// Time is sent in whole milliseconds. Distance, speed and acceleration are
				// multiplied by 100 and truncated, so distance 12.345 is sent as 1234. The nitro
				// key is present only when nitro is true.
				data ["time"] = Convert.ToUInt32 (racetime * 1000.0f);
				data ["distance"] = (int)(distance * 100.0f);
				data ["speed"] = (int)(speed * 100.0f);
				data ["accel"] = (int)(acceleration * 100.0f);
				data ["rpm"] = rpm;
				if (nitro) {
					data ["nitro"] = true;
				}

				mServer.Request ("race.report", data);
			}
		}

		public void Stop()
		{
			// Polling stops and mActive is cleared locally at once. The remaining state is reset
			// when the race.stop reply arrives.
			if(mCheckTimer != null) mCheckTimer.Stop();
			mServer.Request("race.stop");

			mActive = false;
		}

		public void Finish(ArrayList race_log, float time, float speed, float timeTo100kmh)
		{
			ExpandoObject data = new ExpandoObject();
			data["log"] = race_log;
			data["speed"] = speed;
			// Only the time is converted to milliseconds. Speed and timeTo100kph are sent as
			// unscaled floats, unlike in Report.
			data["timeTo100kph"] = timeTo100kmh;
			data["time"] = Convert.ToUInt32(time * 1000.0f);

			mServer.Request("race.finish", data);
		}

		public void RequestCountActivity()
		{
			mServer.Request("race.getCount");
		}

		public void RequestTracksList()
		{
			mServer.Request("track.get");
		}

		public void StartTrack()
		{
			StartTrack(0);
		}

		public void StartTrack(int id)
		{
			ExpandoObject data = new ExpandoObject();
			// A non-positive id is sent as 0.
			data["trackID"] = id > 0 ? id : 0;

			mServer.Request("track.start", data);
		}

		public void SetBotID(int id)
		{
			ExpandoObject data = new ExpandoObject();
			data["botID"] = id;

			mServer.Request("race.setBotID", data);
		}

		public ExpandoObject CarPlayer
		{
			get { return mCarPlayer; }
		}

		public ExpandoObject CarOpponent
		{
			get { return mCarOpponent; }
		}

		public bool OpponentIsBot
		{
			get { return mOpponentIsBot; }
		}

		public int Distance
		{
			get { return mDistance; }
		}

		public string OpponentUserID
		{
			get { return mOpponentUserID; }
		}

		public string OpponentNetworkID
		{
			get { return mOpponentNetworkID; }
		}

		public ExpandoObject OpponentNetworkInfo
		{
			get { return mOpponentNetworkInfo; }
		}

		public bool Initialized
		{
			get { return mInitialized; }
		}

		public bool Active
		{
			get { return mActive; }
			set { mActive = value; }
		}

		public ArrayList BotLog
		{
			get { return mBotLog; }
			set { mBotLog = value; }
		}
	}
}
