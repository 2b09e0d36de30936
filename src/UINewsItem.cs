using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// One page of the news window, for one calendar entry: its title, text and picture come from
/// the entry's type, e.g. "payment.money" shows NEWS_PAYMENT_MONEY_TITLE and _TEXT and the
/// picture news/payment.money.png.
/// </summary>
public class UINewsItem : MonoBehaviour
{
	public UILabel labelTitle;
	public UILabel labelText;
	public UITexture picture;

	public int index;
	public UIGrid mGrid;

	void Start()
	{
		// The pages are laid out once they all exist; the window scrolls to a page's position.
		if (mGrid != null)
			mGrid.Reposition();
	}

	/// <summary>
	/// A tap on the page turns the window to it.
	/// </summary>
	void OnClick()
	{
		GameEventDispatcher.GameEvent(ClientEvent.WindowNewsItemSet, this);
	}

	/// <summary>
	/// %price% in the text is the entry's sale price.
	/// </summary>
	public void SetData(DC_GlobalInfo info)
	{
		string key = "NEWS_" + info.type.Replace('.', '_').ToUpperInvariant();
		labelTitle.text = LocaleManager.GetString(key + "_TITLE");
		labelText.text = LocaleManager.GetString(key + "_TEXT").Replace("%price%", info.param != null ? info.param.price.ToString() : string.Empty);
		ImageLoader.Load(AppConfig.AssetsPath + "news/" + info.type + ".png", picture);
	}
}
