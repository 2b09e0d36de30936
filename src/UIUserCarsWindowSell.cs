/*
 * Car-sale confirmation. The show event stores a DC_CarData; Show activates the panel, tweens it
 * in and fills a localized question with the car's name and sale price. Sell sends a sell request
 * with the car's id and then hides the dialog.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

// Sell car window
public class UIUserCarsWindowSell : GameEvent {

    public UIPanel panel;           // main panel
    public UILabel labelText;       // Message
    public UILabel labelPrice;      // Price

    //--------------------------------------
    // STANDARD METHODS
    //--------------------------------------

    // Initialising
    private void Start () {
            panel.alpha = 0;
    }
    //--------------------------------------

    DC_CarData car = null;	// Car data

    //--------------------------------------
    // PUBLIC METHODS
    //--------------------------------------

    // Process GameEvents
    public override void OnGameEvent(ClientEvent eName, params object[] args){
        switch(eName){
            case ClientEvent.UserCarsWindowSellShow:
                car = (DC_CarData)args[0];
                Show();
                break;
            case ClientEvent.UserCarsWindowSellHide:
                Hide();
                break;
        }
    }
    //--------------------------------------

    // Show form
    public void Show(){
		// The panel object is activated before tweening; Hide only reverses the tweens and leaves
		// the object active.
		panel.gameObject.SetActive(true);
        panel.GetComponent<TweenAlpha>().PlayForward();
        panel.GetComponent<TweenScale>().PlayForward();

		// Sell price
		string price = TextUtil.GetPrice(car);

        // Text
        string msg = LocaleManager.GetString("CARSHOP_SURE_SELL");
        msg = msg.Replace("%carname%", car.name);
        msg = msg.Replace("%price%", price);

        // Placeholders are replaced in turn, e.g. "Sell %carname% for %price%?" with car "Mini"
        // and price "500" reads "Sell Mini for 500?".
        labelText.text = LocaleManager.GetString("CARSHOP_SURE_SELL")
			.Replace("%carname%", car.name)
			.Replace("%price%", price);

		// The price shows only inside the question, so the separate price label is cleared.
		labelPrice.text = string.Empty;
    }
    //--------------------------------------

    // Hide form
    public void Hide(){
        panel.GetComponent<TweenScale>().PlayReverse();
        panel.GetComponent<TweenAlpha>().PlayReverse();
    }
    //--------------------------------------

    // Sell car
    public void Sell(){
        // Needs an earlier show event, since car is set only there.
        Request.ShopSellCar(car.id);
        Hide();
    }
    //--------------------------------------

}
