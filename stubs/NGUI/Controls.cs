// Stand-in for NGUI's controls and their callbacks (EventDelegate, UIButtonColor, UIButton, UIToggle, UIProgressBar, UISlider, UIInput, UIPopupList, UIPlaySound).
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null && del.mCallback != null)
				del.mCallback();
		}
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	State mState;

	public void SetState(State state, bool instant)
	{
		mState = state;
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	public bool isEnabled
	{
		get { return enabled; }
		set
		{
			enabled = value;
			SetState(value ? State.Normal : State.Disabled, true);
		}
	}

	// NGUI's touch handling sends OnClick to the tapped object; an enabled button runs its delegates.
	void OnClick()
	{
		if (isEnabled)
			EventDelegate.Execute(onClick);
	}
}

public class UIToggle : MonoBehaviour
{
	public bool startsActive;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;
	bool mStarted;

	// Before Start the value is the starting state; Start applies it and runs onChange.
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted)
				startsActive = value;
			else if (mIsActive != value)
			{
				mIsActive = value;
				EventDelegate.Execute(onChange);
			}
		}
	}

	void Start()
	{
		if (mStarted)
			return;
		mStarted = true;
		mIsActive = !startsActive;
		value = startsActive;
	}

	// A tap on the checkbox switches it.
	void OnClick()
	{
		value = !value;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue == value)
				return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public string value = "";
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value)
				return;
			mSelectedItem = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;

	public void Play()
	{
		NGUITools.PlaySound(audioClip);
	}
}
