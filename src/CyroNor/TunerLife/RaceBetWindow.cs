/*
 * Reads the chosen bet from the popup list, splits it into an amount and a currency, and stores
 * them in Global with the distance choice before starting the race.
 */
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class RaceBetWindow : MonoBehaviour
	{
		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		protected bool mBetEUR = false;
		protected int mBet = 1000;

		void OnBtnDistanceClick()
		{
			string value = GameObject.Find("BetPopupList").GetComponent<UIPopupList>().value;
			if (value != "Спонсорский")
			{
				mBetEUR = value.IndexOf("EUR") >= 0;
				// Only the text before " EUR" or " RUR" is parsed, so "1000 EUR" gives 1000. The
				// fixed entry checked above means no bet.
				mBet = System.Convert.ToInt32(mBetEUR ? value.Remove(value.IndexOf(" EUR")) : value.Remove(value.IndexOf(" RUR")));
			}
			else
			{
				mBetEUR = false;
				mBet = 0;
			}
			
			Global.race_distance_long = this.name == "Btn402";
			Global.Server.Race.championship_challenge = false;
			Global.race_bet = mBet;
			Global.race_bet_eur = mBetEUR;

			Global.Server.Race.Active = true;
		}
	}
}
