/*
 * Fits the camera's viewport, from the bottom-left, to the span between two corner transforms.
 * Update runs only once something enables the component, and it disables the component again after
 * the first successful fit.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]

public class PhotoMagazineCameraSize : MonoBehaviour 
{
	private Camera mCamera;

	public Transform corner1;
	public Transform corner2;

	void Awake() {
		mCamera = GetComponent<Camera>();
		this.enabled = false;
	}

	void Update() {
		this.enabled = !UpdateSize();
	}

	
	public bool UpdateSize()
	{
		if(corner1 != null && corner2 != null)
		{
			Vector3 corner1Point = mCamera.WorldToViewportPoint(corner1.position);
			Vector3 corner2Point = mCamera.WorldToViewportPoint(corner2.position);
			mCamera.rect = new Rect(0.0f, 0.0f, Mathf.Abs(corner2Point.x-corner1Point.x), Mathf.Abs(corner2Point.y-corner1Point.y));
			// Viewport points change with the rect, so the corners are measured again and the
			// height is capped at 1.
			corner1Point = mCamera.WorldToViewportPoint(corner1.position);
			corner2Point = mCamera.WorldToViewportPoint(corner2.position);
			mCamera.rect = new Rect(0.0f, 0.0f, Mathf.Abs(corner2Point.x-corner1Point.x), Mathf.Min(1.0f,Mathf.Abs(corner2Point.y-corner1Point.y)));
			
			return true;
		}
		
		return false;
	}
}
