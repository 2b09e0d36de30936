/*
 * Holds fixed analytics names as public string constants: one set of category names and one set of
 * action names. The class has no state or methods, and nothing here ties an action to a category.
 */
namespace CyroNor.Analytics
{
	public class StatEvents
	{
		/// <summary>
		/// These are const, so each value is copied into every compiled caller; another assembly
		/// sees a changed value only after it is rebuilt.
		/// </summary>
		public const string CATEGORY_COMMON = "Common";
		public const string CATEGORY_CONNECT = "Connect";
		public const string CATEGORY_PAGE = "Page";
		public const string CATEGORY_RACE = "Race";
		public const string CATEGORY_SHOP = "Shop";
		public const string CATEGORY_BANK = "Bank";
		public const string CATEGORY_SOCIAL = "Social";
		public const string CATEGORY_GAMBLE = "Gamble";
		public const string CATEGORY_QUESTS = "Quests";
		public const string CATEGORY_TUTORIAL = "Tutorial";
		public const string CATEGORY_OFFERS = "Offers";

		// Frequent actions

		public const string ACTION_CONNECT_ATTEMPT = "Attempt to connect"; // shows attempts to connect to game server, label is number of attempt
		public const string ACTION_CONNECT_SUCCSEEDED = "Connection succeeded"; // shows successful attempts to connect to game server, label is number of attempt

		public const string ACTION_SESSION = "Session"; // shows how long the user was logged in 

		public const string ACTION_LOGIN = "Login"; // user logged in
		public const string ACTION_LOGIN_FAILED = "Login failed"; // user failed to log in

		public const string ACTION_OPEN = "Open"; // user opened some window

		public const string ACTION_OTHER_GARAGE_ACTION = "Other garage action"; 

		public const string ACTION_STEAL = "Steal";
        public const string ACTION_BUY = "Buy";
		public const string ACTION_SELL = "Sell";

		public const string ACTION_RACE = "Race"; // quick race, initiated by the User
		/// <summary>
		/// Finish events are separate strings from their start events: ACTION_RACE pairs with
		/// ACTION_RACE_FINISHED, and the championship constants form a second pair.
		/// </summary>
		public const string ACTION_RACE_FINISHED = "Race finished";
		public const string ACTION_CHAMPOINSHIP_RACE = "Championship Race";
		public const string ACTION_CHAMPOINSHIP_RACE_FINISHED = "Championship Race Finished";

		public const string ACTION_DRAW = "Draw";

		// Paid actions

		public const string ACTION_REAPIR_ALL = "Repair all";

		/// <summary>
		/// Apply and revert are two distinct values, so each is counted under its own name.
		/// </summary>
		public const string ACTION_CPU_APPLY = "CPU apply";
		public const string ACTION_CPU_REVERT = "CPU revert";

		public const string ACTION_RPM_UNLOCK = "RPM unlock";
		public const string ACTION_RPM_CHANGE = "RPM change";

		public const string ACTION_MAX_SPEED_CHANGE = "Max Speed change";

		public const string ACTION_TRANSMISSION_CHANGE = "Transmission change";

		/// <summary>
		/// Differs from ACTION_BALANCE_INCREASED only in word order; these are two separate event
		/// names, so mixing them up at a call site merges nothing and simply logs the other event.
		/// </summary>
		public const string ACTION_INCREASE_BALANCE = "Increase balance";

		public const string ACTION_BALANCE_INCREASED = "Balance increased";
		
		/// <summary>
		/// All three invite values begin with "Invite", so a prefix match on the text would catch
		/// every one of them.
		/// </summary>
		public const string ACTION_INVITE = "Invite";
		public const string ACTION_INVITE_INACTIVE = "Invite inactive";
		public const string ACTION_INVITE_REWARD = "Invite reward";

		public const string ACTION_GAMBLE_ROLL = "Gamble roll";

		public const string ACTION_WALL_POST = "Wall post";
		
		public const string ACTION_BOAST_OFFER = "Boast offer";
		/// <summary>
		/// The text sent is "Boast screenshot", and that is what any grouping by value sees.
		/// </summary>
		public const string ACTION_BOATS_SCREENSHOT = "Boast screenshot";
		public const string ACTION_BOAST_QUEST_COMPLETE = "Boast quest complete";
		
		public const string ACTION_CAR_UNLOCK = "Car unlock";
		
		public const string ACTION_QUEST_COMPLETED = "Quest completed";

		public const string ACTION_ITEM_FAST_INSTALL = "Item fast install";
        public const string ACTION_ITEM_UPGRADE = "Item upgrade";

		public const string ACTION_NOT_ENOUGH_ENERGY_SHOWN = "Not enough energy shown";
		
		public const string ACTION_PREMIUM_BOUGHT = "Premium bought";
        
		public const string ACTION_SHOW_TUTORIAL = "Show tutorial";

		public const string ACTION_ASK_ENERGY = "Ask enegry";
        
        public const string ACTION_GIFT_MONEY_SENT = "Gift money sent";
        public const string ACTION_GIFT_MONEY_RECEIVED = "Gift money received";
	}
}
