// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale, TweenWidth) and UISpriteAnimation: a play jumps to its end value.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	bool mForward = true;
	bool mPlaying;

	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	// Applies the end value of the direction at once; the next frame ends the play and runs onFinished.
	public void Play(bool forward)
	{
		mForward = forward;
		mPlaying = true;
		enabled = true;
		Sample(forward);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	// Back to the beginning of the current direction (a running play starts over from there).
	public void ResetToBeginning()
	{
		Sample(!mForward);
	}

	void Update()
	{
		if (!mPlaying)
			return;
		mPlaying = false;
		Sample(mForward);
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	void Sample(bool atEnd)
	{
		mFactor = atEnd ? 1f : 0f;
		Apply(atEnd);
	}

	protected abstract void Apply(bool atEnd);
}

// Fades the widget or panel on its object; by default from hidden to shown.
public class TweenAlpha : UITweener
{
	public float from = 0f;
	public float to = 1f;

	float mAlpha = 1f;

	public float alpha
	{
		get
		{
			UIRect rect = GetComponent<UIRect>();
			return rect != null ? rect.alpha : mAlpha;
		}
		set
		{
			UIRect rect = GetComponent<UIRect>();
			if (rect != null)
				rect.alpha = value;
			mAlpha = value;
		}
	}

	protected override void Apply(bool atEnd)
	{
		alpha = atEnd ? to : from;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	protected override void Apply(bool atEnd)
	{
		transform.localPosition = atEnd ? to : from;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Apply(bool atEnd)
	{
		transform.localScale = atEnd ? to : from;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void Apply(bool atEnd)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			widget.width = atEnd ? to : from;
	}
}

// Cycles a sprite's frames; nothing is drawn, so it keeps only its place in the cycle.
public class UISpriteAnimation : MonoBehaviour
{
	int mIndex;

	public void ResetToBeginning()
	{
		mIndex = 0;
	}
}
