/*
 * Drives a remote human opponent from server race reports. Start subscribes to RaceReport through
 * a queued listener whose events are handled in Update. After the race starts, each report copies
 * the opponent's distance, speed and acceleration into RaceState and derives the rate of change of
 * acceleration. It then extrapolates speed and distance across the gap between the report's
 * timestamp and local race time. InitRace sets up the car's appearance and resets the report
 * history.
 */
using CyroNor.TunerLife;
using System;
using UnityEngine;

namespace CyroNor.TunerLife
{
	[RequireComponent(typeof(RaceCar))]
	public class CarOpponentController : ServerEventQueueMonoBehaviour
	{
		private RaceCar mRaceCar = null;
		private RaceCarParameters mCarParams = null;
		private float mPassedDistance = 0;
		/// <summary>
		/// Acceleration from the previous report; used to compute RaceState.mOpponentAccelAccel.
		/// </summary>
		private float mPrevReportAcceleration = 0;
		/// <summary>
		/// Timestamp of the previous report, in milliseconds like the report's "time".
		/// </summary>
		private float mPrevReportTime = 0;


		// Use this for initialization
		void Start()
		{
			mRaceCar = this.gameObject.GetComponent<RaceCar>();

			mCarParams = new RaceCarParameters();

			if (Global.Server != null)
			{
				// The listener is queued, so OnRaceReport runs from ProcessEventQueue in Update
				// and not at the moment the event is raised.
				Global.Server.RaceReport += CreateQueuedListener(OnRaceReport);
			}
		}

		// Update is called once per frame
		void Update()
		{
			ProcessEventQueue();
		}

		internal void InitRace()
		{
			Debug.Log("[CarOpponentController] InitRace");
			mPassedDistance = 0;

			if (Global.Server != null)
			{
				if (Global.Server.Race.CarOpponent != null)
				{
					mRaceCar.mVinylX = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceOffsetX"]);
					mRaceCar.mVinylY = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceOffsetY"]);
					mRaceCar.mVinylScaleX = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceScaleX"]);
					mRaceCar.mVinylScaleY = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceScaleY"]);

					mRaceCar.Init(Convert.ToInt32(Global.Server.Race.CarOpponent["modelID"]),
									Convert.ToInt32(Global.Server.Race.CarOpponent["colorID"]),
									Convert.ToInt32(Global.Server.Race.CarOpponent["diskID"]),
									Global.Server.Race.OpponentUserID,
									Convert.ToInt32(Global.Server.Race.CarOpponent["vinylID"]));
				}
			}

			// Zeroing these makes the first report of a new race measure its change from time 0
			// and acceleration 0.
			mPrevReportTime = 0;
			mPrevReportAcceleration = 0;
		}

		private void OnRaceReport(DataEventArgs e)
		{
			if (RaceState.mRaceStarted)
			{
				RaceState.mOpponentDistance = Convert.ToSingle(Global.Server.Race.CarOpponent["distance"]);
				RaceState.mOpponentSpeed = Convert.ToSingle(Global.Server.Race.CarOpponent["speed"]);
				RaceState.mOpponentAcceleration = Convert.ToSingle(Global.Server.Race.CarOpponent["acceleration"]);

				float report_time = Convert.ToSingle(e.Data["time"]);
				float dt = (report_time - mPrevReportTime) * 0.001f;

				// Rate of change of acceleration between reports; the first report divides by its
				// own time since the previous time is reset to 0, and equal times give no change.
				RaceState.mOpponentAccelAccel = dt > 0 ? (RaceState.mOpponentAcceleration - mPrevReportAcceleration) / dt : 0;
				mPrevReportTime = report_time;
				mPrevReportAcceleration = RaceState.mOpponentAcceleration;

				if (e.Data.HasMember("time"))
				{
					CompensateReportLag(report_time);
				}
			}
		}

		private void CompensateReportLag(float report_time)
		{
			// Example: a report stamped 4000 ms means 4 s; at local race time 4.3 s the lag is 0.3
			// s, and speed 20 with acceleration 5 becomes 21.5, moving the distance by
			// (20+21.5)*0.3*0.5 = 6.225.
			float report_delay = report_time * 0.001f;
			float race_lag = RaceState.RaceTime;
			// Reports stamped at or after local race time are left as they arrived.
			if (race_lag > report_delay)
			{
				race_lag -= report_delay;
				float prev_speed = RaceState.mOpponentSpeed;
				RaceState.mOpponentSpeed += RaceState.mOpponentAcceleration * race_lag;
				// Extrapolating with negative acceleration cannot make the opponent go backwards.
				if (RaceState.mOpponentSpeed < 0)
				{
					RaceState.mOpponentSpeed = 0;
				}
				// Uses the average of old and new speed over the lag (trapezoid rule).
				RaceState.mOpponentDistance += (prev_speed + RaceState.mOpponentSpeed) * race_lag * 0.5f;
			}
		}

		public bool Initialized
		{
			get
			{
				return mRaceCar != null && mRaceCar.Initialized;
			}
		}
	}
}
