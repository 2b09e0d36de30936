/*
 * Shows the race result screen, with the player on the left and the opponent on the right. Start
 * finds the labels and icons by child name once. Clear resets them to placeholders, FillPreresults
 * fills the player's side from local car data, and FillResults (through Show(data)) overwrites
 * both sides from the server result. mPlayerCarParams and mOpponentCarParams must be assigned
 * before either fill method runs. The window also loads social avatars, opens the opponent's
 * profile popup and posts a full-screen screenshot through the active social network provider,
 * disabling btnScreenshot until the next Clear.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;

using CyroNor;
using CyroNor.Utils;
using CyroNor.Social;

namespace CyroNor.TunerLife
{
	public class ResultWindow : MonoBehaviour
	{
		/// <summary>
		/// DoTakeScreenshot dereferences this camera without a null check, so it must be assigned
		/// before a screenshot is taken.
		/// </summary>
		public Camera ui_camera;

		/// <summary>
		/// TakeScreenshot disables this button and only Clear enables it again, so each result view
		/// allows one post attempt.
		/// </summary>
		public UIButton btnScreenshot;
		// === LEFT ===
		private UILabel mLeftUserNameLabel = null;
		private UILabel mLeftCarInfoLabel = null;
		private UILabel mLeftTimeLabel = null;
		private UILabel mLeftSpeedLabel = null;
		private UILabel mLeftAccelerationLabel = null;
		private UILabel mLeftBetValueLabel = null;
		private UILabel mLeftBetCurrencyLabel = null;
		private UILabel mLeftComissionLabel = null;
		private UILabel mLeftReputationLabel = null;
		private UILabel mLeftReputationValueLabel = null;
		private UILabel mLeftVictoryLabel = null;
		private UILabel mLeftRatingLabel = null;
		private GameObject mLeftNitroIcon = null;
		private GameObject mLeftFuelIcon = null;

		// === RIGHT ===
		private UILabel mRightUserNameLabel = null;
		private UILabel mRightCarInfoLabel = null;
		private UILabel mRightTimeLabel = null;
		private UILabel mRightSpeedLabel = null;
		private UILabel mRightAccelerationLabel = null;
		private UILabel mRightBetValueLabel = null;
		private UILabel mRightBetCurrencyLabel = null;
		private UILabel mRightComissionLabel = null;
		private UILabel mRightReputationLabel = null;
		private UILabel mRightReputationValueLabel = null;
		private UILabel mRightVictoryLabel = null;
		private UILabel mRightRatingLabel = null;
		private GameObject mRightNitroIcon = null;
		private GameObject mRightFuelIcon = null;

		// === GENERAL ===
		private GameObject mLeftVictoryFlag = null;
		private GameObject mRightVictoryFlag = null;
		private GameObject mBtnCommissionHelpLeft = null;
		private GameObject mBtnCommissionHelpRight = null;

		private GameObject mLeftAvatarContainer = null;
		private GameObject mRightAvatarContainer = null;

		/// <summary>
		/// Assigned from outside; FillPreresults and the bot branches of FillResults read these
		/// without null checks.
		/// </summary>
		internal RaceCarParameters mPlayerCarParams;
		internal RaceCarParameters mOpponentCarParams;

		void Start()
		{
			// Lookups are by exact child name, and every helper returns null when a child is
			// missing, so later code guards each field instead of failing here.
			mLeftVictoryFlag = FindChildGameObject("ResultsLeftVictory");
			mRightVictoryFlag = FindChildGameObject("ResultsRightVictory");

			// The victory labels are searched under their flag objects rather than the window
			// root; a missing flag leaves the label null.
			mLeftVictoryLabel = FindChildLabel(mLeftVictoryFlag, "ResultsLeftVictoryLabel");
			mRightVictoryLabel = FindChildLabel(mRightVictoryFlag, "ResultsRightVictoryLabel");
			SetLabelText(mLeftVictoryLabel, LocaleManager.GetString("RACE_RESULT_WINNER"));
			SetLabelText(mRightVictoryLabel, LocaleManager.GetString("RACE_RESULT_WINNER"));

			// === LEFT ===
			mLeftUserNameLabel = FindChildLabel("ResultsLeftUsernameLabel");
			mLeftCarInfoLabel = FindChildLabel("ResultsLeftCarInfoLabel");
			mLeftTimeLabel = FindChildLabel("ResultsLeftTimeValueLabel");
			mLeftSpeedLabel = FindChildLabel("ResultsLeftSpeedValueLabel");
			mLeftAccelerationLabel = FindChildLabel("ResultsLeftAccelerationLabel");
			mLeftBetValueLabel = FindChildLabel("ResultsLeftRurValueLabel");
			mLeftBetCurrencyLabel = FindChildLabel("ResultsLeftRurLabel");
			mLeftComissionLabel = FindChildLabel("ResultsLeftComissionLabel");
			mLeftReputationLabel = FindChildLabel("ResultsLeftReputationLabel");
			mLeftReputationValueLabel = FindChildLabel("ResultsLeftReputationValueLabel");
			mLeftRatingLabel = FindChildLabel("ResultsLeftRatingLabel");
			mLeftNitroIcon = FindChildGameObject("ResultsLeftNosSign");
			mLeftFuelIcon = FindChildGameObject("ResultsLeftFuelSign");

			// === RIGHT ===
			mRightUserNameLabel = FindChildLabel("ResultsRightUsernameLabel");
			mRightCarInfoLabel = FindChildLabel("ResultsRightCarInfoLabel");
			mRightTimeLabel = FindChildLabel("ResultsRightTimeValueLabel");
			mRightSpeedLabel = FindChildLabel("ResultsRightSpeedValueLabel");
			mRightAccelerationLabel = FindChildLabel("ResultsRightAccelerationLabel");
			mRightBetValueLabel = FindChildLabel("ResultsRightRurValueLabel");
			mRightBetCurrencyLabel = FindChildLabel("ResultsRightRurLabel");
			mRightComissionLabel = FindChildLabel("ResultsRightComissionLabel");
			mRightReputationLabel = FindChildLabel("ResultsRightReputationLabel");
			mRightReputationValueLabel = FindChildLabel("ResultsRightReputationValueLabel");
			mRightRatingLabel = FindChildLabel("ResultsRightRatingLabel");
			mRightNitroIcon = FindChildGameObject("ResultsRightNosSign");
			mRightFuelIcon = FindChildGameObject("ResultsRightFuelSign");
			// === GENERAL ===
			mBtnCommissionHelpLeft = FindChildGameObject("BtnLeftHelp");
			mBtnCommissionHelpRight = FindChildGameObject("BtnRightHelp");


			// Unlike the other lookups this searches the whole scene, and GameObject.Find returns
			// only active objects, so the avatar backs must be active when Start runs.
			mLeftAvatarContainer = GameObject.Find("ResultLeftAvatarBack");
			mRightAvatarContainer = GameObject.Find("ResultRightAvatarBack");
		}

		private GameObject FindChildGameObject(string object_name)
		{
			// Transform.FindChild searches direct children only, not deeper descendants.
			Transform transform = this.transform.FindChild(object_name);
			return (transform != null) ? transform.gameObject : null;
		}

		private UILabel FindChildLabel(string object_name)
		{
			Transform transform = this.transform.FindChild(object_name);
			// Returns null both when the child is missing and when it has no UILabel.
			return (transform != null) ? transform.GetComponent<UILabel>() : null;
		}

		private UILabel FindChildLabel(GameObject parent, string object_name)
		{
			if (parent == null)
			{
				return null;
			}

			Transform transform = parent.transform.FindChild(object_name);
			return (transform != null) ? transform.GetComponent<UILabel>() : null;
		}

		private void SetLabelText(UILabel label, string text)
		{
			if (label != null)
			{
				label.text = text;
			}
		}

		/// <summary>
		/// Sets colour only together with text, so a missing label skips both.
		/// </summary>
		private void SetLabelText(UILabel label, string text, Color color)
		{
			if (label != null)
			{
				label.text = text;
				label.color = color;
			}
		}

		/// <summary>
		/// Resets both sides to placeholders ("---" for time and speed, "-" inside the acceleration
		/// template), hides flags, icons and commission help, and restores the names from
		/// RaceState.
		/// </summary>
		public void Clear()
		{
			SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);
			SetLabelText(mLeftCarInfoLabel, String.Empty);
			SetLabelText(mLeftTimeLabel, "---");
			SetLabelText(mLeftSpeedLabel, "---");
			SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
			SetLabelText(mLeftBetValueLabel, String.Empty);
			SetLabelText(mLeftBetCurrencyLabel, String.Empty);
			SetLabelText(mLeftComissionLabel, String.Empty);
			if (mBtnCommissionHelpLeft)
				mBtnCommissionHelpLeft.SetActive(false);
			SetLabelText(mLeftReputationValueLabel, String.Empty);
			SetLabelText(mLeftReputationLabel, String.Empty);

			if (mLeftVictoryFlag != null)
				mLeftVictoryFlag.SetActive(false);

			if (mLeftNitroIcon != null)
				mLeftNitroIcon.SetActive(false);

			if (mLeftFuelIcon != null)
				mLeftFuelIcon.SetActive(false);

			SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);
			SetLabelText(mRightCarInfoLabel, String.Empty);
			SetLabelText(mRightTimeLabel, "---");
			SetLabelText(mRightSpeedLabel, "---");
			SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
			SetLabelText(mRightBetValueLabel, String.Empty);
			SetLabelText(mRightBetCurrencyLabel, String.Empty);
			SetLabelText(mRightComissionLabel, String.Empty);
			if (mBtnCommissionHelpRight)
				mBtnCommissionHelpRight.SetActive(false);
			SetLabelText(mRightReputationValueLabel, String.Empty);
			SetLabelText(mRightReputationLabel, String.Empty);

			if (mRightVictoryFlag != null)
				mRightVictoryFlag.SetActive(false);

			if (mRightNitroIcon != null)
				mRightNitroIcon.SetActive(false);

			if (mRightFuelIcon != null)
				mRightFuelIcon.SetActive(false);

			// Social names and avatars are refreshed only while the window is active, because the
			// avatar load starts a coroutine on this component.
			if (gameObject.activeSelf && SocialNetwork.Initialized)
			{
				FillResultWindowPlayersInfo();
			}
			
			if(btnScreenshot != null) {
				btnScreenshot.isEnabled = true;
			}
		}

		/// <summary>
		/// Fills only the left side from local data before the server result arrives; time and
		/// speed show a blank when the race did not finish. The speed is converted from metres per
		/// second, for example 25 × 3.6 = 90, or 25 / 1.609344 × 3.6 ≈ 56 under "en".
		/// </summary>
		public void FillPreresults() {
			float resultTime = RaceState.RaceTime;
			// Car name and power are joined with a newline so they fill two lines of the car
			// label.
			string carInfo = Convert.ToString(Global.Server.Pers.Info["carName"]);
			carInfo += "\n" + Convert.ToString(Global.Server.Pers.Info["carPower"]);
			SetLabelText(mLeftCarInfoLabel, carInfo);

			SetLabelText(mLeftTimeLabel, RaceState.mRaceFinished ? resultTime.ToString("F3") : " ");

			float average_speed = 0f;
			float seconds_at_100_kmh = 0f;
			if(Global.Server.Locale  != "en")
			{
				average_speed = Mathf.Round(mPlayerCarParams.mSpeed * 3.6f);
				// As in FillResults, "en" divides the time by 1.609344; both round to two decimals.
				seconds_at_100_kmh = Mathf.Round( (100f * mPlayerCarParams.Reached100kmhTime) ) / 100f;
			}
			else
			{
				average_speed = Mathf.Round((mPlayerCarParams.mSpeed / 1.609344f) * 3.6f);
				seconds_at_100_kmh = Mathf.Round( (100f * (mPlayerCarParams.Reached100kmhTime / 1.609344f)) ) / 100f;
			}
			SetLabelText(mLeftSpeedLabel, RaceState.mRaceFinished ? average_speed.ToString("F2") : " ");
			SetLabelText(mLeftAccelerationLabel, RaceState.mRaceFinished ? LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", seconds_at_100_kmh.ToString()) : string.Empty);
		}

		/// <summary>
		/// Index 0 of every list in data is the player and index 1 is the opponent. A null data
		/// does nothing and leaves the Clear or FillPreresults values on screen.
		/// </summary>
		public void FillResults(ExpandoObject data)
		{
			if (data != null)
			{
				// A zero or negative player bet replaces the server's commission list with [0, 0],
				// which changes the caller's data and later hides both commission labels and help
				// buttons.
				if ((int)((ArrayList)data["bet"])[0] <= 0)
				{
					ArrayList betCommission = new ArrayList();
					betCommission.Add(0);
					betCommission.Add(0);
					data["betCommission"] = betCommission;
				}
				// === LEFT ===

				SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);
				string carInfo = Convert.ToString(((ArrayList)data["cars"])[0]);
				// Engine power is rounded to two decimals: 123.456 → 12345.6 → 12346 → 123.46.
				carInfo += "\n" + LocaleManager.GetString("RACE_RESULT_POWER").Replace("%value%", Convert.ToString(System.Math.Round(Convert.ToSingle(((ArrayList)data["enginePower"])[0]) * 100f) / 100f));
				SetLabelText(mLeftCarInfoLabel, carInfo);
				// resultTime is in milliseconds, so 12345 is shown as "12.345".
				SetLabelText(mLeftTimeLabel, RaceState.mRaceFinished ? ((Convert.ToSingle(((ArrayList)data["resultTime"])[0])) / 1000f).ToString("F3") : "---");


				// === LEFT ADDITIONAL FIELDS ===
				if (data.HasMember("ratings") && data.HasMember("newRatings"))
				{
					// For example ratings 1500 and newRatings 1520 give delta 20, shown as "+20";
					// a drop to 1490 shows "-10", because a negative number already carries its
					// sign.
					int rating_delta = (int)((IList)data["newRatings"])[0] - (int)((IList)data["ratings"])[0];
					SetLabelText(mLeftRatingLabel, LocaleManager.GetString("RACE_RESULT_ELO_RATING")
						.Replace("%value%", Convert.ToString(((IList)data["newRatings"])[0]))
						.Replace("%delta%", (rating_delta >= 0 ? "+" : string.Empty) + rating_delta.ToString()));
				}

				float average_speed = 0f;
				float seconds_at_100_kmh = 0f;
				if(Global.Server.Locale  != "en")
				{
					// Scaling by 100 before rounding and dividing by 100 afterwards keeps two
					// decimals: 25 m/s → 9000 → "90"; under "en", 25 / 1.609344 × 3.6 = 55.92.
					average_speed = Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[0]) * 3.6f * 100f);
				}
				else
				{
					average_speed = Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[0]) / 1.609344f * 3.6f * 100f);
				}
				// A zero or negative finish speed means no value, shown as "---".
				SetLabelText(mLeftSpeedLabel, (Convert.ToSingle(((ArrayList)data["finishSpeed"])[0])) > 0f ? Convert.ToString(average_speed / 100f) : "---");

				// For a bot race the server time is not read and the player's locally measured
				// time to 100 km/h is shown.
				if (RaceState.mOpponentIsBot)
				{
					if(Global.Server.Locale  != "en") {
						seconds_at_100_kmh = mPlayerCarParams.Reached100kmhTime;
					} else {
						seconds_at_100_kmh = (mPlayerCarParams.Reached100kmhTime / 1.609344f);
					}
					SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (mPlayerCarParams.Reached100kmhTime > 0f) ? seconds_at_100_kmh.ToString("F2") : "-"));
				}
				else
				{
					try {
						// The unboxing cast needs a boxed float; any other stored type, or any
						// other failure in this block, falls through to the catch and shows "-".
						float seconds = (float)((ArrayList)data["timeTo100kph"])[0];
						if(Global.Server.Locale  != "en") {
							// A non-positive server time falls back to the local measurement, and
							// to a blank when that is also unset.
							SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (seconds > 0f) ? seconds.ToString("F2") : mPlayerCarParams.Reached100kmhTime > 0f ? mPlayerCarParams.Reached100kmhTime.ToString("F2") : " "));
						} else {
							SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", seconds > 0f ? (seconds / 1.609344f).ToString("F2") : mPlayerCarParams.Reached100kmhTime > 0f ? (mPlayerCarParams.Reached100kmhTime / 1.609344f).ToString("F2") : " "));
						}
					} catch (Exception ex) {
						SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
					}
				}

				// In championship challenges the bet, commission, reputation, victory flag and the
				// player's nitro and fuel icons are left as they were.
				if (!Global.Server.Race.championship_challenge)
				{
					// The winner's figures are white and the loser's red; the right side uses the
					// mirrored colours.
					Color defaultTextColor = Convert.ToBoolean(data["isWinner"]) ? Color.white : Color.red;
					SetLabelText(mLeftBetValueLabel, (Convert.ToBoolean(data["isWinner"]) ? "+" : "-") + Math.Abs((int)((ArrayList)data["bet"])[0]), defaultTextColor);
					SetLabelText(mLeftBetCurrencyLabel, ((Convert.ToInt32(data["betCurrency"]) == 1) ? LocaleManager.GetString("MONEY_EUR") : LocaleManager.GetString("MONEY_RUR")), defaultTextColor);
					SetLabelText(mLeftComissionLabel, ((ArrayList)data["betCommission"])[0] != null ? "-" + Convert.ToSingle(((ArrayList)data["betCommission"])[0]) * 2f + "%" : " ");
					float commission = (data["betCommission"] != null && ((ArrayList)data["betCommission"])[0] != null ? Convert.ToSingle(((ArrayList)data["betCommission"])[0]) : 0f);

					// The commission is shown doubled as a percentage: 2.5 becomes "-5%". A value
					// of zero or less blanks the label and hides the help button.
					SetLabelText(mLeftComissionLabel, commission > 0f ? "-" + Convert.ToString(commission * 2f) + "%" : " ");
					if (mBtnCommissionHelpLeft)
						mBtnCommissionHelpLeft.SetActive(commission > 0f);
					// Reputation under 10000 is shown as is; otherwise in thousands rounded to a
					// whole number, so 12600 → 12.6 → "+13K".
					SetLabelText(mLeftReputationValueLabel, "+" + ((Convert.ToInt32(((ArrayList)data["reputation"])[0]) < 10000) ? Convert.ToString(((ArrayList)data["reputation"])[0]) : (Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["reputation"])[0]) / 1000f)) + "K")), defaultTextColor);
					SetLabelText(mLeftReputationLabel, LocaleManager.GetString("RACE_RESULT_TO_REPUTATION"), defaultTextColor);

					if (mLeftVictoryFlag != null)
						mLeftVictoryFlag.SetActive(Convert.ToBoolean(data["isWinner"]));

					if (mLeftNitroIcon != null)
						mLeftNitroIcon.SetActive((data.HasMember("nitroUsed") && Convert.ToBoolean(((IList)data["nitroUsed"])[0])) || mPlayerCarParams.NitroUsed);

					if (mLeftFuelIcon != null)
						mLeftFuelIcon.SetActive((data.HasMember("fuelUsed") && Convert.ToBoolean(((IList)data["fuelUsed"])[0])));
				}

				// === RIGHT ===

				SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);
				// A bot with an empty network ID takes the player's car name from index 0; every
				// other opponent takes index 1. Engine power below is always read from index 1.
				carInfo = RaceState.mOpponentIsBot ? ( ((RaceState.mOpponentNetworkID == string.Empty) ? Convert.ToString(((ArrayList)data["cars"])[0]) : Convert.ToString(((ArrayList)data["cars"])[1])) ) : Convert.ToString(((ArrayList)data["cars"])[1]);
				carInfo += "\n" + LocaleManager.GetString("RACE_RESULT_POWER").Replace("%value%", Convert.ToString(System.Math.Round(Convert.ToSingle(((ArrayList)data["enginePower"])[1]) * 100f) / 100f));
				SetLabelText(mRightCarInfoLabel, carInfo);
				float right_time = Convert.ToSingle(((ArrayList)data["resultTime"])[1]);
				// Unlike the player's side, the opponent's time does not depend on mRaceFinished;
				// a non-positive value shows "---".
				SetLabelText(mRightTimeLabel, (right_time > 0f) ? (right_time / 1000f).ToString("F3") : "---");


				// === RIGHT ADDITIONAL FIELDS ===
				if (data.HasMember("ratings") && data.HasMember("newRatings"))
				{
					int rating_delta = (int)((IList)data["newRatings"])[1] - (int)((IList)data["ratings"])[1];
					SetLabelText(mRightRatingLabel, LocaleManager.GetString("RACE_RESULT_ELO_RATING")
						.Replace("%value%", Convert.ToString(((IList)data["newRatings"])[1]))
						.Replace("%delta%", (rating_delta >= 0 ? "+" : string.Empty) + rating_delta.ToString()));
				}


				if(Global.Server.Locale  != "en")
				{
					average_speed = Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) * 3.6f * 100f);
				}
				else
				{
					average_speed = Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) / 1.609344f * 3.6f * 100f);
				}
				SetLabelText(mRightSpeedLabel, Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) > 0f ? Convert.ToString(average_speed / 100f) : "---");

				if (RaceState.mOpponentIsBot)
				{
					if(Global.Server.Locale  != "en") {SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (mOpponentCarParams.Reached100kmhTime > 0f) ? mOpponentCarParams.Reached100kmhTime.ToString("F2") : "-"));
					} else {
						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (mOpponentCarParams.Reached100kmhTime > 0f) ? (mOpponentCarParams.Reached100kmhTime / 1.609344f).ToString("F2") : "-"));
					}
				}
				else
				{
					try
					{
						float seconds = (float)((ArrayList)data["timeTo100kph"])[1];
						if(Global.Server.Locale  != "en") {
							// The human opponent has no local fallback, so a non-positive server
							// time shows "-".
							SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (seconds > 0f) ? seconds.ToString("F2") : "-"));
						} else {
							SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (seconds > 0f) ? (seconds / 1.609344f).ToString("F2") : "-"));
						}
					}
					catch(Exception ex)
					{
						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
					}
				}

				if (!Global.Server.Race.championship_challenge)
				{
					Color defaultTextColor = Convert.ToBoolean(data["isWinner"]) ? Color.red : Color.white;
					SetLabelText(mRightBetValueLabel, (Convert.ToBoolean(data["isWinner"]) ? "-" : "+") + Math.Abs((int)((ArrayList)data["bet"])[1]), defaultTextColor);
					SetLabelText(mRightBetCurrencyLabel, ((Convert.ToInt32(data["betCurrency"]) == 1) ? LocaleManager.GetString("MONEY_EUR") : LocaleManager.GetString("MONEY_RUR")), defaultTextColor);
					float commission = (data["betCommission"] != null && ((ArrayList)data["betCommission"])[1] != null ? Convert.ToSingle(((ArrayList)data["betCommission"])[1]) : 0f);
					SetLabelText(mRightComissionLabel, commission > 0f ? "-" + Convert.ToString(commission * 2f) + "%" : " ");
					if (mBtnCommissionHelpRight)
						mBtnCommissionHelpRight.SetActive(commission > 0f);
					SetLabelText(mRightReputationValueLabel, "+" + ((Convert.ToInt32(((ArrayList)data["reputation"])[1]) < 10000) ? Convert.ToString(((ArrayList)data["reputation"])[1]) : (Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["reputation"])[1]) / 1000f)) + "K")), defaultTextColor);
					SetLabelText(mRightReputationLabel, LocaleManager.GetString("RACE_RESULT_TO_REPUTATION"), defaultTextColor);

					// The right flag is the inverse of isWinner, so exactly one flag shows outside
					// championship challenges.
					if (mRightVictoryFlag != null)
						mRightVictoryFlag.SetActive(!Convert.ToBoolean(data["isWinner"]));
				}

				// These two icons are set outside the championship check. For a bot opponent,
				// local nitro use also counts.
				if (mRightNitroIcon != null)
					mRightNitroIcon.SetActive((data.HasMember("nitroUsed") && Convert.ToBoolean(((IList)data["nitroUsed"])[1])) || (RaceState.mOpponentIsBot && mOpponentCarParams.NitroUsed));

				if (mRightFuelIcon != null)
					mRightFuelIcon.SetActive((data.HasMember("fuelUsed") && Convert.ToBoolean(((IList)data["fuelUsed"])[1])));

				// Social data is applied last so that network names replace the RaceState names
				// written above.
				if (SocialNetwork.Initialized)
				{
					FillResultWindowPlayersInfo();
				}
			}
		}

		/// <summary>
		/// Needs network data for both players; otherwise names and avatars stay unchanged. It
		/// rewrites RaceState.mPlayerName and mOpponentName as first name, newline, last name, so
		/// later Clear calls show these names too.
		/// </summary>
		public void FillResultWindowPlayersInfo()
		{
			if (RaceState.mPlayerNetworkData != null && RaceState.mOpponentNetworkData != null)
			{
				RaceState.mPlayerName = RaceState.mPlayerNetworkData.first_name + "\n" + RaceState.mPlayerNetworkData.last_name;
				RaceState.mOpponentName = RaceState.mOpponentNetworkData.first_name + "\n" + RaceState.mOpponentNetworkData.last_name;

				SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);
				SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);

				LoadAvatar(mLeftAvatarContainer, RaceState.mPlayerNetworkData.photo_small);
				LoadAvatar(mRightAvatarContainer, RaceState.mOpponentNetworkData.photo_small);
			}
		}

		private void LoadAvatar(GameObject spriteObjectAvatar, string image_url) {
			StartCoroutine(WaitForLoadAvatarTexture(spriteObjectAvatar, image_url));
		}

		IEnumerator WaitForLoadAvatarTexture(GameObject container, string image_url) {
			WWW loader;
			// Each call starts a new download; a failed request leaves the previous avatar sprite
			// in place.
			loader = new WWW(image_url);
			yield return loader;
			if (loader.isDone && loader.error == null) {
				// The 1×1 texture is resized by LoadImageIntoTexture to the image's own size.
				Texture2D avatar_texture = new Texture2D(1, 1);
				loader.LoadImageIntoTexture(avatar_texture);
				loader.Dispose();
				// The sprite covers the whole image with its pivot at the bottom-left corner and
				// is then shown at 50×50 in the container.
				Sprite spriteAvatar = Sprite.Create(avatar_texture, new Rect(0f, 0f, avatar_texture.width, avatar_texture.height), new Vector2(0f, 0f));
				container.GetComponent<UI2DSprite>().SetDimensions(50, 50);
				container.GetComponent<UI2DSprite>().sprite2D = spriteAvatar;
			}
		}

		/// <summary>
		/// Activates the window before filling it, so the activeSelf check and the coroutines in
		/// the fill path can run.
		/// </summary>
		public void Show(ExpandoObject data)
		{
			Show();
			FillResults(data);
		}

		public void Show()
		{
			gameObject.SetActive(true);
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
		}

		/// <summary>
		/// Raising FaderHide only when the window is visible pairs each hide with an earlier
		/// FaderShow.
		/// </summary>
		public void Hide()
		{
			if (IsShown)
			{
				gameObject.SetActive(false);
				GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			}
		}

		public bool IsShown
		{
			// activeInHierarchy is false when a parent is inactive, even if this object itself is
			// active.
			get { return gameObject.activeInHierarchy; }
		}

		public void TakeScreenshot()
		{
			if(btnScreenshot != null) {
				btnScreenshot.isEnabled = false;
			}
			
			// On this network type only the auth window is shown and no screenshot is taken, yet
			// the button stays disabled until Clear.
			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.UNITY_SOCIAL_API))
			{
				SocialAuthNeededWindow.Show();
			}
			else
			{
				// The screenshot starts only through the callback, after the album check has
				// finished.
				VKCreatePhotoAlbumConfirmWindow.CheckNeedToCreateAlbum(ReadyToTakeScreenshot);
			}      
		}

		private void ReadyToTakeScreenshot()
		{
			StartCoroutine(DoTakeScreenshot());
		}

		IEnumerator DoTakeScreenshot()
		{
			// ReadPixels must run after the frame has been rendered, otherwise it captures an
			// incomplete image.
			yield return new WaitForEndOfFrame();

			string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
			string post_title = LocaleManager.GetString("RACE_RESULT_POST_TITLE");
			string post_text = LocaleManager.GetString("RACE_RESULT_POST_TEXT");
			// Both the title and the text carry a %game_url% placeholder filled with the
			// network-specific game link.
			post_title = post_title.Replace("%game_url%", game_url);
			post_text = post_text.Replace("%game_url%", game_url);

			UISprite panel = this.transform.FindChild("ResultBack").GetComponent<UISprite>();
			Vector3 pos = ui_camera.WorldToScreenPoint(panel.worldCorners[0]);

			// The whole screen is captured in RGB without mipmaps, not only the result panel.
			Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
			texture.Apply(false);

			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
			{
				(SocialNetwork.Provider as VKProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}
			else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
			{
				(SocialNetwork.Provider as FacebookProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}
			else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
			{
				(SocialNetwork.Provider as OdnoklassnikiProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}

			// The analytics event is sent whichever provider branch ran, including when none
			// matched.
			CyroNor.Analytics.GATracker.TrackEvent("Social", "Boast screenshot", "Race results", 0);

			DestroyTexture(texture);
		}

		/// <summary>
		/// While a widget of that network is open, destruction is retried every two seconds until
		/// it closes, so the widget can still use the texture.
		/// </summary>
		private void DestroyTexture(Texture texture)
		{
			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) && Odnoklassniki.OKWidgets.HasActiveWidget())
			{
				StartCoroutine(DestroyTextureLater(texture));
				return;
			}
			Destroy(texture);
		}

		IEnumerator DestroyTextureLater(Texture texture)
		{
			yield return new WaitForSeconds(2f);
			DestroyTexture(texture);
		}

		/// <summary>
		/// Only human opponents with network data get a popup. The popup is raised at once; when
		/// userInfo is missing a fetch is requested, and the popup receives the same user object.
		/// </summary>
		public void ShowOpponentPopUp() {
			if(!RaceState.mOpponentIsBot && RaceState.mOpponentNetworkData != null) {
				DC_User user = User.GetUser(RaceState.mOpponentNetworkData.id, RaceState.mOpponentNetworkData.network_type.StringID);
				user.SetProfile(RaceState.mOpponentNetworkData, true);
				if(user.userInfo == null) {
					Request.GetUserInfo(RaceState.mOpponentNetworkData.id, RaceState.mOpponentNetworkData.network_type.StringID);
				}
				GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
			}
		}
	}
}
