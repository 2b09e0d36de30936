/*
 * Connects a UI nitro button to the player car: on press it asks the CarPlayer object's controller
 * to fire nitro. The "pressing" animator trigger plays only if that succeeds.
 */
using UnityEngine;

namespace CyroNor.TunerLife
{
    public class NitroButton : MonoBehaviour
    {
        private Animator mAnimator;
        private CarPlayerController mCarPlayerController;

        private readonly int  ANIMATOR_VAR_PRESED = Animator.StringToHash("pressing");

		// Use this for initialization
		void Start ()
        {
           
            mAnimator = this.gameObject.GetComponent<Animator> ();
            GameObject car_player_object = GameObject.Find("CarPlayer");
            if (car_player_object != null)
            {
                mCarPlayerController = car_player_object.GetComponent<CarPlayerController>();
            }    
        }
		
		public void OnButtonDown()
        {
            // UseNitro returns false when nitro is spent or not allowed, so the animation plays
            // only on a real activation.
            if (mCarPlayerController != null && mCarPlayerController.UseNitro())
            {
                if (mAnimator != null)
                {
                    mAnimator.SetTrigger(ANIMATOR_VAR_PRESED);
                }
            }
        }

        public void OnButtonUp()
        {
            
        }
    }
}
