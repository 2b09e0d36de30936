/*
 * Message dialog driven by game events. A show event fills the title and text from a DC_Message
 * and fades in the panel and fader, optionally keeping a callback. A hide event runs that callback
 * once and fades everything out. It also opens the wallet when the shown message's error was
 * "notEnoughMoney".
 */
using UnityEngine;

// Game message window
public class UIMessageWindow : GameEvent {
  public UIPanel panel;             // Message panel
  public UIPanel panelFader;        // Fader
  public UILabel labelTitle;        // Message title
  public UILabel labelMessage;      // Message text

  private System.Action callBack;   // Callback function
  private DC_Message dataMessage;   // Сообщение

  //--------------------------------------
  // PUBLIC METHODS
  //--------------------------------------

  // Событие: скрыть форму
  private void Start () {
    panel.alpha = 0;
    panelFader.alpha = 0;
  }
  //--------------------------------------

  // Processing GameEvent messages
  public override void OnGameEvent(ClientEvent eName, params object[] args){
    switch(eName){
      // Показать сообщение
      case ClientEvent.WindowMessageShow:
        // The callback in the second argument is stored after Show and kept for the next Hide;
        // without one, any earlier stored callback stays.
        Show((DC_Message)args[0]);
        if(args.Length > 1)
          callBack = (System.Action)args[1];
        break;
      // скрыть сообщение
      case ClientEvent.WindowMessageHide:
        Hide();
        break;
    }
  }
  //--------------------------------------

  // Отобразить сообщение
  public void Show(DC_Message data){
    dataMessage = data;
    
    panel.GetComponent<TweenAlpha>().PlayForward();
    panel.GetComponent<TweenScale>().PlayForward();
    panelFader.GetComponent<TweenAlpha>().PlayForward();
    labelTitle.text   = data.title;
    labelMessage.text = data.text;
  }
  //--------------------------------------

  // Скрыть
  public void Hide(){
    // callback
    if(callBack != null)
      callBack();
    // Cleared so that each stored callback runs at most once.
    callBack = null;

    panelFader.GetComponent<TweenAlpha>().PlayReverse();
    panel.GetComponent<TweenScale>().PlayReverse();
    panel.GetComponent<TweenAlpha>().PlayReverse();

    // Needs an earlier Show, since dataMessage is set only there.
    if(dataMessage.error == "notEnoughMoney"){
      GameEventDispatcher.GameEvent(ClientEvent.WalletShow);
    }
  }
  //--------------------------------------
}
