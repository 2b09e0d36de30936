/*
 * Sends game server commands. Each static method packs its arguments into an ExpandoObject keyed
 * by parameter name and passes it, with a dotted command string such as "shop.buy", to the one
 * shared Server stored by Init. Init must run before any other method, because every method
 * dereferences the static server field. Several purchase and install calls also write shared
 * state: ShopBuy and ShopBuyCar set Response.bought_car, and others record Player.buyItemID.
 * UserCheckOnline splits its list into batches of at most 50 and counts the batches it sends in
 * CheckOnlinePortionsCount.
 */
using UnityEngine;
using System.Collections;
using CyroNor;
using CyroNor.TunerLife.Net;
using CyroNor.Social;
using Debug = CyroNor.Debug;

public class Request : MonoBehaviour {

	/// <summary>
	/// Static and shared by every Request component. It stays null until Init runs, so any earlier
	/// request throws a NullReferenceException.
	/// </summary>
	public static Server server;

	/// <summary>
	/// An instance method that writes the static field, so the last component to call Init decides
	/// which Server every static method uses.
	/// </summary>
	public void Init( Server _server ) {
		server = _server;
	}

	//============================================================

	public static void GetUserInfo() {
		// Sends the command with no parameters. The two overloads below add networkid and
		// networktype to query a specific user.
		server.Request( "user.info" );	
	}

	public static void GetUserInfo( string id , string nt ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["networkid"] = id;
		requestParams["networktype"] = nt;
		server.Request( "user.info", requestParams );
	}

	public static void GetUserInfo( SocialUserProfile profile )
	{
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["networkid"] = profile.id;
		// The network type is sent as its StringID string, matching the string overload above.
		requestParams["networktype"] = profile.network_type.StringID;
		server.Request( "user.info", requestParams );
	}

	//------------------------------------------------------------

	public static void ShopUnlock( int id ) {
		ExpandoObject requestParams = new ExpandoObject();
		// Keys are sent exactly as written and differ between commands. For example, shop.unlock
		// uses "itemID" while shop.sellCar uses "id".
		requestParams["itemID"] = id;
		server.Request( "shop.unlock", requestParams );
	}

	//============================================================

	public static void ShopGetCarList() {
		ExpandoObject requestParams = new ExpandoObject();
		// The offset is always 0, so each list request starts from the beginning. The three list
		// methods differ only in the group name passed to ShopModule.GetGroupID.
		requestParams["offset"] = 0;
		requestParams["groupID"] = ShopModule.GetGroupID("cars");
		server.Request("shop.get",requestParams);
	}

	public static void ShopGetPartList() {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["offset"] = 0;
		requestParams["groupID"] = ShopModule.GetGroupID("parts");
		server.Request("shop.get",requestParams);
	}

	public static void ShopGetVinylsList() {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["offset"] = 0;
		requestParams["groupID"] = ShopModule.GetGroupID("vinyl");
		server.Request("shop.get",requestParams);
	}

	//------------------------------------------------------------

	public static void ShopBuy( int id ) {
		// Cleared before sending so that a car left by an earlier ShopBuyCar does not stay
		// attached to a non-car purchase.
		Response.bought_car = null;
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["itemID"] = id;
		server.Request("shop.buy",requestParams);

		// Recorded after the request is issued. ShopBuyCar does not set buyItemID; it sets
		// bought_car instead.
		Player.buyItemID = id;
	}
	
	//------------------------------------------------------------

	public static void ShopBuyCar( DC_ShopCar car ) {
		// Set before the request, the reverse of ShopBuy, which nulls this field.
		Response.bought_car = car;
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["itemID"] = car.itemid;
		server.Request("shop.buy",requestParams);
	}

	//------------------------------------------------------------

	public static void ShopSellCar( int id ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = id;
		server.Request("shop.sellCar",requestParams);
	}

	//============================================================

	public static void ChangeCar( int car_id )
	{
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = car_id;
		server.Request("user.setCurrentCar",requestParams);
	}

	//============================================================

	public static void GiveBeer( string userid ) {
		// The four garage actions below have the same shape: a string user id under "id". Only the
		// command name differs.
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = userid;
		server.Request("garage.giveBeer",requestParams);
	}

	//------------------------------------------------------------

	public static void GiveMoney( string userid ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = userid;
		server.Request("garage.giveMoney",requestParams);
	}

	//------------------------------------------------------------

	public static void PunctureTire( string userid ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = userid;
		server.Request("garage.punctureTire",requestParams);
	}

	//------------------------------------------------------------

	public static void CallCops( string userid ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = userid;
		server.Request("garage.callCops",requestParams);
	}

	//============================================================

	public static void SetRPM( int rpm ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["rpm"] = rpm;
		// The analytics event is sent before the request and uses the rpm value as its label, so
		// it is tracked even if the server rejects the change.
		CyroNor.Analytics.GATracker.TrackEvent( "Common", "RPM change", rpm.ToString() );
		server.Request("customize.setRPM",requestParams);
	}

	//------------------------------------------------------------

	public static void BuyRPM() {
		server.Request("customize.buyRPM");
	}

	//------------------------------------------------------------

	public static void SetMaxSpeed( int speed ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["speed"] = speed;
		server.Request("customize.setMaxSpeed",requestParams);
	}

	//------------------------------------------------------------

	public static void UpgradeCarItem( DC_ShopPart part ) {
		ExpandoObject requestParams = new ExpandoObject();
		// The part is identified to the server by stringID, while Player.buyItemID keeps its
		// numeric id.
		requestParams["stringID"] = part.stringID;
		server.Request("garage.upgrade",requestParams);
		Player.buyItemID = part.id;
	}

	//------------------------------------------------------------

	public static void FastInstall( DC_ShopPart part ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["stringID"] = part.stringID;
		server.Request("garage.install",requestParams);
		// Only this DC_ShopPart overload sends an analytics event; the DC_CarItemData overload
		// below does not.
		CyroNor.Analytics.GATracker.TrackEvent( "Common", "Item fast install", part.stringID );
		Player.buyItemID = part.id;
	}

	/// <summary>
	/// Sends the same garage.install command, but for an item already held as DC_CarItemData.
	/// </summary>
	public static void FastInstall( DC_CarItemData part ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["stringID"] = part.stringID;
		server.Request("garage.install",requestParams);
		Player.buyItemID = part.id;
	}

	//------------------------------------------------------------

	public static void Repair( DC_CarItemData part ) {
		// Repairs one item by stringID and records its id in Player.buyItemID. RepairAll below
		// sends no parameters.
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["stringID"] = part.stringID;
		server.Request("garage.repair",requestParams);
		Player.buyItemID = part.id;
	}

	public static void RepairAll() {
		server.Request("garage.repairAll");
	}

	//------------------------------------------------------------

	public static void Steal( int userid, int carindex, string itemstringid ) {
		// Unlike the garage actions above, the target user id here is an int, and the car and item
		// are given as well.
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = userid;
		requestParams["carID"] = carindex;
		requestParams["stringID"] = itemstringid;

		// Attaches a list under "get" holding the single entry "energy". This is the only request
		// that sends a list alongside its other parameters.
		System.Collections.ArrayList getparams = new System.Collections.ArrayList();
		getparams.Add( "energy" );
		requestParams["get"] = getparams;
		
		server.Request( "garage.steal", requestParams );
	}
	
	//------------------------------------------------------------

	public static void BuyMomentBonus() {
		server.Request("customize.buyMomentBonus");
	}

	//------------------------------------------------------------

	public static void ResetMomentBonus() {
		server.Request("customize.resetMomentBonus");
	}

	//------------------------------------------------------------

	public static void BuyCarSlot() {
		server.Request("shop.buyCarSlot");
	}

	//------------------------------------------------------------

	public static void SetDisks( int id ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = id;
		server.Request("customize.setDisks",requestParams);
	}

	//============================================================
	//== CHAT ==
	public static void GetNetworkInfo( string id , string nt ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["id"] = id;
		requestParams["networktype"] = nt;
		server.Request( "chat.getNetworkInfo", requestParams );
	}

	//------------------------------------------------------------

	public static void ChatSay( string text ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["text"] = text;
		server.Request("chat.say",requestParams);
	}

	//------------------------------------------------------------

	public static void ChatMute( string networkid, string networktype, string reason ) {
		ExpandoObject requestParams = new ExpandoObject();
		// The network id goes under the key "name" and the reason under "msg"; these keys differ
		// from the ones GetNetworkInfo uses.
		requestParams["name"] = networkid;
		requestParams["networktype"] = networktype;
		requestParams["msg"] = reason;
		server.Request("chat.mute",requestParams);
	}
	

	//============================================================

	public static void UserRating() {
		server.Request("user.rating");
	}

	//============================================================
	
	public static void GetKey() {
		server.Request("customize.getKey");
	}

	//============================================================
	
	public static void PremiumBuy( int type ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["type"] = type;
		// The purchase is tracked before the request is sent, with the numeric type as the label.
		CyroNor.Analytics.GATracker.TrackEvent( "Common", "Premium bought", type.ToString() );
		server.Request( "premium.buy", requestParams );
	}

	//============================================================

	public static void GambleGet() {
		server.Request( "gamble.get" );
	}

	//------------------------------------------------------------

	public static void GambleRoll( int type ) {
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["type"] = type;
		// This only picks the analytics label: 0 gives "EUR", 1 gives "RUR", and any other value,
		// such as 2 or -1, gives "Free". The raw type is still sent unchanged.
		string currency_name = type == 0 ? "EUR" : (type == 1 ? "RUR" : "Free");
		CyroNor.Analytics.GATracker.TrackEvent( "Gamble", "Gamble roll", currency_name );
		server.Request( "gamble.roll", requestParams );
	}

	//============================================================

	public static void RaceChallenge( DC_RaceChallenge raceData )
	{
		// A challenge sends four fields from raceData. Refuse and Accept below send the same
		// fields plus challengerID.
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["networkid"] = raceData.networkid;
		requestParams["raceType"] = raceData.raceType;
		requestParams["betCurrency"] = raceData.betCurrency;
		requestParams["bet"] = raceData.bet;
		server.Request("race.challenge",requestParams);
	}

	//============================================================

	public static void RaceRefuse( DC_RaceChallenged raceData )
	{
		// Identical to RaceAccept except for the command name, so the two must be kept in step if
		// the fields change.
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["challengerID"] = raceData.challengerID;
		requestParams["networkid"] = raceData.networkid;
		requestParams["raceType"] = raceData.raceType;
		requestParams["betCurrency"] = raceData.betCurrency;
		requestParams["bet"] = raceData.bet;
		server.Request("race.refuse",requestParams);
	}

	//============================================================

	public static void RaceAccept( DC_RaceChallenged raceData )
	{
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["challengerID"] = raceData.challengerID;
		requestParams["networkid"] = raceData.networkid;
		requestParams["raceType"] = raceData.raceType;
		requestParams["betCurrency"] = raceData.betCurrency;
		requestParams["bet"] = raceData.bet;
		server.Request("race.accept",requestParams);
	}

	//============================================================
	//== QUEST ==
	public static void QuestGet()
	{
		server.Request( "quest.get" );
	}
	public static void CheckGroupJoined( string name_group )
	{
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["name"] = name_group;
		server.Request( "quest.snsGroupJoined", requestParams );
	}

	//============================================================
	//== FRIENDS ==
	public static void FriendGetEnergyInvites()
	{
		server.Request( "friend.getEnergyInvites" );
	}
	public static void ReturnFriend( string id )
	{
		// Logs the id with blue formatting via SetFormating before the request. Despite the method
		// name, the command sent is user.invite.
		Debug.Log( MITStaticExtensions.SetFormating( "Return friend: " + id, "color:blue" ) );
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["networkid"] = id;
		server.Request( "user.invite", requestParams );
	}
	public static void AskEnergy( string id )
	{
		Debug.Log( MITStaticExtensions.SetFormating( "Ask Energy: " + id, "color:blue" ) );
		ExpandoObject requestParams = new ExpandoObject();
		requestParams["networkid"] = id;
		server.Request( "friend.inviteEnergy", requestParams );
	}
	public static void UserCheckInactive( string[] list )
	{
		ExpandoObject requestParams = new ExpandoObject();
		// The whole array is sent in one request, with no batching, unlike UserCheckOnline.
		requestParams["list"] = list;
		server.Request( "user.checkInactive", requestParams );
	}

	//============================================================
	//== VINYL ==
	public static void VinylGet()
	{
		server.Request( "vinyl.get" );
	}

	//============================================================
	
	public static void RaceGetCount()
	{
		server.Request( "race.getCount" );
	}
	//============================================================


	public static int CheckOnlinePortionsCount { get; internal set; }
	/// <summary>
	/// Batches are counted in CheckOnlinePortionsCount, which is incremented here and never reset
	/// in this class, so it accumulates across calls.
	/// </summary>
	public static void UserCheckOnline( DC_CheckOnlineSend reqData )
	{
		Debug.Log( MITStaticExtensions.SetFormating( "UserCheckOnline(DC_CheckOnlineSend reqData): " + reqData.count, "color:green;style:b;" ) );
		// The loop is driven by reqData.count rather than the list's own length. With count 120,
		// it sends batches of 50, 50 and 20 at i = 0, 50 and 100, adding 3 to the counter; with
		// count 0 it sends nothing. If count exceeds the list length, GetRange throws.
		for ( int i = 0; i < reqData.count; i += 50 )
		{
			int cnt = reqData.count - i;
			// Caps each batch at 50 items, so only the last batch can be shorter.
			if ( cnt > 50 )
			{
				cnt = 50;
			}

			ExpandoObject requestParams = new ExpandoObject();
			requestParams["count"] = cnt;
			// GetRange copies the slice from i, and ToArray sends it as an array, so each request
			// carries only its own batch.
			requestParams["list"] = reqData.list.GetRange( i, cnt ).ToArray();
			server.Request( "user.checkOnline", requestParams );
			CheckOnlinePortionsCount++;
		}
	
	}

}
