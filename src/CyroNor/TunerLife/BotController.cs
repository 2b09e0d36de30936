/*
 * Replays a recorded bot race log as the opponent car. InitRace loads the opponent's car data and
 * result time, and StartRace resets the simulation and takes the first log record. FixedUpdate
 * applies each record once race time reaches its millisecond timestamp, then steps the
 * RaceCarParameters simulation. mBotLog is consumed from the front with RemoveAt(0), so it must be
 * filled again before each race. CalculateWeightedDistance blends a caller's visual distance with
 * the log points and the bot's total result time, so the drawn opponent moves smoothly and reaches
 * the finish at that result time.
 */
using UnityEngine;
using System;
using System.Collections;

namespace CyroNor.TunerLife
{
	[RequireComponent(typeof(RaceCar))]
	public class BotController : MonoBehaviour
	{
		private RaceCar mRaceCar = null;
		/// <summary>
		/// Stays null until InitRace creates it; Update and FixedUpdate do nothing while it is
		/// null.
		/// </summary>
		internal RaceCarParameters mCarParams = null;
		/// <summary>
		/// Holds ExpandoObject records with "time" in milliseconds, "throttle" and "gear", and
		/// optionally "speed", "distance" and "nitro".
		/// </summary>
		internal ArrayList mBotLog = null;
		/// <summary>
		/// Last applied record that carried a distance; it starts the segment that
		/// CalculateWeightedDistance interpolates over.
		/// </summary>
		private ExpandoObject mCurrentBotLogRecord = null;
		/// <summary>
		/// Record waiting to be applied; null once the log is used up or when the opponent is not a
		/// bot.
		/// </summary>
		private ExpandoObject mNextBotLogRecord = null;
		private float mPassedDistance = 0;
		private float mResultTime = 0;


		// Use this for initialization
		void Start()
		{
			mRaceCar = this.gameObject.GetComponent<RaceCar>();
		}

		internal void InitRace()
		{
			if (Global.Server != null && Global.Server.Race.CarOpponent != null)
			{
				mRaceCar.mVinylX = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceOffsetX"]);
				mRaceCar.mVinylY = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceOffsetY"]);
				mRaceCar.mVinylScaleX = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceScaleX"]);
				mRaceCar.mVinylScaleY = Convert.ToSingle(Global.Server.Race.CarOpponent["vinylRaceScaleY"]);
				mRaceCar.UpdateVinylPosition();
			}

			if (mCarParams == null)
			{
				mCarParams = new RaceCarParameters();
			}
			else
			{
				// Reuses the existing parameters object on later races instead of allocating a new
				// one.
				mCarParams.Reset();
			}

			mCarParams.Precalculate(Global.Server.Race.CarOpponent);

			// resultTime arrives in milliseconds and is kept in seconds, e.g. 12500 becomes 12.5;
			// CalculateWeightedDistance divides race time by it.
			mResultTime = Convert.ToSingle(Global.Server.Race.CarOpponent["resultTime"]) * 0.001f;
		}

		internal void StartRace()
		{
			if (mCarParams != null)
			{
				mCarParams.Reset();
			}

			mCurrentBotLogRecord = null;

			// The first record is only armed here; FixedUpdate applies it when its time comes.
			if (RaceState.mOpponentIsBot && mBotLog != null && mBotLog.Count > 0)
			{
				mNextBotLogRecord = (ExpandoObject)mBotLog[0];
				mBotLog.RemoveAt(0);
			}
			else
			{
				mNextBotLogRecord = null;
			}
		}

		// Update is called once per frame
		void Update()
		{
			if (mCarParams == null)
			{
				return;
			}

			if (RaceState.mRaceStarted)
			{
				float move_distance = mCarParams.Speed * Time.deltaTime;
				mPassedDistance += move_distance;
			}

			if (mRaceCar != null && mRaceCar.Initialized && !RaceState.mRaceFinished)
			{
				mRaceCar.RotateWheels(mCarParams.Speed * Time.deltaTime);
			}
		}

		void FixedUpdate()
		{
			if (RaceState.mRaceStarted && mCarParams != null)
			{
				// At most one record is applied per fixed step, so records that fall due together
				// are applied on consecutive steps.
				if (mNextBotLogRecord != null && RaceState.RaceTime >= Convert.ToSingle(mNextBotLogRecord["time"]) * 0.001f)
				{
					mCarParams.Throttle = Convert.ToBoolean(mNextBotLogRecord["throttle"]);
					mCarParams.Gear = Convert.ToInt32(mNextBotLogRecord["gear"]);

					if (mNextBotLogRecord.HasMember("speed"))
					{
						mCarParams.mSpeed = Convert.ToSingle(mNextBotLogRecord["speed"]);
					}
					// Only records with a distance overwrite the shared opponent distance and
					// speed and become the new interpolation anchor.
					if (mNextBotLogRecord.HasMember("distance"))
					{
						RaceState.mOpponentDistance = Convert.ToSingle(mNextBotLogRecord["distance"]);
						RaceState.mOpponentSpeed = Convert.ToSingle(mNextBotLogRecord["speed"]);

						mCurrentBotLogRecord = mNextBotLogRecord;
					}
					if (mNextBotLogRecord["nitro"] != null)
					{
						// Clearing NitroFull means the bot fires nitro at most once per race, and
						// never in neutral.
						if (mCarParams.NitroFull && RaceState.mRaceStarted && !RaceState.mRaceFinished && !RaceState.mRaceEnded && mCarParams.Gear > 0)
						{
							mCarParams.Nitro = true;
							mCarParams.NitroFull = false;
							mCarParams.NitroUsed = true;
							mCarParams.BeginUseNitro();
						}
					}

					if (mBotLog != null && mBotLog.Count > 0)
					{
						mNextBotLogRecord = (ExpandoObject)mBotLog[0];
						mBotLog.RemoveAt(0);
					}
					else
					{
						mNextBotLogRecord = null;
					}
				}

				// This runs after the record step, so once the opponent reaches the distance limit
				// the throttle is forced off every step, even if a later record turned it on.
				if (RaceState.mOpponentDistance >= RaceState.mDistanceLimit)
				{
					mCarParams.Throttle = false;
				}

				UpdateCarParams(Time.fixedDeltaTime);
			}
		}

		private void UpdateCarParams(float delta_time)
		{
			if (RaceState.mRaceStarted)
			{
				mCarParams.Update(delta_time, RaceState.mStartTime, false);

				// Caps RPM at MaxRPM and flags the limiter; RPM then never drops below MinRPM.
				if (mCarParams.CalculatedRPM > mCarParams.MaxRPM)
				{
					mCarParams.CalculatedRPM = mCarParams.MaxRPM;
					mCarParams.RPMLimiter = true;
				}
				mCarParams.RPM = Math.Max(mCarParams.CalculatedRPM, mCarParams.MinRPM);
			}
		}

		public float CalculateWeightedDistance(float visual_opponent_distance)
		{
			ExpandoObject current_bot_record;
			if (mCurrentBotLogRecord != null && mCurrentBotLogRecord.HasMember("distance"))
			{
				current_bot_record = mCurrentBotLogRecord;
			}
			else
			{
				current_bot_record = new ExpandoObject();
				current_bot_record["time"] = 0;
				current_bot_record["distance"] = 0;
			}

			ExpandoObject next_bot_record;
			if (mNextBotLogRecord != null && mNextBotLogRecord.HasMember("distance"))
			{
				next_bot_record = mNextBotLogRecord;
			}
			else
			{
				// Past the last log point the finish line at the bot's result time serves as the
				// next point; resultTime is in milliseconds here, like the log's times.
				next_bot_record = new ExpandoObject();
				next_bot_record["time"] = Global.Server.Race.CarOpponent["resultTime"];
				next_bot_record["distance"] = RaceState.mDistanceLimit;
			}

			float cur_dist = Convert.ToSingle(current_bot_record["distance"]);
			float next_dist = Convert.ToSingle(next_bot_record["distance"]);
			// Log times are milliseconds and race time is seconds.
			float cur_time = Convert.ToSingle(current_bot_record["time"]) * 0.001f;
			float next_time = Convert.ToSingle(next_bot_record["time"]) * 0.001f;
			float time = RaceState.RaceTime;

			// Визуальная дистанция соперника всегда меняется плавно от одной точки бот-лога к следующей
			if (time >= cur_time && time < next_time && RaceState.mOpponentDistance >= cur_dist && RaceState.mOpponentDistance < next_dist)
			{
				float planned_dist = cur_dist + (next_dist - cur_dist) * ((time - cur_time) / (next_time - cur_time));
				// coef is 1 at both ends of the segment and 0 at its middle. Example: cur_time 2
				// s, next_time 4 s, time 2.5 s gives (0.25*2-1)^2 = 0.25, so the result is 75%
				// caller distance and 25% planned distance; at 3 s it is all caller distance.
				float coef = Mathf.Pow((time - cur_time) / (next_time - cur_time) * 2 - 1, 2);
				visual_opponent_distance = visual_opponent_distance * (1f - coef) + planned_dist * coef;
			}

			// A squared share of elapsed result time pulls toward a constant-pace position.
			// Example: resultTime 10 s at time 5 s gives weight 0.25 toward half the distance
			// limit; at time 10 s it is exactly the limit.
			float result_time_p = time / mResultTime;
			result_time_p *= result_time_p;
			visual_opponent_distance = visual_opponent_distance * (1f - result_time_p) + (time / mResultTime) * RaceState.mDistanceLimit * result_time_p;

			// The returned distance is never below RaceState.mOpponentVisualDistance.
			if (visual_opponent_distance < RaceState.mOpponentVisualDistance)
			{
				visual_opponent_distance = RaceState.mOpponentVisualDistance;
			}


			return visual_opponent_distance;
		}
	}
}
