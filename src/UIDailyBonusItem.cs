/*
 * A day marker that stays active only when its dayID matches the bonus day.
 */
using UnityEngine;

public class UIDailyBonusItem : MonoBehaviour
{
	public int dayID = 0;

	public void SetData(DC_UserDailyMoney data)
	{
		gameObject.SetActive(data.day == dayID);
	}
}
