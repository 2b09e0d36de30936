using UnityEngine;
using CyroNor.Utils;

/// <summary>
/// Shows the locale string of its key on the UILabel beside it. The key is the label's own text
/// when none is set, so a label written as "BTN_OK" shows the BTN_OK string once it is loaded.
/// </summary>
public class LocaleLabel : MonoBehaviour
{
	public string key;

	private UILabel mLabel;

	void Awake()
	{
		mLabel = GetComponent<UILabel>();
		if (string.IsNullOrEmpty(key))
			key = mLabel.text;
	}

	void Start()
	{
		SetText();
	}

	/// <summary>
	/// A key the locale lacks leaves the text as it is, unless keepWhenMissing is false: then the
	/// key itself is shown, as LocaleManager gives it.
	/// </summary>
	public void SetText(bool keepWhenMissing = true)
	{
		string text = LocaleManager.GetString(key);
		if (text != key || !keepWhenMissing)
			mLabel.text = text;
	}
}
