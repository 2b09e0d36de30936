/*
 * Runs the player's car during a drag race. Update reads the keyboard for throttle, gear shifts
 * and nitro, moves the car and parallax by speed, and refreshes the tachometer, gear and speed
 * labels and shift lamp. FixedUpdate steps the RaceCarParameters simulation: before the start it
 * only revs the engine, and after the start it logs every throttle or gear change and sends
 * periodic reports to the server. A shift requested while the throttle is held is only armed, and
 * the Throttle setter performs it when the throttle is released within GEAR_SWITCH_TIME_THRESHOLD.
 * InitRace must run before StartRace, and FinishRace sends the collected log.
 */
using System;
using System.Collections;
using CyroNor.TunerLife;
using UnityEngine;

namespace CyroNor.TunerLife
{
	[RequireComponent(typeof(RaceCar))]
	public class CarPlayerController : MonoBehaviour
	{
		public AudioSource NitroSound;
		/// <summary>
		/// Tutorial object whose stage the code advances on throttle, gear and RPM events.
		/// </summary>
		public RaceTutorial manual;

		private const float GEAR_SWITCH_TIME_THRESHOLD = 0.1f;      // Максимальное время плавного переключения передачи
		/// <summary>
		/// A shift counts as perfect when RPM is within 150 of the gear's shift point, on either
		/// side; the lamp uses the same width.
		/// </summary>
		private const int PERFECT_SHIFT_RPM_RANGE = 150;            // Диапазон rpm, в котором переключение передачи засчитывается как perfect

		private RaceCar mRaceCar = null;
		private CarEngineSoundController mEngineSound = null;
		private RaceCarParameters mCarParams = null;
		/// <summary>
		/// Count of consecutive perfect up-shifts; a bad shift or hitting the RPM limiter resets
		/// it.
		/// </summary>
		private int mGearShiftCombo = 0;
		private GameObject mGearShiftComboAnimContainer = null;

		private float mPassedDistance = 0;
		/// <summary>
		/// Timestamped records (milliseconds) of throttle, gear and nitro events, created fresh by
		/// StartRace and sent by FinishRace.
		/// </summary>
		private ArrayList mRaceLog = null;
		private bool mLastThrottle = false;
		private int mLastGear = 0;
		/// <summary>
		/// Countdown to the next server report: 0.5 s before the first one, then 0.1 s between
		/// reports.
		/// </summary>
		private float mReportDelay = 0.5f;
		/// <summary>
		/// Ensures a nitro activation is reported to the server only once.
		/// </summary>
		private bool mNitroUsedReported = false;

		// GUI
		private UILabel mGearLabel = null;
		private UILabel mSpeedLabel = null;
		private GameObject mTachometerArrow = null;
		/// <summary>
		/// Index 0 is the lamp's base sprite and stays on; indexes 1 to 7 are the lit states chosen
		/// by UpdateGUIValues.
		/// </summary>
		public GameObject[] mShiftLampSprites = null;
		/// <summary>
		/// Arrow's up direction at start, the reference for measuring how far the needle moves each
		/// frame.
		/// </summary>
		private Vector3 mTachometerArrowUpVector;

		/// <summary>
		/// Time left in which a throttle release will complete a requested up-shift; counted down
		/// in Update.
		/// </summary>
		private float mSmoothGearUpTimeout = 0;
		private float mSmoothGearDownTimeout = 0;


		// Use this for initialization
		void Start()
		{
			GameObject engine_sound_obj = GameObject.Find("EngineSound");
			if (engine_sound_obj != null)
			{
				mEngineSound = engine_sound_obj.GetComponent<CarEngineSoundController>();
			}

			mRaceCar = this.gameObject.GetComponent<RaceCar>();
			if (Global.Server != null && Global.Server.LoggedIn && Global.Server.Pers.Info != null)
			{
				mRaceCar.Init(Convert.ToInt32(Global.Server.Pers.Info["carID"]),
								Convert.ToInt32(Global.Server.Pers.Info["carColorID"]),
								Convert.ToInt32(Global.Server.Pers.Info["carDiskID"]),
								Convert.ToString(Global.Server.Pers.Info["id"]),
								Convert.ToInt32(Global.Server.Pers.Info["carVinylID"]));
			}

			GameObject tachometer_object = GameObject.Find("Tachometer");
			if (tachometer_object != null)
			{
				mGearLabel = tachometer_object.transform.FindChild("GearLabel").GetComponent<UILabel>();
				mSpeedLabel = tachometer_object.transform.FindChild("SpeedLabel").GetComponent<UILabel>();
				mTachometerArrow = tachometer_object.transform.FindChild("Arrow").gameObject;
				mTachometerArrowUpVector = mTachometerArrow.transform.up;

				for(int i = 0; i < mShiftLampSprites.Length; i++)
				{
					// Starts with only the base lamp sprite visible.
					mShiftLampSprites[i].SetActive(i == 0);
				}
			}

			mGearShiftComboAnimContainer = GameObject.Find("ShiftComboText");
		}

		internal void InitRace()
		{
			if (mRaceCar != null)
			{
				if (Global.Server != null && Global.Server.Race != null && Global.Server.Race.CarPlayer != null)
				{
					mRaceCar.mVinylX = Convert.ToSingle(Global.Server.Race.CarPlayer["vinylRaceOffsetX"]);
					mRaceCar.mVinylY = Convert.ToSingle(Global.Server.Race.CarPlayer["vinylRaceOffsetY"]);
					mRaceCar.mVinylScaleX = Convert.ToSingle(Global.Server.Race.CarPlayer["vinylRaceScaleX"]);
					mRaceCar.mVinylScaleY = Convert.ToSingle(Global.Server.Race.CarPlayer["vinylRaceScaleY"]);

					mRaceCar.HideNitroFlame();
					mRaceCar.UpdateVinylPosition();
				}
			}

			if (mCarParams == null)
			{
				mCarParams = new RaceCarParameters();
			}
			mCarParams.Reset();

			mCarParams.Precalculate(Global.Server.Race.CarPlayer);

			if (Global.Server.Race.championship_nitro_disabled)
			{
				mCarParams.NitroFull = false;
			}
			else
			{
				mCarParams.NitroFull = Convert.ToBoolean(Global.Server.Race.CarPlayer["nitro"]);
			}

			bool has_turbo = false;
			// Reset here, so the shift lamp stays hidden unless the car's items include it.
			mShiftLampInstalled = false;
			IList items = (IList)Global.Server.Pers.Info["carItems"];
			if (items != null)
			{
				// Scans the car's items for the turbo and shift-lamp IDs, stopping once both are
				// found.
				foreach (ExpandoObject item in items)
				{
					string item_string_id = (string)item["stringID"];
					if (item_string_id == TURBO_ITEM_STRING_ID)
					{
						has_turbo = true;
						if (mShiftLampInstalled)
						{
							break;
						}
					}
					if (item_string_id == SHIFTLAMP_ITEM_STRING_ID)
					{
						mShiftLampInstalled = true;
						if (has_turbo)
						{
							break;
						}
					}
				}
			}

			if (mEngineSound != null)
			{
				mEngineSound.Turbo = has_turbo;
			}

			mPassedDistance = 0;
		}

		internal void StartRace()
		{
			PassedDistance = 0;
			// Matches a race start in first gear, so only a later change of gear or throttle
			// produces the first log record.
			mLastGear = 1;
			mLastThrottle = false;
			mReportDelay = 0.5f;
			mRaceLog = new ArrayList();
			mNitroUsedReported = false;

			mSmoothGearUpTimeout = 0;
			mSmoothGearDownTimeout = 0;
		}

		internal void FinishRace()
		{
			// Hands the log, final race time, final speed and 0-100 km/h time to the server.
			Global.Server.Race.Finish(mRaceLog, RaceState.RaceTime, CarParams.Speed, CarParams.Reached100kmhTime);
		}

		// Update is called once per frame
		void Update()
		{
			if (mCarParams == null)
			{
				return;
			}

			if (mRaceCar != null && mRaceCar.Initialized)
			{
				if (RaceState.mRaceFinished)
				{
					Throttle = false;
				}
				else
				{
					// Управление клавиатурой
					if (Input.GetKeyDown(KeyCode.Space))
					{
						Throttle = true;
						if (mEngineSound != null)
						{
							mEngineSound.throttle = 1;
						}
					}
					else if (Input.GetKeyUp(KeyCode.Space))
					{
						Throttle = false;
						if (mEngineSound != null)
						{
							mEngineSound.throttle = 0;
						}
					}

					if (Input.GetKeyDown(KeyCode.UpArrow))
					{
						GearUp();
					}
					else if (Input.GetKeyDown(KeyCode.DownArrow))
					{
						GearDown();
					}
					if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.N))
					{
						UseNitro();
					}
				}

				// Distance uses the render frame time, while speed itself changes only in
				// FixedUpdate.
				float move_distance = mCarParams.Speed * Time.deltaTime;
				// The PassedDistance setter also copies the value into RaceState.mDistance.
				PassedDistance += move_distance;

				mRaceCar.RotateWheels(PassedDistance);

				mRaceCar.TiltBody(mCarParams.Speed, mCarParams.Acceleration, mCarParams.Nitro, Time.deltaTime);

				ParallaxBackground.ActiveInstance.ShiftDistance = PassedDistance;
			}

			UpdateGUIValues();

			// Both timeouts only count down; they are read by the Throttle setter on release.
			if (mSmoothGearUpTimeout > 0)
			{
				mSmoothGearUpTimeout -= Time.deltaTime;
			}
			if (mSmoothGearDownTimeout > 0)
			{
				mSmoothGearDownTimeout -= Time.deltaTime;
			}
		}

		void FixedUpdate()
		{
			UpdateCarParams(Time.fixedDeltaTime);

			if (mEngineSound != null && mCarParams != null)
			{
				mEngineSound.RPM = mCarParams.RPM;
			}

			// КОСТЫЛЬ
			if (manual != null)
			{
				// Moves the tutorial from stage 1 to 2 once RPM passes 5800 after the start.
				if (RaceState.mRaceStarted && manual.stage == 1 && mCarParams.RPM > 5800)
				{
					manual.stage = 2;
				}
			}
		}

		public bool UseNitro()
		{
			// Nitro needs a full tank, a running unfinished race and a gear engaged; a false
			// return tells NitroButton not to animate.
			if (mCarParams.NitroFull && RaceState.mRaceStarted && !RaceState.mRaceFinished && mCarParams.Gear > 0)
			{
				mCarParams.BeginUseNitro();

				ExpandoObject nitro_data = new ExpandoObject();
				nitro_data["time"] = Convert.ToUInt32(RaceState.RaceTime * 1000);
				nitro_data["throttle"] = mCarParams.Throttle;
				nitro_data["gear"] = mCarParams.Gear;
				nitro_data["rpm"] = mCarParams.RPM;
				nitro_data["nitro"] = true;
				mRaceLog.Add(nitro_data);

				mRaceCar.ShowNitroFlame();
				if ((NitroSound != null)) if(MainApp.sound) NitroSound.Play();
				return true;
			}
			else
			{
				return false;
			}
		}

		private void UpdateCarParams(float delta_time)
		{
			if (mCarParams == null)
			{
				return;
			}

			if (RaceState.mRaceStarted)
			{
				mCarParams.Update(delta_time, RaceState.mStartTime, false);
				if (mCarParams.CalculatedRPM > mCarParams.MaxRPM)
				{
					mCarParams.CalculatedRPM = mCarParams.MaxRPM;
					mCarParams.RPMLimiter = true;

					mGearShiftCombo = 0;
				}
				mCarParams.RPM = Math.Max(mCarParams.CalculatedRPM, mCarParams.MinRPM);
			}
			else
			{
				// До начала гонки

				// "Перегазовка", цель - добиться моментального срабатывания выхлопных клапанов, начало закачки турбины,
				//  и начала работы механизма впуска нитро.
				if (mCarParams.Throttle)
				{
					if (mCarParams.RPMLimiter)
					{
						mCarParams.CalculatedRPM = mCarParams.RPM - 300;
						mCarParams.RPMLimiter = false;
					}
					else
					{
						mCarParams.CalculatedRPM = mCarParams.RPM + 250;
					}
				}
				else
				{
					mCarParams.CalculatedRPM = mCarParams.RPM - 150;
				}

				if (mCarParams.CalculatedRPM > mCarParams.MaxRPM)
				{
					mCarParams.CalculatedRPM = mCarParams.MaxRPM;
					mCarParams.RPMLimiter = true;

					mGearShiftCombo = 0;
				}

				mCarParams.RPM = Mathf.Max(mCarParams.CalculatedRPM, mCarParams.MinRPM);
			}

			if (RaceState.mRaceStarted && !RaceState.mRaceFinished && !RaceState.mRaceEnded)
			{
				// Logs only when throttle or gear differs from the last logged values, with time,
				// speed and distance.
				if (mCarParams.Throttle != mLastThrottle || mCarParams.Gear != mLastGear)
				{
					ExpandoObject change_data = new ExpandoObject();
					change_data["time"] = Convert.ToUInt32(RaceState.RaceTime * 1000);
					change_data["speed"] = CarParams.Speed;
					change_data["distance"] = mPassedDistance;
					change_data["throttle"] = mCarParams.Throttle;
					change_data["gear"] = mCarParams.Gear;
					change_data["rpm"] = mCarParams.RPM;
					mRaceLog.Add(change_data);

					mLastThrottle = mCarParams.Throttle;
					mLastGear = mCarParams.Gear;
				}

				mReportDelay -= Time.fixedDeltaTime;
				if (mReportDelay <= 0)
				{
					bool use_nitro = mCarParams.NitroUsed && !mNitroUsedReported;
					if (use_nitro)
					{
						mNitroUsedReported = true;
					}

					// Against a bot the server gets a report only for the first nitro use; against
					// a human it gets every report.
					if (!RaceState.mOpponentIsBot || use_nitro)
					{
						Global.Server.Race.Report(RaceState.RaceTime, mPassedDistance, mCarParams.Speed, mCarParams.Acceleration, mCarParams.RPM, use_nitro);
					}
					mReportDelay = 0.1f;
				}
			}
		}

		private void UpdateGUIValues()
		{
			if (mCarParams == null || mCarParams.ShiftRPMs == null)
			{
				return;
			}

			if (mGearLabel != null)
			{
				// Gear 0 is shown as N for neutral.
				mGearLabel.text = (mCarParams.Gear > 0) ? mCarParams.Gear.ToString() : "N";
			}

			if (mSpeedLabel != null)
			{
				// Treats Speed as metres per second; 3.6 converts it to km/h.
				float speed_kmh = mCarParams.Speed * 3.6f;
				mSpeedLabel.text = Mathf.Round(speed_kmh).ToString();
			}

			if (mTachometerArrow != null)
			{
				// Maps 0 RPM to 150 degrees and 10000 RPM to -150 degrees, so 5000 RPM points
				// straight up.
				float angle = 150.0f + (-300.0f) * mCarParams.RPM / 10000.0f;
				float prev_angle = Vector3.Angle(mTachometerArrowUpVector, mTachometerArrow.transform.up);
				mTachometerArrow.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
				float angle_delta = Vector3.Angle(mTachometerArrowUpVector, mTachometerArrow.transform.up) - prev_angle;
				// If the needle would jump more than 2 degrees in one frame, it moves only halfway
				// there.
				if (Mathf.Abs(angle_delta) > 2)
				{
					angle -= angle_delta * 0.5f;
				}
				mTachometerArrow.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
			}

			if (mShiftLampSprites != null && mShiftLampInstalled)
			{
				// In neutral the lamp uses the last entry, otherwise the gear's own shift point
				// (index Gear - 1), the one GearUp checks when shifting out of this gear.
				int cur_gear = (mCarParams.Gear > 0) ? mCarParams.Gear - 1 : mCarParams.NumGears - 1;
				int cur_gear_shift_rpm = mCarParams.ShiftRPMs[cur_gear];
				// The lamp starts at the shift point minus the larger of the gap to MaxRPM and
				// 3000, and never below 1000. Example: shift 6500 and MaxRPM 7000 give 3500, and
				// the perfect point is 6350.
				int lamp_rpm_range = (int)Mathf.Max(1000, cur_gear_shift_rpm - Mathf.Max((mCarParams.MaxRPM - cur_gear_shift_rpm), MIN_SHIFTLAMP_RPM_OFFSET));
				int perfect_shift_rpm = cur_gear_shift_rpm - PERFECT_SHIFT_RPM_RANGE;
				if (mCarParams.RPM > lamp_rpm_range && mCarParams.RPM < perfect_shift_rpm)
				{
					// Maps the range below the perfect window onto states 1 to 4. Example with
					// 3500 and 6350: RPM 4925 gives 4*1425/2850 = 2.
					SetShiftLampState((uint)Mathf.Ceil(4 * (mCarParams.RPM - lamp_rpm_range) / (perfect_shift_rpm - lamp_rpm_range)));
				}
				else if (mCarParams.RPM >= perfect_shift_rpm && mCarParams.RPM <= cur_gear_shift_rpm)
				{
					// At exactly the shift RPM this branch wins, so state 5 covers the whole lower
					// perfect half.
					SetShiftLampState(5);
				}
				else if (mCarParams.RPM >= cur_gear_shift_rpm && mCarParams.RPM <= cur_gear_shift_rpm + PERFECT_SHIFT_RPM_RANGE)
				{
					SetShiftLampState(6);
				}
				else if (mCarParams.RPM > cur_gear_shift_rpm + PERFECT_SHIFT_RPM_RANGE)
				{
					SetShiftLampState(7);
				}
				else
				{
					SetShiftLampState(0);
				}
			}
		}

		private void SetShiftLampState(uint index)
		{
			if (mShiftLampSprites != null)
			{
				// Starts at 1 so the base sprite is untouched; index 0 turns every lit sprite off.
				for (int i = 1; i < mShiftLampSprites.Length; i++)
				{
					GameObject sprite = mShiftLampSprites[i];
					if (sprite != null)
					{
						sprite.SetActive(i == index);
					}
				}
			}
		}

		private void ShowGearShiftComboAnim(string state)
		{
			// Combo text plays only during an active race; the child named state has all its
			// tweeners restarted from the beginning.
			if (mGearShiftComboAnimContainer != null && RaceState.mRaceStarted && !RaceState.mRaceFinished && !RaceState.mRaceEnded)
			{
				GameObject go = mGearShiftComboAnimContainer.transform.FindChild(state).gameObject;
				if (go != null)
				{
					UITweener[] tweeners = go.GetComponentsInChildren<UITweener>();
					if (tweeners != null)
					{
						foreach (UITweener tweener in tweeners)
						{
							tweener.enabled = true;
							tweener.ResetToBeginning();
							tweener.Play(true);
						}
					}
				}
			}
		}


		public void GearUp()
		{
			if (mCarParams != null)
			{
				// With throttle held the shift is only armed; the Throttle setter performs it if
				// the throttle is released before the timeout ends.
				if (mCarParams.Throttle)
				{
					mSmoothGearUpTimeout = GEAR_SWITCH_TIME_THRESHOLD;
					return;
				}
				else
				{
					mSmoothGearUpTimeout = 0;
					// Before the start, the only shift allowed is out of neutral into first.
					if (RaceState.mRaceStarted || mCarParams.Gear < 1)
					{
						mCarParams.Gear++;
						if (mCarParams.Gear > 1)
						{
							// After the increment, Gear - 2 is the gear just left, whose shift
							// point judges the shift. Example: 2nd to 3rd uses ShiftRPMs[1].
							int shift_rpm = mCarParams.ShiftRPMs[mCarParams.Gear - 2];
							if (mCarParams.RPM >= shift_rpm - PERFECT_SHIFT_RPM_RANGE && mCarParams.RPM <= shift_rpm + PERFECT_SHIFT_RPM_RANGE)
							{
								mGearShiftCombo++;
								ShowGearShiftComboAnim("Perfect" + mGearShiftCombo.ToString());
							}
							else
							{
								mGearShiftCombo = 0;
								ShowGearShiftComboAnim("Bad");
							}

							// UpdateCarParams separately logs the gear change with speed and
							// distance on its next step.
							ExpandoObject gear_up_data = new ExpandoObject();
							gear_up_data["time"] = Convert.ToUInt32(RaceState.RaceTime * 1000);
							gear_up_data["throttle"] = mCarParams.Throttle;
							gear_up_data["gear"] = mCarParams.Gear;
							gear_up_data["rpm"] = mCarParams.RPM;
							mRaceLog.Add(gear_up_data);

							if (mEngineSound != null)
							{
								mEngineSound.shiftTriggered = true;
								mEngineSound.turboTriggered = true;
							}
						}
					}
				}
			}

			// КОСТЫЛЬ
			if (manual != null)
			{
				// Tutorial: an up-shift moves stage 3 back to stage 1.
				if (manual.stage == 3)
				{
					manual.stage = 1;
				}
			}
		}

		public void GearDown()
		{
			if (mCarParams != null)
			{
				if (mCarParams.Throttle)
				{
					// Same arming as GearUp: the down-shift happens when the throttle is released
					// in time.
					mSmoothGearDownTimeout = GEAR_SWITCH_TIME_THRESHOLD;
				}
				else
				{
					mSmoothGearDownTimeout = 0;
					mCarParams.Gear--;
					if (mEngineSound != null)
					{
						mEngineSound.shiftTriggered = true;
					}
				}
			}
		}

		public bool Initialized
		{
			get
			{
				return mRaceCar != null && mRaceCar.Initialized;
			}
		}

		public float PassedDistance
		{
			get
			{
				return mPassedDistance;
			}
			set
			{
				mPassedDistance = value;
				RaceState.mDistance = value;
			}
		}

		public bool Throttle
		{
			get
			{
				return mCarParams.Throttle;
			}
			internal set
			{
				if (mCarParams != null)
				{
					bool prev_value = mCarParams.Throttle;
					mCarParams.Throttle = value;

					// On release, a pending up-shift takes priority over a pending down-shift.
					if (prev_value && !value)
					{
						if (mSmoothGearUpTimeout > 0)
						{
							GearUp();
						}
						else if (mSmoothGearDownTimeout > 0)
						{
							GearDown();
						}
					}
				}

				// КОСТЫЛЬ
				if (manual != null)
				{
					// Tutorial: pressing throttle moves stage 3 to 2, and releasing it moves stage
					// 2 to 3.
					if (value && manual.stage == 3)
					{
						manual.stage = 2;
					}
					else if (!value && manual.stage == 2)
					{
						manual.stage = 3;
					}
				}
			}
		}

		public int Gear
		{
			get
			{
				return mCarParams.Gear;
			}
		}

		public float Speed
		{
			get
			{
				return mCarParams.Speed;
			}
		}

		public double Reached100kmhTime
		{
			get
			{
				return mCarParams.Reached100kmhTime;
			}
		}

		public RaceCarParameters CarParams
		{
			get
			{
				return mCarParams;
			}
		}


		/// <summary>
		/// Item IDs matched against the car's "carItems" list in InitRace.
		/// </summary>
		private const string TURBO_ITEM_STRING_ID = "engine1";
		private const string SHIFTLAMP_ITEM_STRING_ID = "exclusive12";
		/// <summary>
		/// Starts true but InitRace recomputes it from the car's items.
		/// </summary>
		internal bool mShiftLampInstalled = true;
		/// <summary>
		/// Smallest gap below the shift point at which the shift lamp starts lighting.
		/// </summary>
		private const int MIN_SHIFTLAMP_RPM_OFFSET = 3000;
	}
}
