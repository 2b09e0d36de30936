/*
 * Connects an on-screen throttle button to the player car: press and release switch the Animator's
 * "pressing" flag and set the car controller's Throttle.
 */
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class ThrottlePedal : MonoBehaviour
	{
		private Animator mAnimator = null;
		private CarPlayerController mCarPlayerController = null;

		private readonly int ANIMATOR_VAR_PRESED = Animator.StringToHash("pressing");

		void Start()
		{
			mAnimator = this.gameObject.GetComponent<Animator>();

			GameObject car_player = GameObject.Find("CarPlayer");
			if (car_player != null)
			{
				mCarPlayerController = car_player.GetComponent<CarPlayerController>();
			}
		}

		public void OnButtonDown()
		{
			HandlePress(true);
		}

		public void OnButtonUp()
		{
			HandlePress(false);
		}

		private void HandlePress(bool pressed)
		{
			if (mAnimator != null)
			{
				mAnimator.SetBool(ANIMATOR_VAR_PRESED, pressed);
			}

			// Throttle changes only when RaceState.mRaceReady is set, while the animation follows
			// every press.
			if (mCarPlayerController != null && RaceState.mRaceReady)
			{
				mCarPlayerController.Throttle = pressed;
			}
		}
	}
}
