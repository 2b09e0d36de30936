using UnityEngine;
using System.Collections.Generic;

// Premium window
public class UIVipWindow : GameEvent {
	public UIPanel panel;				// Main panel
	public UIVipPeriod vipPeriod1;		// Vip-Пакет - 1 день
	public UIVipPeriod vipPeriod2;		// Vip-Пакет - 3 дня
	public UIVipPeriod vipPeriod3;		// Vip-Пакет - 7 дней
	public List<UIToggle> toggles;		// Список переключателей

	public int period = 0;				// Выбранный период
	public Color colorSelect;			// Цвет выбранного периода

	// Инициализация
	void Start () {
		// Снимаем ошибку
		toggles[0].value = true;
		panel.alpha = 0;

		SetColor();
	}
	//--------------------------------------

	// Обработка сообщений GameEvent
	public override void OnGameEvent(ClientEvent eName, params object[] args){
		switch(eName){
			// показать форму
			case ClientEvent.VipDialogShow:
				Show();
				break;
			// скрыть форму
			case ClientEvent.VipDialogHide:
			Hide();
			break;
		}
	}
	//--------------------------------------
	
	// Показать форму
	public void Show(){
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
        // This fader show passes false, unlike other windows that pass a close action.
        GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
		// Устанавливаем данные
		vipPeriod1.SetData("0");
		vipPeriod2.SetData("1");
		vipPeriod3.SetData("2");
	}
	//--------------------------------------
	
	// Скрыть
	public void Hide(){
        GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenAlpha>().PlayReverse();
		panel.GetComponent<TweenScale>().PlayReverse();
	}
	//--------------------------------------

	// Выбор периода
	public void SelectPeriod(){
		// period becomes the index of the first ticked toggle, or toggles.Count if none is ticked;
		// for example, the third toggle ticked gives 2.
		period = 0;
		foreach(UIToggle tog in toggles){
			if(tog.value == true) break;
			period++;
		}
		SetColor();
	}
	//--------------------------------------

	// Установка цвета выбранного периода
	private void SetColor(){
		foreach(UIToggle tog in toggles){
			if(tog.value == true){
				tog.GetComponentInChildren<UILabel>().color = colorSelect;
			} else {
				// Toggles that are not selected go back to white.
				tog.GetComponentInChildren<UILabel>().color = new Color(1,1,1);
			}
		}
	}
	
	// Нажатие кнопки "Buy"
	public void Buy(){
		// Запрос на премиум
		Request.PremiumBuy(period);
		Hide();
	}
	//--------------------------------------
}
