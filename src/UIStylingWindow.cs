/*
 * Purchase dialog for a paint or disk styling part. The show event stores a DC_ShopPart; Show then
 * fills the name, note, price and button captions, raises the fader, and shows either the part's
 * full icon or one loaded from a URL built using the static styling state. Buy sends a shop
 * request for the part, logs an analytics event, resets Player.buyItemID and hides.
 */
using UnityEngine;
using CyroNor.Utils;
using CyroNor.TunerLife;
using CyroNor.Analytics;

// который показывается при покупке наклейки/диска
public class UIStylingWindow : GameEvent {
	/// <summary>
	/// %model% is replaced by folder and id, e.g. "colors/full" with colorID 12 gives
	/// "colors/full12.png", appended to AppConfig.ClientPath.
	/// </summary>
	private const string IMAGE_PATH = "%model%.png";

	public UIPanel panel;					// фон-виджет
	public UILabel labelTitle;				// заголовок
	public UILabel labelMessage;			// вопрос на покупку
	public UILabel labelPrice;				// цена
    public UITexture icon;					// Аватар авто
	
    public UILabel labelYes;					// кнопка Токупить
    public UILabel labelNo;					// кнопка Закрыть
	
	private DC_ShopPart part;				// Данные покупаемой детали
	
	/// <summary>
	/// Static, so one value is shared by all instances; Show uses it to pick the icon folder.
	/// </summary>
	public static StylingState state;

    /// <summary>
    /// A field, not reset between calls: if state is neither Paints nor Disks, Show uses the name
    /// left from the previous call.
    /// </summary>
    private string iconName;
	
	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------

	// Событие: скрыть форму
	private void Start () {
		panel.alpha = 0;
	}
	//--------------------------------------

	// Обработка сообщений GameEvent
	public override void OnGameEvent(ClientEvent eName, params object[] args){
		switch(eName){
		// показать форму
		case ClientEvent.StylingDialogShow:
			part = (DC_ShopPart)args[0];
			Show();
			break;
		// скрыть форму
		case ClientEvent.StylingDialogHide:
			Hide();
			break;
		}
	}
	//--------------------------------------
	
	// Показать форму
	public void Show(){
		panel.GetComponent<TweenAlpha>().PlayForward();
        panel.GetComponent<TweenScale>().PlayForward();

        GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		labelTitle.text = part.name;
		labelMessage.text = part.note; 
		labelPrice.text = TextUtil.GetPrice(part.attrs);
		// A price containing the localized euro string gets an NGUI colour tag in front, so it
		// renders in that colour.
		if(!string.IsNullOrEmpty(labelPrice.text) && labelPrice.text.Contains(LocaleManager.GetString("MONEY_EUR"))){
			labelPrice.text = "[01bdfe]" + labelPrice.text;
		}
        // A preloaded full icon is used directly; otherwise the image is requested through
        // ImageLoader from the built URL.
        if (part.iconFull != null)
        {
            icon.mainTexture = part.iconFull;
        }
        else
        {

            // иконка
            if (state == StylingState.Paints)
            {
                iconName = "colors/full" + part.attrs.colorID;
            }

            if (state == StylingState.Disks)
            {
                iconName = "disks/full" + part.attrs.diskID;
            }

            string url = AppConfig.ClientPath + IMAGE_PATH.Replace("%model%", iconName);

            ImageLoader.Load(url, icon, true);
        }

		labelYes.text = LocaleManager.GetString("BTN_MSG_WINDOW_BUY");
		labelNo.text = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
	}
	//--------------------------------------
	
	// Скрыть
	public void Hide(){
        GameEventDispatcher.GameEvent(ClientEvent.FaderHide);

		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	//--------------------------------------

	public void Buy(){
		// Запрос на покупку детали
		Request.ShopBuy(part.itemid);
		GATracker.TrackEvent("Common", "Draw", "Draw saved", 0);
		
		Player.buyItemID = 0;
		Hide();
	}
	//--------------------------------------
}
