/*
 * Generic yes/no dialog: a DC_DialogData sent with WindowDialogShow fills the title, text, price,
 * icon and button labels. The Yes or No button runs the matching callback and then closes. The
 * icon comes from a texture or, failing that, is loaded from a URL.
 */
using UnityEngine;
using System;

[Serializable]
public class DC_DialogData
{
	public string title;
	public string text;
	public string price;
	public Texture icon;
	public string iconUrl;
	public string textYes;
	public string textNo;
    /// <summary>
    /// Either callback may be null; the button then just closes the dialog.
    /// </summary>
    public Action callBackYes;
    public Action callBackNo;
    public bool iconBorder = true;
}

public class UIDialogWindow : GameEvent
{
	public UIPanel panel;
	public UIPanel panelFader;
	
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelPrice;
	public UITexture icon;
    public GameObject iconBorder;
	public UILabel labelYes;
	public UILabel labelNo;
	
	DC_DialogData data;
	
	// Use this for initialization
	void Start ()
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.WindowDialogShow:
			data = (DC_DialogData)args[0];
			Show();
			break;
		case ClientEvent.WindowDialogHide:
			Hide();
			break;
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		panelFader.gameObject.SetActive(true);
		panelFader.GetComponent<TweenAlpha>().PlayForward();
		
		labelTitle.text = data.title;
		labelMessage.text = data.text;
		labelPrice.text = data.price;
		
		// Prices containing the localized euro string get the NGUI color prefix; other prices show
		// plain.
		if (!string.IsNullOrEmpty(data.price) && data.price.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
		{
			labelPrice.text = "[01bdfe]" + labelPrice.text;
		}
		
		if (data.icon != null)
		{
			icon.mainTexture = data.icon;
			// The texture's own size becomes the widget size, e.g. a 128x128 texture gives a
			// 128x128 icon.
			icon.width = data.icon.width;
			icon.height = data.icon.height;
		}
		else if (!string.IsNullOrEmpty(data.iconUrl))
		{
			icon.mainTexture = null;
            // The size is zeroed so nothing shows until ImageLoader delivers the picture; with
            // neither icon nor URL, the previous dialog's icon stays.
            icon.width = 0;
            icon.height = 0;
			ImageLoader.Load(data.iconUrl, icon, true);
		}

        iconBorder.SetActive(data.iconBorder);

		labelYes.text = data.textYes;
		labelNo.text = data.textNo;
	}
	
	public void Hide()
    {
        // graduall closing window
        Close();
	}
    private void Close()
    {
        panelFader.GetComponent<TweenAlpha>().PlayReverse();
        panel.GetComponent<TweenScale>().PlayReverse();
        panel.GetComponent<TweenAlpha>().PlayReverse();
    }
	
	public void Yes()
    {
        // call passed method
		if (data.callBackYes != null)
		{
			data.callBackYes();
		}
        Close();
	}
	
	public void No()
    {
        // call passed method
		if (data.callBackNo != null)
		{
			data.callBackNo();
		}
        Close();
	}
}
