/*
 * Loading overlay that fades its panel in on ScreenLoaderShow and out on ScreenLoaderHide. It
 * starts hidden because Start plays the fade in reverse.
 */
using UnityEngine;
using CyroNor.TunerLife;

// Окно-загрузчик
public class UIScreenLoader : GameEvent {
	public UIPanel panel;
	
	//--------------------------------------
	// STANDARD METHODS
	//--------------------------------------

	// Инициализация
	void Start () {
		Hide();
	}
	//--------------------------------------
	
	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------

	// Обработка сообщений GameEvent
	public override void OnGameEvent(ClientEvent eName, params object[] args){
		switch(eName){
			// Показать форму
			case ClientEvent.ScreenLoaderShow:
				Show();
				break;
			// Скрыть форму
			case ClientEvent.ScreenLoaderHide:
				Hide();
				break;
		}
	}
	//--------------------------------------

	// Показать форму
	public void Show(){
		// Only alpha is tweened, so the overlay fades without any scale animation.
		panel.GetComponent<TweenAlpha>().PlayForward();
	}
	//--------------------------------------
	
	// Скрыть форму
	public void Hide(){
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	//--------------------------------------
}
