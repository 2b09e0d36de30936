/*
 * Runs a two-car race scene, from the server handshake through the results window. Start
 * subscribes server race events through CreateQueuedListener and calls Init, which asks the server
 * to accept, challenge or start a race. Update drains that queue at the top of each frame and then
 * reads the static RaceState flags to pick the phase. In order, the phases are: send Ready once
 * both cars report Initialized, the roll-in, the countdown, the race itself, the player's finish,
 * and results or a staged overtake once the server's finish data arrives. Each race frame
 * integrates the opponent's acceleration into speed and distance and turns the distance gap into
 * the opponent sprite's x position. RaceState, Global and Global.Server.Race hold the state shared
 * with other classes, and quitting resets RaceState before loading the Main scene.
 */
using CyroNor;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Analytics;
using CyroNor.Social;
using CyroNor.Utils;
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class RaceScript : ServerEventQueueMonoBehaviour
	{
		
		/// <summary>
		/// Speed floor used while staging the finish overtake, so that a slow or stopped car still
		/// passes the other one.
		/// </summary>
		private const float MIN_OVERTAKE_SPEED = 10;
		/// <summary>
		/// Used in two ways: the human opponent's visual distance closes 30% of its lag behind the
		/// real distance each frame, and it scales the metres-to-pixels factor for the opponent
		/// sprite (300 * 0.3 = 90 px per metre at scale 1).
		/// </summary>
		private const float OPPONENT_SPRITE_SHOOTH_COEF = 0.3f;

		/// <summary>
		/// Seconds the cars take to roll in to their start positions before the countdown begins.
		/// </summary>
		private const float PRESTART_DURATION = 2;
		/// <summary>
		/// Seconds from the start of the countdown animation until StartRace runs.
		/// </summary>
		private const float PRESTART_COUNTDOWN_DURATION = 2.5f;
		/// <summary>
		/// When the human opponent is estimated to finish within this many seconds of the player,
		/// FinishRace skips the preliminary results.
		/// </summary>
		private const float FINISH_OPPONENT_WAIT_PERIOD = 0.6f;
		
		
		public AudioSource countdownSound;
		public GameObject car_player_go;
		public GameObject car_opponent_go;
		public RaceTutorial manual;

		/// <summary>
		/// Ratio of the opponent's sprite scale to the player's. It multiplies the pixel offset, so
		/// a distance gap moves a differently scaled sprite by a matching amount. For example,
		/// scales 0.8 and 1.0 give 0.8.
		/// </summary>
		private float mOpponentSpriteScaleCoef;
		
		/// <summary>
		/// Time.time when the roll-in began. Update eases the cars in from this value until
		/// PRESTART_DURATION has passed.
		/// </summary>
		private float mPrestartBeginTime;
		private bool mPrestaring;
		
		/// <summary>
		/// True only while the countdown runs. It is set by ToggleCountdownAnim and cleared by
		/// Update just before StartRace.
		/// </summary>
		private bool mPrestartCountdown;
		private float mPrestartCountdownTimeLeft;
		private GameObject mCountdownAnimationContainer;
		
		private CarPlayerController mCarPlayer;
		private CarOpponentController mCarOpponent;
		
		/// <summary>
		/// Scene positions captured in Start. The roll-in offsets and the opponent's gap-based x
		/// are measured from these.
		/// </summary>
		private Vector3 mCarPlayerStartPosition;
		private Vector3 mCarOpponentStartPosition;

		public GameObject mWaitScreen;
		public GameObject mEngineSound;
		public ResultWindow mResultWindow;
		
		public GameObject top_panel;	// прогрессбар прогресса гонки
		/// <summary>
		/// Set when the server's winner disagrees with the on-screen order. The results then wait
		/// until Update sees the trailing car pull far enough ahead.
		/// </summary>
		private bool mWaitForFakeOvertake;
		
		private bool mRestarting;
		private bool mGivingUp;

		/// <summary>
		/// Finish payload from the server, read by the keys "isWinner" and "enginePower". It is
		/// null until OnRaceFinished and is cleared again by InitRace.
		/// </summary>
		private ExpandoObject mFinishData;

		private BotController mBotController;
		
		/// <summary>
		/// Makes Init run only once per race. RestartRace and QuitRace clear it.
		/// </summary>
		private bool mInitialized;
		
		private GameObject mPlayerDistanceMarker;
		private GameObject mOpponentDistanceMarker;
		/// <summary>
		/// The progress bar spans from the blue marker's initial x to the red marker's initial x,
		/// so the scene must place the markers at those two ends.
		/// </summary>
		private float mDistanceMarkerStartX;
		private float mDistanceMarkerFinishX;
		
		private GameObject mNitroButton;




		void Start()
		{
			// Controllers and start positions are cached only when both car objects are assigned.
			// Later code dereferences mCarPlayer and mCarOpponent in several places without
			// checking them.
			if (car_player_go != null && car_opponent_go != null)
			{
				mCarPlayer = car_player_go.GetComponent<CarPlayerController>();
				mCarOpponent = car_opponent_go.GetComponent<CarOpponentController>();
				
				mBotController = car_opponent_go.GetComponent<BotController>();

				mCarPlayerStartPosition = car_player_go.transform.localPosition;
				mCarOpponentStartPosition = car_opponent_go.transform.localPosition;

				mOpponentSpriteScaleCoef = car_opponent_go.transform.localScale.x / car_player_go.transform.localScale.x;
			}

			// SetActive(true) alone does not show the wait screen if an ancestor is inactive. The
			// loop walks up the parents and activates each one until the wait screen is active in
			// the hierarchy.
			if (mWaitScreen != null && mWaitScreen.activeInHierarchy == false)
			{
				mWaitScreen.SetActive(true);
				GameObject go = mWaitScreen;
				while (go.activeInHierarchy == false)
				{
					go = go.transform.parent.gameObject;
					go.SetActive(true);
				}
			}

			if (mEngineSound != null)
			{
				mEngineSound.SetActive(false);
			}

			if (mResultWindow != null)
			{
				mResultWindow.Hide();
			}

			if (top_panel != null)
			{
				mPlayerDistanceMarker = top_panel.transform.FindChild("Blue").gameObject;
				mOpponentDistanceMarker = top_panel.transform.FindChild("Red").gameObject;
				
				mDistanceMarkerStartX = mPlayerDistanceMarker.transform.localPosition.x;
				mDistanceMarkerFinishX = mOpponentDistanceMarker.transform.localPosition.x;
			}
			
			// StartText holds the countdown tweens. Without it ToggleCountdownAnim changes
			// nothing, including mPrestartCountdown.
			mCountdownAnimationContainer = GameObject.Find("StartText");
			
			// The handlers are registered through CreateQueuedListener, and the queue is drained
			// by ProcessEventQueue in Update. Three different failure events share
			// OnRaceInitFailed.
			if (Global.Server != null)
			{
				Global.Server.RaceInitialized += CreateQueuedListener(OnRaceInitialized);
				Global.Server.RaceInPool += CreateQueuedListener(OnRaceInPool);
				Global.Server.RaceInitFailed += CreateQueuedListener(OnRaceInitFailed);
				Global.Server.RaceChallengeRefused += CreateQueuedListener(OnRaceInitFailed);
				Global.Server.RaceNotEnoughReputation += CreateQueuedListener(OnRaceInitFailed);
				Global.Server.RaceStarted += CreateQueuedListener(OnRaceReady);
				Global.Server.RaceBroken += CreateQueuedListener(OnRaceBroken);
				Global.Server.RaceCanceled += CreateQueuedListener(OnRaceCanceled);
				Global.Server.RaceFinished += CreateQueuedListener(OnRaceFinished);
				Global.Server.RaceOpponentFinished += CreateQueuedListener(OnRaceOpponentFinished);
				Global.Server.RaceTrackRewarded += CreateQueuedListener(OnResultTrackRewarded);
				Global.Server.RaceTrackKingRewarded += CreateQueuedListener(OnResultTrackIsKing);

				// The race is requested only when a server object exists.
				Init();
			}
			
			NGUIUtil.SetLabelText("BtnGiveUpLabel", LocaleManager.GetString("RACE_BTN_GIVE_UP"));
			
			AdjustRaceScale();
		}
		
		/// <summary>
		/// Масштабирование сцены под узкий экран
		/// </summary>
		private void AdjustRaceScale()
		{
			// width of screen, where bottom buttons start overlaping each other
			int WARNING_WIDTH = 768;
			
			if (Screen.width < WARNING_WIDTH)
			{
				// Shrinks the whole scene in proportion below 768 px wide. For example, a 640 px
				// wide screen gives 640 / 768 ≈ 0.833 on x and y, while z stays 1.
				float scale_coef = (float)Screen.width / WARNING_WIDTH;
				this.transform.localScale = new Vector3(scale_coef, scale_coef, 1);
			}
		}

		private void Update()
		{
			// Queued server events are handled first, so flags their handlers set in RaceState
			// take effect in this same frame.
			ProcessEventQueue();

			if (RaceState.mRaceInitialized)
			{
				if (RaceState.mRaceReady)
				{
					if (RaceState.mRaceStarted && mCarPlayer != null)
					{
						// Проверка на финиш игрока
						if (!RaceState.mRaceFinished && mCarPlayer.PassedDistance > RaceState.mDistanceLimit)
						{
							FinishRace();
						}
						
						// записываем в RaceState характеристики бота (уже проинициализированные в InitRace)
						// если бот закончил гонку, перезаписываем ему параметры
						if (RaceState.mOpponentIsBot && mBotController != null && mBotController.mCarParams != null)
						{
							RaceState.mOpponentSpeed = mBotController.mCarParams.Speed;
							RaceState.mOpponentAcceleration = RaceState.mRaceFinished ? -2 : mBotController.mCarParams.Acceleration;
						}

						// Дистанция и положение машины игрока
						RaceState.mDistance = mCarPlayer.PassedDistance;

						// Расчитываем состояние соперника
						if (RaceState.mOpponentAccelAccel < 0)
						{
							RaceState.mOpponentAcceleration = Mathf.Max(RaceState.mOpponentAcceleration + RaceState.mOpponentAccelAccel * Time.deltaTime, RaceState.mOpponentAcceleration * 0.7f);
						}
						else
						{
							RaceState.mOpponentAcceleration = RaceState.mOpponentAcceleration + RaceState.mOpponentAccelAccel * Time.deltaTime;
						}
						
						// Speed is integrated from acceleration and clamped at zero, so the
						// opponent never drives backwards.
						RaceState.mOpponentSpeed += RaceState.mOpponentAcceleration * Time.deltaTime;	// считаем их текущую скорость
						if (RaceState.mOpponentSpeed < 0)
						{
							RaceState.mOpponentSpeed = 0;
						}

						// Если закончили дистанцию, а соперник отстает, прибавляем скорость
						if (mFinishData != null && mFinishData["isWinner"] == null)
						{
							if (mCarOpponent.gameObject.transform.localPosition.x < mCarPlayer.gameObject.transform.localPosition.x + 500)
							{
								RaceState.mOpponentSpeed = Math.Max(RaceState.mOpponentSpeed, MIN_OVERTAKE_SPEED);
							}
						}

						//определяем дистанцию соперника (в метрах)
						RaceState.mOpponentDistance += RaceState.mOpponentSpeed * Time.deltaTime;
						
						// Visual distance drives the sprite and may lag the real distance. A bot's
						// controller weights it, while a human opponent's lag shrinks by 30% each
						// frame. For example, a real distance of 100 and a candidate of 90 give
						// 93.
						float new_opponent_distance = RaceState.mOpponentVisualDistance + RaceState.mOpponentSpeed * Time.deltaTime;
						if (RaceState.mOpponentIsBot)
						{
							new_opponent_distance = mBotController.CalculateWeightedDistance(new_opponent_distance);
						}
						else
						{
							float diff = RaceState.mOpponentDistance - new_opponent_distance;
							if (diff > 0)
							{
								new_opponent_distance += diff * OPPONENT_SPRITE_SHOOTH_COEF;
							}
						}
						RaceState.mOpponentVisualDistance = new_opponent_distance;

						// Определяем положение машины соперника
						if (RaceState.mOpponentIsBot)
						{
							// For a bot the weighted visual distance also becomes the real
							// distance, so the finish estimate and the sprite agree.
							RaceState.mOpponentDistance = RaceState.mOpponentVisualDistance;
						}
						
						if (mCarPlayer != null && mCarOpponent != null)
						{
							// The gap position is applied only once somebody is moving and has
							// left the line, so the roll-in positions are not overwritten before
							// the start.
							if (mCarPlayer.CarParams.mSpeed > 0 || RaceState.mOpponentSpeed > 0)
							{
								if (RaceState.mDistance > 0 || RaceState.mOpponentVisualDistance > 0)
								{
									// The sprite moves 90 px per metre of gap, times the scale
									// ratio. For example, the opponent 2 m ahead at ratio 1 sits
									// 180 px right of its start x.
									float x = mCarOpponentStartPosition.x + (RaceState.mOpponentVisualDistance - RaceState.mDistance) * 300 * OPPONENT_SPRITE_SHOOTH_COEF * mOpponentSpriteScaleCoef;
									Vector3 position = mCarOpponent.gameObject.transform.localPosition;
									position.x = x;
									mCarOpponent.gameObject.transform.localPosition = position;

									mCarOpponent.gameObject.GetComponent<RaceCar>().RotateWheels(RaceState.mOpponentVisualDistance);

									// The staged overtake ends when a winning player is 200 px
									// ahead, or when the opponent is 500 px ahead and "isWinner"
									// is missing or false. Clearing the flag makes the results
									// show only once.
									if (mWaitForFakeOvertake && mFinishData != null)
									{
										if ((Convert.ToBoolean(mFinishData["isWinner"]) && mCarPlayer.gameObject.transform.localPosition.x > mCarOpponent.gameObject.transform.localPosition.x + 200)
												|| (mFinishData["isWinner"] == null || !(bool)mFinishData["isWinner"]) && mCarOpponent.gameObject.transform.localPosition.x > mCarPlayer.gameObject.transform.localPosition.x + 500)
										{
											mWaitForFakeOvertake = false;
											ShowResults(mFinishData);
										}
									}
								}
							}
						}
					}

					// Roll-in uses a sine ease-out from 800 px (player) and 400 px (opponent)
					// behind the start positions. For example, at 1 s koef is 0.5 and k ≈ 0.707,
					// so the player is about 234 px short of its start.
					if (mPrestaring)
					{
						float time = Time.time - mPrestartBeginTime;
						if (time < PRESTART_DURATION)
						{
							float koef = time / PRESTART_DURATION;
							float k = Mathf.Sin(Mathf.PI / 2 * koef);
							// player
							Vector3 position = mCarPlayer.transform.localPosition;
							position.x = mCarPlayerStartPosition.x - 800 + 800 * k;
							mCarPlayer.gameObject.transform.localPosition = position;
							// opponent
							position = mCarOpponent.transform.localPosition;
							position.x = mCarOpponentStartPosition.x - 400 + 400 * k;
							mCarOpponent.gameObject.transform.localPosition = position;
							
							// The remaining offset is turned back into metres, and the opponent's
							// is also divided by the damping factor. The wheels are driven with
							// the negated value, so they turn forward as the offset shrinks.
							float distance_total = (mCarPlayerStartPosition.x - mCarPlayer.transform.localPosition.x) / 300;
							float opponent_distance_total = (mCarOpponentStartPosition.x - mCarOpponent.transform.localPosition.x) / 300 / OPPONENT_SPRITE_SHOOTH_COEF;
							mCarPlayer.gameObject.GetComponent<RaceCar>().RotateWheels(-distance_total * 1.5f);
							mCarOpponent.gameObject.GetComponent<RaceCar>().RotateWheels(-opponent_distance_total * 1.5f);
						}
						else
						{
							OnPrestartFinished();
						}
					}
					else if (mPrestartCountdown)
					{
						// The countdown is timed with frame deltas. The mPrestartCountdown guard
						// means StartRace fires only once.
						mPrestartCountdownTimeLeft -= Time.deltaTime;
						if (mPrestartCountdownTimeLeft <= 0)
						{
							mPrestartCountdown = false;
							StartRace();
						}
					}
					
					// The progress markers update every ready frame, including during the roll-in
					// and the countdown.
					UpdateGUIValues();
				}
				else if (mWaitScreen != null && mWaitScreen.activeSelf && mCarPlayer != null && mCarPlayer.Initialized && mCarOpponent != null && mCarOpponent.Initialized)
				{
					Debug.Log("[RaceScript] cars initialized, sending race ready");

					RaceState.mRaceReady = true;
					Global.Server.Race.Ready();
				}
			}
		}
		
		private void UpdateGUIValues()
		{
			// A zero limit, as before StartRace sets it from the server, would divide by zero, so
			// the markers stay put until then.
			if (RaceState.mDistanceLimit > 0)
			{
				Vector3 position;

				if (mPlayerDistanceMarker != null)
				{
					position = mPlayerDistanceMarker.transform.localPosition;
					// The marker moves linearly and clamps at the finish. For example, a limit of
					// 400, distance 100, start x 0 and finish x 200 give x = 50.
					position.x = mDistanceMarkerStartX + (mDistanceMarkerFinishX - mDistanceMarkerStartX) * Mathf.Min(RaceState.mDistanceLimit, RaceState.mDistance) / RaceState.mDistanceLimit;
					mPlayerDistanceMarker.transform.localPosition = position;
				}

				if (mOpponentDistanceMarker != null)
				{
					position = mOpponentDistanceMarker.transform.localPosition;
					float target_x = mDistanceMarkerStartX + (mDistanceMarkerFinishX - mDistanceMarkerStartX) * Mathf.Min(RaceState.mDistanceLimit, RaceState.mOpponentVisualDistance) / RaceState.mDistanceLimit;
					// Once the opponent has covered more than 1 m, its marker never moves
					// backwards when the visual distance dips. At or below 1 m it snaps to the
					// target, which resets it at the start.
					position.x = RaceState.mOpponentVisualDistance > 1 ? Mathf.Max(position.x, target_x) : target_x;
					mOpponentDistanceMarker.transform.localPosition = position;
				}
			}
		}

		private void PrestartRace()
		{
			mCarPlayer.CarParams.Reset();
			
			if (mPlayerDistanceMarker != null)
			{
				Vector3 position = mPlayerDistanceMarker.transform.localPosition;
				position.x = mDistanceMarkerStartX;
				mPlayerDistanceMarker.transform.localPosition = position;
			}

			if (mOpponentDistanceMarker != null)
			{
				Vector3 position = mOpponentDistanceMarker.transform.localPosition;
				position.x = mDistanceMarkerStartX;
				mOpponentDistanceMarker.transform.localPosition = position;
			}

			// The cars are placed at their fully offset positions here, so the first roll-in frame
			// in Update starts from the same spot.
			mPrestaring = true;
			mPrestartBeginTime = Time.time;
			
			Vector3 carPos = mCarPlayer.gameObject.transform.localPosition;
			carPos.x = mCarPlayerStartPosition.x - 800;
			mCarPlayer.gameObject.transform.localPosition = carPos;

			carPos = mCarOpponent.gameObject.transform.localPosition;
			carPos.x = mCarOpponentStartPosition.x - 400;
			mCarOpponent.gameObject.transform.localPosition = carPos;
		}

		private void OnPrestartFinished()
		{
			mPrestaring = false;
			
			// mRaceEnded is set to false before the countdown starts.
			RaceState.mRaceEnded = false;	// скрываем информеры, если их ещё не скрыли

			ToggleCountdownAnim(true);
		}


		/// <summary>
		/// When play is false this also stops the countdown timer, so a pending StartRace does not
		/// fire after results are shown.
		/// </summary>
		private void ToggleCountdownAnim(bool play)
		{
			if (mCountdownAnimationContainer != null)
			{
				mCountdownAnimationContainer.SetActive(play);
				
				mPrestartCountdown = play;
				if (play)
				{
					mPrestartCountdownTimeLeft = PRESTART_COUNTDOWN_DURATION;

					// Every tweener under every child is re-enabled and rewound, so the countdown
					// animation replays from the beginning on each race.
					for (int i = 0; i < mCountdownAnimationContainer.transform.childCount; i++)
					{
						UITweener[] tweeners = mCountdownAnimationContainer.transform.GetChild(i).GetComponentsInChildren<UITweener>();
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

					PlayCountdownSound();
				}
			}
		}

		public void PlayCountdownSound()
		{
			// The countdown sound plays only when a source is assigned and MainApp.sound is on.
			if (countdownSound != null && MainApp.sound)
			{
				countdownSound.Play();
			}
		}
		
		private void StartRace()
		{
			// Clears all distance and speed state and takes the distance limit from the server at
			// the moment of the start. FinishRace compares against that limit.
			RaceState.mStartTime = Time.time;
			
			RaceState.mDistanceLimit = Global.Server.Race.Distance;

			RaceState.mRaceStarted = true;
			RaceState.mRaceFinished = false;
			RaceState.mRaceEnded = false;
			RaceState.mRaceFullyEnded = false;

			RaceState.mDistance = 0;
			RaceState.mOpponentDistance = 0;
			RaceState.mOpponentVisualDistance = 0;

			RaceState.mOpponentSpeed = 0;
			RaceState.mOpponentAcceleration = 0;

			mCarPlayer.StartRace();
			if (RaceState.mOpponentIsBot)
			{
				mBotController.StartRace();
			}
		}



		/// <summary>
		/// Runs once the server has set up the race: it records whether the opponent is a bot,
		/// configures the tachometer and builds the scene in InitRace.
		/// </summary>
		private void OnRaceInitialized(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceInitialized");

			RaceState.mRaceInitialized = true;

			RaceState.mOpponentIsBot = Global.Server.Race.OpponentIsBot;
			if (mBotController != null)
			{
				// The bot controller runs only when the opponent is a bot.
				mBotController.enabled = RaceState.mOpponentIsBot;
				mBotController.mBotLog = Global.Server.Race.BotLog;
			}

			// Shows only the tachometer marker at rpmDamage rounded to the nearest 500. For
			// example, 7260 gives round(14.52) = 15, which shows marker 7500. Values that round
			// outside 6000 to 10000 hide every marker.
			int rpm_damage = Convert.ToInt32(Global.Server.Race.CarPlayer["rpmDamage"]);
			int rpm_max_round = (int)Mathf.Round(rpm_damage / 500f) * 500;
			for (int i = 6000; i <= 10000; i += 500)
			{
				GameObject go = GameObject.Find("TachometerMaxRPM" + i.ToString());
				if (go != null)
				{
					go.SetActive(i == rpm_max_round);
				}
			}
		
			InitRace();
		}

		private void InitRace()
		{
			// Фон
			int theme_index = ((int)Mathf.Round((float)Global.Server.Race.CarPlayer["enginePower"]
												+ (float)Global.Server.Race.CarOpponent["enginePower"])
												+ (int)Global.Server.Pers.Info["carID"]
												+ (int)Global.Server.Pers.Info["carColorID"]
												+ (int)Global.Server.Pers.Info["carDiskID"]
												+ (int)Global.Server.Race.CarOpponent["modelID"]
												+ (int)Global.Server.Race.CarOpponent["colorID"]
												+ (int)Global.Server.Race.CarOpponent["diskID"])
												% ParallaxBackground.ActiveInstance.mThemesCount;
			ParallaxBackground.ActiveInstance.SetTheme(theme_index);
			
			ParallaxBackground.ActiveInstance.ShiftDistance = 0;
			

			// Нитро
			if (mCarPlayer != null)
			{
				mCarPlayer.InitRace();
			}
			if (mCarOpponent != null)
			{
				mCarOpponent.InitRace();
			}
			
			// The nitro button is looked up once and then cached.
			if (mNitroButton == null)
			{
				mNitroButton = GameObject.Find("nos_0");
			}
			
			if (mNitroButton != null)
			{
				// The button's animation is restarted from time 0, and the button is visible only
				// when the player's nitro is full.
				mNitroButton.GetComponent<Animator>().Play("NoSUp", -1, 0.0f);
				mNitroButton.SetActive(mCarPlayer.CarParams.NitroFull);
			}

			if (RaceState.mOpponentIsBot)
			{
				mBotController.InitRace();

				// A bot with no known network ID gets a random localized name and a bot avatar.
				// The chosen index is also sent to the server with SetBotID.
				if (RaceState.mOpponentNetworkID == string.Empty)
				{
					// The integer Random.Range excludes its upper bound, so bot_id runs from 0 to
					// BOTS_COUNT - 1.
					int bot_id = UnityEngine.Random.Range(0, LocaleManager.GetInt("BOTS_COUNT"));
					string name = LocaleManager.GetString("BOT_NAME_" + Convert.ToString(bot_id));

					RaceState.mOpponentNetworkID = string.Empty;
					RaceState.mOpponentName = name;
					RaceState.mOpponentPage = string.Empty;

					RaceState.mOpponentNetworkData = new SocialUserProfile(string.Empty, null);
					RaceState.mOpponentNetworkData.first_name = RaceState.mOpponentName;
					RaceState.mOpponentNetworkData.last_name = string.Empty;
					RaceState.mOpponentNetworkData.gender = 2;
					RaceState.mOpponentNetworkData.link = RaceState.mOpponentPage;
					RaceState.mOpponentNetworkData.photo_small = AppConfig.AssetsPath + "bot/" + bot_id + ".jpg";

					SetOpponentNetworkInfo(RaceState.mOpponentNetworkData);
					
					
					NGUIUtil.SetLabelText("WaitScreenRightCarNameLabel", Convert.ToString(Global.Server.Pers.Info["carName"]));
					
					Global.Server.Race.SetBotID(bot_id);
				}
				else
				{
					SetOpponentInfo();
				}
			}
			else
			{
				SetOpponentInfo();
			}

			if (manual != null)
			{
				// The tutorial is hidden after more than three races. Otherwise it shows stage 1
				// on the very first race and stage 4 after that.
				int race_counter = Convert.ToInt32(Global.Server.Pers.GetUserVariable("race.count"));

				if (race_counter > 3)
					manual.gameObject.SetActive(false);
				else
				{
					manual.gameObject.SetActive(true);
					manual.stage = race_counter < 1 ? 1 : 4;
				}
			}

			StartAnimHelmet();

			// Finish data and the countdown are cleared, so state from a previous race does not
			// carry over into this one.
			mFinishData = null;
			mPrestartCountdown = false;
			ToggleCountdownAnim(false);

			if (mResultWindow != null)
			{
				mResultWindow.Clear();
			}
		}
		
		/// <summary>
		/// Shows the opponent profile that came with the race data if present. Otherwise it
		/// requests the profile, and OnSocNetProfiles applies the reply by matching
		/// RaceState.mOpponentNetworkID.
		/// </summary>
		private void SetOpponentInfo()
		{
			if (SocialNetwork.Initialized && Global.Server.Race.OpponentNetworkID != string.Empty)
			{
				if (Global.Server.Race.OpponentNetworkInfo != null)
				{
					SocialNetwork.SetProfileData(Global.Server.Race.OpponentNetworkInfo);
					SetOpponentNetworkInfo(Global.Server.Race.OpponentNetworkInfo);
				}
				else
				{
					SocialNetwork.RequestProfiles(RaceState.mOpponentNetworkID);
				}
			}
			
			NGUIUtil.SetLabelText("WaitScreenRightCarNameLabel", Convert.ToString(Global.Server.Race.CarOpponent["name"]));
		}

		private void OnRaceInPool(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceInPool");
		}

		/// <summary>
		/// Every initialization failure clears the current friend and returns to the Main scene.
		/// </summary>
		private void OnRaceInitFailed(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceInitFailed");

			Player.curFriend = null;
			SceneLoader.Load("Main");
		}

		private void OnRaceReady(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceReady");

			// Hides the wait screen and switches the engine sound on according to MainApp.sound.
			mWaitScreen.SetActive(false);
			if (mEngineSound != null)
			{
				mEngineSound.SetActive(MainApp.sound);
			}

			// The result window gets the bot's car params for a bot opponent and null for a human
			// one.
			mResultWindow.mPlayerCarParams = mCarPlayer.CarParams;
			mResultWindow.mOpponentCarParams = RaceState.mOpponentIsBot ? mBotController.mCarParams : null;
			mResultWindow.Hide();
			
			PrestartRace();
		}

		/// <summary>
		/// Init also calls this with null, and the body never reads e. After a ready race is
		/// broken, a message is shown: preliminary results appear if the race had started,
		/// otherwise the race quits. Any break before the start quits.
		/// </summary>
		private void OnRaceBroken(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceBroken");

			if (RaceState.mRaceReady)
			{
				DC_Message msg = new DC_Message();
				msg.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				msg.text = LocaleManager.GetString("RACE_BROKEN");
				GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, msg);


				if (RaceState.mRaceStarted)
				{
					ShowPreresults();
				}
				else
				{
					QuitRace();
				}
			}
			
			if (!RaceState.mRaceStarted)
			{
				QuitRace();
			}
		}

		private void OnRaceCanceled(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceCanceled");
			QuitRace();
		}
		
		private void OnRaceFinished(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceFinished");

			// Отображаем результаты
			RaceState.mRaceFullyEnded = true;
			
			mFinishData = e.Data;

			// Swaps the first enginePower entry with the stored carPower. The results then show
			// the old value while Pers.Info takes the new one. For example, a payload of 105 with
			// a stored 100 shows 100 and stores 105.
			float oldEnginePower = Convert.ToSingle(((ArrayList)mFinishData["enginePower"])[0]);
			((ArrayList)mFinishData["enginePower"])[0] = Global.Server.Pers.Info["carPower"];
			Global.Server.Pers.Info["carPower"] = oldEnginePower;
			
			// For a human opponent the on-screen order may contradict the server's result, so an
			// overtake is staged. A winner who is behind gets the opponent at 75% of the player's
			// speed, and the player's own speed is floored at 10. A loser who is ahead gets the
			// opponent at 125%, with at least 10. Results wait for Update.
			if (mCarPlayer && mCarOpponent && !RaceState.mOpponentIsBot)
			{
				if (Convert.ToBoolean(mFinishData["isWinner"]) && mCarPlayer.gameObject.transform.localPosition.x < mCarOpponent.gameObject.transform.localPosition.x)
				{
					RaceState.mOpponentSpeed = mCarPlayer.CarParams.Speed * 0.75f;
					RaceState.mOpponentAcceleration = 0;
					mWaitForFakeOvertake = true;

					if (mCarPlayer.CarParams.mSpeed < MIN_OVERTAKE_SPEED)
					{
						mCarPlayer.CarParams.mSpeed = MIN_OVERTAKE_SPEED;
					}
				}
				else if (!Convert.ToBoolean(mFinishData["isWinner"]) && mCarOpponent.gameObject.transform.localPosition.x < mCarPlayer.gameObject.transform.localPosition.x)
				{
					RaceState.mOpponentSpeed = mCarPlayer.CarParams.Speed * 1.25f;
					RaceState.mOpponentAcceleration = 0;
					mWaitForFakeOvertake = true;

					if (RaceState.mOpponentSpeed < MIN_OVERTAKE_SPEED)
					{
						RaceState.mOpponentSpeed = MIN_OVERTAKE_SPEED;
					}
				}
				else
				{
					ShowResults(mFinishData);
				}
				
			}
			else
			{
				ShowResults(mFinishData);
			}
			
			// Analytics label with the race distance, plus either the championship track or the
			// bet and its currency.
			if (Global.Server.Race.championship_challenge)
			{
				GATracker.TrackEvent("Race", "Championship Race Finished", (Global.race_distance_long ? "1600 - " : "402 - ") + Convert.ToString(Global.Server.Race.championship_trackID), 0);
			}
			else
			{
				GATracker.TrackEvent("Race", "Race finished", (Global.race_distance_long ? "1600 - " : "402 - ") + "Accepted Bet " + Global.race_bet + (Global.race_bet_eur ? " EUR" : " RUR"), 0);
			}
		}

		private void OnRaceOpponentFinished(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnRaceOpponentFinished");
		}

		private void OnResultTrackRewarded(DataEventArgs e)
		{	
			Debug.Log("[RaceScript] OnResultTrackRewarded");
		}

		private void OnResultTrackIsKing(DataEventArgs e)
		{
			Debug.Log("[RaceScript] OnResultTrackIsKing");
		}
		
		
		/// <summary>
		/// Runs once when the player crosses the distance limit.
		/// </summary>
		protected void FinishRace()
		{
			Debug.Log("FinishRace");

			RaceState.mRaceFinished = true;
			RaceState.mRaceFinished = true;
			
			mCarPlayer.FinishRace();

			// Estimates the opponent's time to the line. For example, a limit of 402, opponent
			// distance 398 and speed 20 give 0.2 s. A stopped opponent, or one already past the
			// limit, gives float.MaxValue.
			float opponent_finish_time = RaceState.mOpponentSpeed > 0 && RaceState.mOpponentDistance < RaceState.mDistanceLimit ? (RaceState.mDistanceLimit - RaceState.mOpponentDistance) / RaceState.mOpponentSpeed : float.MaxValue;
			// Preliminary results appear now unless a human opponent is less than 0.6 s from the
			// line.
			if (opponent_finish_time > FINISH_OPPONENT_WAIT_PERIOD || RaceState.mOpponentIsBot)
			{
				if (!mResultWindow.IsShown)
				{
					RaceState.mRaceEnded = true;
					ShowPreresults();
				}
				else
				{
					// If the window is already open, the player's race time and km/h speed (m/s ×
					// 3.6) are written to a label directly.
					GameObject.Find("ResultsLeftSpeedValueLabel").GetComponent<UILabel>().text = Convert.ToString(RaceState.RaceTime);
					GameObject.Find("ResultsLeftSpeedValueLabel").GetComponent<UILabel>().text = Convert.ToString(Mathf.Round(mCarPlayer.CarParams.mSpeed * 3.6f));
				}
			}
		}

		/// <summary>
		/// Shows final results and stops the countdown. A win adds to the consecutive-win count,
		/// and a loss resets it to 0.
		/// </summary>
		protected void ShowResults(ExpandoObject data)
		{
			Debug.Log("ShowResults");

			// Отображаем результаты
			RaceState.mRaceEnded = true;
			
			mResultWindow.Show(data);
			
			ToggleCountdownAnim(false);

			if (Convert.ToBoolean(data["isWinner"]))
			{
				Global.RepetiteveRaceWinsCount++;
			}
			else
			{
				Global.RepetiteveRaceWinsCount = 0;
			}
		}

		/// <summary>
		/// Not shown again once the race has ended and the window is open, so final results are
		/// never replaced by preliminary ones.
		/// </summary>
		private void ShowPreresults()
		{		
			Debug.Log("ShowPreresults");

			if (RaceState.mRaceEnded && mResultWindow.IsShown)
			{
				return;
			}
			
			// Выводим предварительные результаты
			mResultWindow.Show();
			// The window is cleared after Show and then filled with whatever data is already
			// known.
			mResultWindow.Clear();

			// выводим то, что уже есть
			mResultWindow.FillPreresults();
			
			ToggleCountdownAnim(false);
		}


		/// <summary>
		/// Resets race state, fills the wait screen and sends exactly one race request to the
		/// server. It runs from Start and, through Invoke by name, from RestartRace.
		/// </summary>
		protected void Init()
		{
			if (mInitialized)
			{
				return;
			}
			
			// Without an active race or a pending challenge to accept, this is handled as a broken
			// race, which quits because nothing has started.
			if (!Global.Server.Race.Active && !Global.mAcceptChallenge)
			{
				OnRaceBroken(null);
				return;
			}

			if (SocialNetwork.Initialized)
			{
				SocialNetwork.ProfilesEvent += OnSocNetProfiles;
			}
			
			// The opponent ID is emptied before the server responds. A bot with this empty ID gets
			// a random name in InitRace.
			RaceState.mOpponentNetworkID = string.Empty;
			RaceState.mOpponentNetworkData = null;

			RaceState.Reset();
			
			mRestarting = false;
			
			
			NGUIUtil.SetLabelText("WaitScreenDistanceValue",LocaleManager.GetString(Global.race_distance_long ? "RACE_DISTANCE_LONG" : "RACE_DISTANCE_SHORT"));
			NGUIUtil.SetLabelText("WaitScreenDistanceLabel", LocaleManager.GetString(Global.race_distance_long ? "RACE_DISTANCE_LONG_METERS" : "RACE_DISTANCE_SHORT_METERS"));

			if (SocialNetwork.Initialized)
			{
				// информация об игроке
				if (SocialNetwork.ViewerProfile != null)
				{
					SetPlayerNetworkInfo(SocialNetwork.ViewerProfile);
				}
				else
				{
					SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
				}
			}
			else
			{
				ExpandoObject info = Global.Server.Pers.Info;
				// Without a social network, the player's name comes from the server's character
				// info.
				RaceState.mPlayerName = (string)info["name"];
			}


			NGUIUtil.SetLabelText("WaitScreenLeftCarNameLabel", Convert.ToString(Global.Server.Pers.Info["carName"]));

			GameObject go = GameObject.Find("WaitScreenHelmetLeft");
			if (go != null)
			{
				NGUIUtil.PlayAllTweensRecursively(go);
			}


			/*****
			 * СЕРВЕРНАЯ ЧАСТЬ
			 * инициализация гонки
			 */
			if (Global.mAcceptChallenge)
			{
				Global.mAcceptChallenge = false;
				Global.Server.Race.Accept();
				
				GATracker.TrackEvent("Race", "Race", "Challenge accepted", 0);
			}
			else if (Global.challenge_user_network_id != string.Empty)
			{
				if (Global.race_bet > 0)
				{
					Global.Server.Race.Challenge(Global.race_distance_long, Global.race_bet, Global.race_bet_eur, Global.challenge_user_network_id, Global.challenge_user_network_type);
				}
				else
				{
					Global.Server.Race.ChallengeFreeRace(Global.race_distance_long, Global.challenge_user_network_id, Global.challenge_user_network_type);
				}
			}
			else if (Global.race_bet > 0)
			{
				Global.Server.Race.Start(Global.race_distance_long, Global.race_bet, Global.race_bet_eur);
			}
			else
			{
				Global.Server.Race.StartFreeRace(Global.race_distance_long);
			}

			// The challenge target is cleared, so a later Init does not challenge the same user
			// again.
			Global.challenge_user_network_id = string.Empty;


			mInitialized = true;
		}
		

		protected void StartAnimHelmet()
		{
			Debug.Log("[RaceScript] StartAnimHelmet");
			
			GameObject go = GameObject.Find("WaitScreenHelmetRight");
			if (go != null)
			{
				NGUIUtil.PlayAllTweensRecursively(go);
			}
		}
		
		
		/// <summary>
		/// Replies that arrive outside the Race scene are ignored. A profile whose ID matches both
		/// the viewer and the opponent updates both panels.
		/// </summary>
		private void OnSocNetProfiles(DataEventArgs e)
		{
			if (SceneLoader.loadedSceneName != "Race")
			{
				return;
			}

			if (e != null && e.Data != null)
			{
				IList profiles = (IList)e.Data["data"];
				if (profiles != null)
				{
					foreach (SocialUserProfile profile in profiles)
					{
						if (profile.id == SocialNetwork.ViewerID)
						{
							SetPlayerNetworkInfo(profile);
						}
						
						if (profile.id == RaceState.mOpponentNetworkID)
						{
							SetOpponentNetworkInfo(profile);
						}
					}
				}
			}
		}

		private void SetPlayerNetworkInfo(SocialUserProfile profile)
		{
			RaceState.mPlayerNetworkData = profile;
			// The player's label shows the first and last name on two lines.
			RaceState.mPlayerName = profile.first_name + "\n" + profile.last_name;
			RaceState.mPlayerPage = profile.link;
			
			NGUIUtil.SetLabelText("WaitScreenLeftUsernameLabel", RaceState.mPlayerName);
			LoadAvatar(GameObject.Find("WaitScreenLeftAvatarBack"), profile.photo_small);
		}
		
		private void SetPlayerNetworkInfo(ExpandoObject profile)
		{
			SetPlayerNetworkInfo(SocialUserProfile.FromObject(profile));
		}

		private void SetOpponentNetworkInfo(SocialUserProfile profile)
		{
			RaceState.mOpponentNetworkData = profile;
			
			RaceState.mOpponentName = profile.first_name;
			// The last name gets its own line only when it is non-empty.
			if (profile.last_name != null && profile.last_name.Length > 0)
			{
				RaceState.mOpponentName += "\n" + profile.last_name;
			}
			RaceState.mOpponentPage = profile.link;
			
			NGUIUtil.SetLabelText("WaitScreenRightUsernameLabel", RaceState.mOpponentName);
			LoadAvatar(GameObject.Find("WaitScreenRightAvatarBack"), profile.photo_small);
		}
		
		private void SetOpponentNetworkInfo(ExpandoObject profile)
		{
			SetOpponentNetworkInfo(SocialUserProfile.FromObject(profile));
		}

		private void LoadAvatar(GameObject spriteObjectAvatar, string image_url)
		{
			StartCoroutine(WaitForLoadAvatarTexture(spriteObjectAvatar, image_url));
		}
		
		/// <summary>
		/// A 1x1 placeholder sprite is shown at 50x50 straight away. When the download succeeds,
		/// the image is loaded into the same texture and wrapped in a new sprite. On error the
		/// placeholder stays.
		/// </summary>
		private IEnumerator WaitForLoadAvatarTexture(GameObject container, string image_url)
		{
			Texture2D avatar_texture = new Texture2D(1, 1);
			Sprite sprite = Sprite.Create(avatar_texture, new Rect(0, 0, avatar_texture.width, avatar_texture.height), new Vector2(0, 0));
			container.GetComponent<UI2DSprite>().SetDimensions(50, 50);
			container.GetComponent<UI2DSprite>().sprite2D = sprite;

			WWW loader = new WWW(image_url);
			yield return loader;

			if (loader.isDone && loader.error == null)
			{
				loader.LoadImageIntoTexture(avatar_texture);
				loader.Dispose();
				sprite = Sprite.Create(avatar_texture, new Rect(0, 0, avatar_texture.width, avatar_texture.height), new Vector2(0, 0));
				container.GetComponent<UI2DSprite>().SetDimensions(50, 50);
				container.GetComponent<UI2DSprite>().sprite2D = sprite;
			}
		}

		
		/// <summary>
		/// Resets the wait screen and its tweens, marks the race active so Init does not treat it
		/// as broken, and clears mInitialized so Init runs again one second later.
		/// </summary>
		public void RestartRace()
		{
			mResultWindow.Hide();

			RaceState.Reset();

			mWaitScreen.SetActive(true);
			if (mEngineSound != null)
			{
				mEngineSound.SetActive(false);
			}
			
			GameObject go = GameObject.Find("WaitScreenHelmetLeft");
			if (go != null)
			{
				NGUIUtil.ResetAllTweensRecursively(go);
			}
			
			GameObject go2 = GameObject.Find("WaitScreenHelmetRight");
			if (go2 != null)
			{
				NGUIUtil.ResetAllTweensRecursively(go2);
			}

			Global.Server.Race.Active = true;
			
			mInitialized = false;
			
			Invoke("Init", 1.0f);
		}
		
		
		/// <summary>
		/// An unfinished race is stopped on the server. The scene is left at once only if the
		/// server never initialized the race.
		/// </summary>
		public void TryQuit()
		{
			if (!RaceState.mRaceFinished)
			{
				Global.Server.Race.Stop();
			}
			
			if (!RaceState.mRaceInitialized)
			{
				QuitRace();
			}
		}

		public void OnButtonGiveUp()
		{
			mGivingUp = true;
			TryQuit();
		}

		public void OnButtonExit()
		{
			QuitRace();
		}

		/// <summary>
		/// Passing false disconnects and resets the state but keeps the scene loaded.
		/// </summary>
		private void QuitRace(bool exit_race = true)
		{
			RaceState.Reset();
			mInitialized = false;
			
			Global.Server.DisconnectRace();

			if (exit_race)
			{
				ExitRace();
			}
		}

		/// <summary>
		/// Destroys the race root, frees unused assets, tells the garage a race has finished and
		/// loads the Main scene.
		/// </summary>
		private void ExitRace()
		{
			GameObject go = GameObject.Find("Race Root");
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
			
			Resources.UnloadUnusedAssets();
			GC.Collect();

			Player.curFriend = null;
			
			GarageScene.raceFinished = true;
			SceneLoader.Load("Main");
		}
	}
}
