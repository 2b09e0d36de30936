/*
 * Caches scene objects for the car shop, the purchase messages, the item buttons and the user
 * panels into static fields by looking each one up by name, then sets their starting visibility.
 * Other code reaches them through the class once Start has run. All of the lookup work happens in
 * Start, and Update is empty.
 */
using UnityEngine;
using CyroNor;

namespace CyroNor.TunerLife
{
	public class ViewGameObject : ServerEventQueueMonoBehaviour
	{
		/// <summary>
		/// These fields are static, so every instance writes the same fields and the last Start to
		/// run wins. They stay null until some instance's Start has run.
		/// </summary>
		public static GameObject mCarShopContainer;
		public static GameObject mPanelLock;
		public static GameObject mSystemMessage;
		public static GameObject mSystemMessageAfterBuy;
		public static GameObject mSystemMessageTextAfterBuy;
		public static GameObject mSystemMessageBuyGadgets;
		public static GameObject mCarShopView;

		/// <summary>
		/// Containers for the front, angle and side car images. All of them start hidden.
		/// </summary>
		public static GameObject mFrontViewCarImageContainer;
		public static GameObject mAngleViewCarImageContainer;
		public static GameObject mSideViewCarImageContainer;
		
		/// <summary>
		/// Shop list items and car-info buy buttons. Start forces the car items and the buy buttons
		/// active.
		/// </summary>
		public static GameObject mCarItem;
		public static GameObject mLimCarItem;
		public static GameObject mPartShopItem;
		public static GameObject mBtnBuy;
		public static GameObject mBtnBuyUnlock;
		
		/// <summary>
		/// The car list item and the buy-car and buy-slot buttons, all hidden at start.
		/// </summary>
		public static GameObject mItemBtnBuyCar;
		public static GameObject mItemBtnBuySlot;
		public static GameObject mItemCar;
		
		/// <summary>
		/// Each purchasable item has a plain button and a Bought variant. Start hides every Bought
		/// variant and leaves the plain buttons as they were found.
		/// </summary>
		public static GameObject mBtnCoffee;
		public static GameObject mBtnCoffeeBought;
		public static GameObject mBtnFuel;
		public static GameObject mBtnFuelBought;
		public static GameObject mBtnNos;
		public static GameObject mBtnNosBought;
		public static GameObject mBtnPaint;
		public static GameObject mBtnPaintBought;
		public static GameObject mBtnTools;
		public static GameObject mBtnToolsBought;
		public static GameObject mBtnVip;
		public static GameObject mBtnVipBought;
		public static GameObject mBtnWrench;
		public static GameObject mBtnWrenchBought;
		public static GameObject mBtnFuelBoughtLabel;
		public static GameObject mBtnNosBoughtLabel;
		
		/// <summary>
		/// The friend buttons are only looked up. Start does not change their state.
		/// </summary>
		public static GameObject mBtnFriend;
		public static GameObject mBtnAddFriend;
		
		/// <summary>
		/// The user panel buttons and the user car grid below are looked up but left as they were
		/// found.
		/// </summary>
		public static GameObject mBtnEnergyUserPanel;
		public static GameObject mBtnCopsUserPanel;
		public static GameObject mBtnFuelUserPanel;
		public static GameObject mBtnTiresUserPanel;
		
		public static GameObject mUserCarsPanelGrid;
		public static GameObject mBtnUserCars;
		
		// User info panel
		public static GameObject mUserActionsPanel;
		public static GameObject mUserActionsPanelUserNameLabel;
		public static GameObject mUserActionsPanelUserLevelLabel;
		public static GameObject mUserActionsPanelAvatar;
		
		/// <summary>
		/// GameObject.Find returns only active objects, so every object named here must be active
		/// when Start runs. A missing one leaves its field null, and for the fields used below, the
		/// SetActive call then throws.
		/// </summary>
		void Start()
		{
			// This field and mCarShopView are both found by the name CarShopView.
			mCarShopContainer = GameObject.Find("CarShopView");
			mPanelLock = GameObject.Find("PanelLock");
			mSystemMessage = GameObject.Find("BuyCarWindowError");
			mSystemMessageTextAfterBuy = GameObject.Find("MessageWindowsAfterBuyCarWindow");
			mSystemMessageAfterBuy = GameObject.Find("AfterBuyCarWindow");
			mSystemMessageBuyGadgets = GameObject.Find("BuyGadgetWindow");
			mCarShopView = GameObject.Find("CarShopView");
			
			mCarItem = GameObject.Find("Car");
			mLimCarItem = GameObject.Find("LimCar");
			mPartShopItem = GameObject.Find("ShopItem");
			// A name containing a slash is searched as a hierarchy path, so BtnBuy must sit under
			// an object named CarInfo.
			mBtnBuy = GameObject.Find("CarInfo/BtnBuy");
			mBtnBuyUnlock = GameObject.Find("CarInfo/BtnBuyUnlock");
			
			mBtnFriend = GameObject.Find("BtnFriend");
			mBtnAddFriend = GameObject.Find("BtnAddFriend");

			mFrontViewCarImageContainer = GameObject.Find("FrontView");
			mAngleViewCarImageContainer = GameObject.Find("AngleView");
			mSideViewCarImageContainer = GameObject.Find("SideView");

			mItemBtnBuyCar = GameObject.Find("ItemBtnBuyCar");
			mItemBtnBuySlot = GameObject.Find("ItemBtnBuySlot");
			mItemCar = GameObject.Find("ItemCar");

			mBtnCoffee = GameObject.Find("BtnCoffee");
			mBtnCoffeeBought = GameObject.Find("BtnCoffeeBought");
			mBtnFuel = GameObject.Find("BtnFuel");
			mBtnFuelBought = GameObject.Find("BtnFuelBought");
			mBtnNos = GameObject.Find("BtnNos");
			mBtnNosBought = GameObject.Find("BtnNosBought");
			mBtnPaint = GameObject.Find("BtnPaint");
			mBtnPaintBought = GameObject.Find("BtnPaintBought");
			mBtnTools = GameObject.Find("BtnTools");
			mBtnToolsBought = GameObject.Find("BtnToolsBought");
			mBtnVip = GameObject.Find("BtnVip");
			mBtnVipBought = GameObject.Find("BtnVipBought");
			mBtnWrench = GameObject.Find("BtnWrench");
			mBtnWrenchBought = GameObject.Find("BtnWrenchBought");
			
			mBtnNosBoughtLabel = GameObject.Find("BtnNosBoughtLabel");
			mBtnFuelBoughtLabel = GameObject.Find("BtnFuelBoughtLabel");

			mBtnEnergyUserPanel = GameObject.Find("BtnEnergyUserPanel");
			mBtnCopsUserPanel = GameObject.Find("BtnCopsUserPanel");
			mBtnFuelUserPanel = GameObject.Find("BtnFuelUserPanel");
			mBtnTiresUserPanel = GameObject.Find("BtnTiresUserPanel");
			
			// This path needs the Grid under Draggable under UserCarsPanel.
			mUserCarsPanelGrid = GameObject.Find("UserCarsPanel/Draggable/Grid");
			mBtnUserCars = GameObject.Find("BtnUserCars");
			
			//User info panel
			mUserActionsPanel = GameObject.Find("UserActionsPanel");
			mUserActionsPanelUserNameLabel = GameObject.Find("UserActionsPanelUserNameLabel");
			mUserActionsPanelUserLevelLabel = GameObject.Find("UserActionsPanelUserLevelLabel");
			// The avatar path ends in the sprite's full object name, spaces and parentheses
			// included, and must match it exactly.
			mUserActionsPanelAvatar = GameObject.Find("UserActionsPanel/Sprite (top_avatar_pic)");
			
			// The deactivation comes after every lookup, because Find can no longer locate an
			// object once it is inactive.
			mItemCar.SetActive(false);
			mItemBtnBuyCar.SetActive(false);
			mItemBtnBuySlot.SetActive(false);
			mCarShopContainer.SetActive(false);
			mPanelLock.SetActive(false);
			mCarShopView.SetActive(false);

			mFrontViewCarImageContainer.SetActive(false);
			mAngleViewCarImageContainer.SetActive(false);
			mSideViewCarImageContainer.SetActive(false);

			// Set active explicitly, unlike the plain item buttons, which are left as found.
			mCarItem.SetActive(true);
			mLimCarItem.SetActive(true);
			
			mBtnBuy.SetActive(true);
			mBtnBuyUnlock.SetActive(true);

			// The Bought variants and the Nos and Fuel bought labels start hidden.
			mBtnCoffeeBought.SetActive(false);
			mBtnFuelBought.SetActive(false);
			mBtnNosBought.SetActive(false);
			mBtnPaintBought.SetActive(false);
			mBtnToolsBought.SetActive(false);
			mBtnVipBought.SetActive(false);
			mBtnWrenchBought.SetActive(false);
			mBtnNosBoughtLabel.SetActive(false);
			mBtnFuelBoughtLabel.SetActive(false);
		}
		
		void Update()
		{
		}
	}
}
