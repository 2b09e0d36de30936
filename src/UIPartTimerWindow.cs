/*
 * Part-installing notice. The show event fills localized title and text, tweens the panel in and
 * raises the fader with Hide as a callback. No hide event is handled; Hide lowers the fader and
 * reverses the scale and alpha tweens.
 */
using UnityEngine;
using CyroNor.Utils;

// 'Part installing' window with countdown
public class UIPartTimerWindow : GameEvent {
  public UIPanel panel; // Message panel

  public UILabel labelTitle;     // Message title
  public UILabel labelMessage;   // Message text

  //--------------------------------------
  // PUBLIC METHODS
  //--------------------------------------

  // Событие: скрыть форму
  private void Start () {
    // Fully transparent at start, so nothing shows before the first forward tween.
    panel.alpha = 0;
  }
  //--------------------------------------

  // Processing GameEvent messages
  public override void OnGameEvent(ClientEvent eName, params object[] args){
    switch(eName){
      // Показать сообщение
      case ClientEvent.PartTimerWindowShow:
        Show();
        break;
    }
  }
  //--------------------------------------

  // Отобразить сообщение
  public void Show(){
    labelTitle.text   = LocaleManager.GetString("MSG_ITEM_INSTALLING_HEADER");
    labelMessage.text = LocaleManager.GetString("MSG_ITEM_INSTALLING_TEXT");
    
    panel.GetComponent<TweenAlpha>().PlayForward();
    panel.GetComponent<TweenScale>().PlayForward();

    // Hide is handed to the fader's handler as the callback for this window.
    GameEventDispatcher.GameEvent(ClientEvent.FaderShow, new System.Action(Hide));
  }
  //--------------------------------------

  // Скрыть
  public void Hide(){
    GameEventDispatcher.GameEvent(ClientEvent.FaderHide);

    panel.GetComponent<TweenScale>().PlayReverse();
    panel.GetComponent<TweenAlpha>().PlayReverse();
  }
  //--------------------------------------
}
