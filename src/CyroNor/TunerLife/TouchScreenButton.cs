using UnityEngine;

namespace CyroNor.TunerLife
{
	/// <summary>
	/// Forwards touches on this object's collider to OnButtonDown and OnButtonUp through
	/// SendMessage on the same object.
	/// </summary>
	public class TouchScreenButton : MonoBehaviour
	{
		public Camera raytrace_camera;
		
		
		private Camera RaytraceCamera
		{
			get {
				return raytrace_camera != null ? raytrace_camera : Camera.main;
			}
		}
		
		
		private void Update()
		{
			foreach(Touch tcurTouch in Input.touches)
			{
				// Moved and Stationary phases are ignored, so a press is only reported when it
				// starts and when it ends or is cancelled.
				if(tcurTouch.phase == TouchPhase.Began || tcurTouch.phase == TouchPhase.Ended || tcurTouch.phase == TouchPhase.Canceled)
				{
					Ray tcurRay = RaytraceCamera.ScreenPointToRay(new Vector3(tcurTouch.position.x, tcurTouch.position.y));
					
					RaycastHit tcurRaycastHit;
					if(Physics.Raycast(tcurRay, out tcurRaycastHit))
					{
						// Only the first collider the ray hits counts, so anything in front of
						// this collider blocks the press.
						if(tcurRaycastHit.collider == GetComponent<Collider>())
						{
							if(tcurTouch.phase == TouchPhase.Began)
								OnPressedDown();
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
