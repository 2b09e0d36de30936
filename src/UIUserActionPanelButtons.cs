/*
 * Slides a button strip open or closed by animating the panel's clip region each frame, alongside
 * the back and button tweens that Toggle starts.
 */
using UnityEngine;

public class UIUserActionPanelButtons : MonoBehaviour
{
	public UIPanel panel;
	public TweenWidth back;
	public TweenPosition button;
	public float speedTween = 100.0f;
	private float _speedTween = 0f;
	
	private Vector2 startClipOffset;
	private Vector4 startBaseClip;

	void Start ()
	{
		startClipOffset = panel.clipOffset;
		startBaseClip = panel.baseClipRegion;
	}

	public void Toggle()
	{
		// An offset of zero means collapsed, so the strip expands; otherwise it collapses.
		if (panel.clipOffset.x == 0)
		{
			_speedTween = speedTween;
			back.PlayReverse();
			button.PlayReverse();
		}
		else
		{
			_speedTween = -speedTween;
			back.PlayForward();
			button.PlayForward();
		}
	}
	
	void Update ()
	{
		if (_speedTween == 0) return;
		
		Vector2 clipOffset = panel.clipOffset;
		Vector4 baseClip = panel.baseClipRegion;
		// The offset moves half as fast as the width grows, keeping the clip's left edge fixed. At
		// speed 100 and 0.02 s, the width grows by 2 and the offset by 1.
		clipOffset.x += _speedTween*Time.deltaTime/2;
		baseClip.z += _speedTween*Time.deltaTime;
		// Motion stops either fully collapsed at zero width or fully open at the clip stored in
		// Start.
		if (clipOffset.x < 0)
		{
			_speedTween = 0;
			clipOffset.x = 0;
			baseClip.z = 0;
		}
		if (clipOffset.x > startClipOffset.x)
		{
			_speedTween = 0;
			clipOffset = startClipOffset;
			baseClip = startBaseClip;
		}

		panel.clipOffset = clipOffset;
		panel.baseClipRegion = baseClip;
	}
}
