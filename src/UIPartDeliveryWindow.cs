/*
 * Part-delivered notice. The show event fills localized title and text, tweens the panel in, plays
 * its sound when sound is on, and raises the fader along with Hide as a callback. No hide event is
 * handled; closing goes through Hide, which lowers the fader and reverses both tweens.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

// Delivery window
public class UIPartDeliveryWindow : GameEvent {
  public UIPanel panel; // Message panel

  public UILabel labelTitle;     // Message title
  public UILabel labelMessage;   // Message text

  //--------------------------------------
  // PUBLIC METHODS
  //--------------------------------------

  // Событие: скрыть форму
  private void Start () {
    // Fully transparent at start, so the panel stays invisible until the first forward tween.
    panel.alpha = 0;
  }
  //--------------------------------------

  // Processing GameEvent messages
  public override void OnGameEvent(ClientEvent eName, params object[] args){
    switch(eName){
      // Показать сообщение
      case ClientEvent.PartDeliveryWindowShow:
        Show();
        break;
    }
  }
  //--------------------------------------

  // Отобразить сообщение
  public void Show(){
    labelTitle.text   = LocaleManager.GetString("MSG_ITEM_DELIVERED_HEADER");
    labelMessage.text = LocaleManager.GetString("MSG_ITEM_DELIVERED_TEXT");
    
    panel.GetComponent<TweenAlpha>().PlayForward();
    panel.GetComponent<TweenScale>().PlayForward();
    if(MainApp.sound)
        panel.GetComponent<AudioSource>().Play();

    // Hide is passed with the fader request as a System.Action for the fader's handler to use.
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
