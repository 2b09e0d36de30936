/*
 * Turns touches on this object's collider into OnButtonDown and OnButtonUp messages sent to the
 * object's own components. A touch that begins over the collider is remembered by finger id, so
 * its release sends OnButtonUp wherever the finger is lifted.
 */
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class TouchScreenButton : MonoBehaviour
	{
		public Camera raytrace_camera;
		
		// The finger that pressed this button; its release is sent wherever it is lifted.
		private int mPressedFingerId = -1;
		
		private Camera RaytraceCamera
		{
			get {
				// Falls back to the main camera when no camera is set.
				return raytrace_camera != null ? raytrace_camera : Camera.main;
			}
		}
		
		
		private void Update()
		{
			foreach(Touch tcurTouch in Input.touches)
			{
				if((tcurTouch.phase == TouchPhase.Ended || tcurTouch.phase == TouchPhase.Canceled) && tcurTouch.fingerId == mPressedFingerId)
				{
					mPressedFingerId = -1;
					OnPressedUp();
				}
				else if(tcurTouch.phase == TouchPhase.Began || tcurTouch.phase == TouchPhase.Ended || tcurTouch.phase == TouchPhase.Canceled)
				{
					// Touches that begin, and releases by other fingers, are tested with a ray
					// from the touch point. Only the nearest hit counts, so another collider in
					// front hides this button.
					Ray tcurRay = RaytraceCamera.ScreenPointToRay(new Vector3(tcurTouch.position.x, tcurTouch.position.y));
					
					RaycastHit tcurRaycastHit;
					if(Physics.Raycast(tcurRay, out tcurRaycastHit))
					{
						if(tcurRaycastHit.collider == GetComponent<Collider>())
						{
							// A different finger lifted over the button also sends OnButtonUp,
							// without changing the remembered finger.
							if(tcurTouch.phase == TouchPhase.Began)
							{
								mPressedFingerId = tcurTouch.fingerId;
								OnPressedDown();
							}
							else
								OnPressedUp();
						}
					}
				}
			}
		}
		
		
		protected void OnPressedDown()
		{
			SendMessage("OnButtonDown");
		}
		
		protected void OnPressedUp()
		{
			SendMessage("OnButtonUp");
		}
	}
}
