using UnityEngine;

/// <summary>
/// Avatar size requested when setting an avatar.
/// </summary>
public enum AvatarType
{
    Small,
    Medium,
    Big,
}

/// <summary>
/// Event ids for GameEventDispatcher. Numbering runs on through all groups, so inserting a member
/// shifts every later value; this matters wherever the numbers are stored or compared.
/// </summary>
public enum ClientEvent
{
    // 0 - Misc
    LocaleLoaded,
    LocaleSelect,
    FirstLoad,
    ImageLoaded,
    LoaderFadeShow,
    LoaderFadeHide,
    ScreenFaderEnd,
    ScreenFaderIn,
    ScreenLoaderShow,
    ScreenLoaderHide,
    ScreenSizeChanged,
    AtlasChanged,

    // 1 - server events
    ServerConnected,
    ServerConnectFail,
    ResponseUserLogin,
    /// <summary>
    /// The one event User handles; its first argument is the server data as an ExpandoObject.
    /// </summary>
    ResponseUserInfo,
    ResponseUserReturn, 
	ResponseUserRating,
    ResponseCustomizeGetKey,
    ResponseCalendarEvents,
    ResponseShopGet,
    ResponseUserList,
    ResponseChatAdd,
    ResponseChatMute,
    ResponseChatMuted,
	ResponseChatGetNetworkInfo,
    ResponseGambleGet,
    ResponseGambleRoll,
    ResponseQuestGet,
    ResponseQuestCompleted,
    ResponseQuestFailed,
    ResponseGetFriends,
    ResponseGetAppFriends,
	ResponseGetInvitableFriends,
    ResponseFriendGetEnergyInvites,
    ResponseUserCheckInactive,
    ResponseVinylGet,
    ResponseUserLevel,
    ResponseRaceChallenged,
    ResponseRaceGetCount,
	ResponseDailyMoney,
	CheckOnlineAllPortionsReceived,

    // 2 - Error codes
    ErrorCodeNotEnoughEnergy,
    ErrorCodeTooManyCars,

    // 3 - Data class events
    PlayerDataChanged,
    PlayerRURChanged,
    PlayerEURChanged,
    BubbleShow,

    /// <summary>
    /// Carries the changed DC_User as its first argument.
    /// </summary>
    UserDataChanged,
    UserAvatarLoaded,

    UserFriendListAdd,
    FriendListHide,
    FriendListGetListInactive,

    ShopDataUpdated,

    // 4 - window events
    WindowGadgetShow,
    WindowGadgetHide,

    WindowMessageShow,
    WindowMessageHide,

    WindowDialogShow,
    WindowDialogHide,

    WindowConnectShow,
    WindowConnectHide,

    WindowDailyBonusShow,
    WindowDailyBonusHide,

    WindowNewsShow,
    WindowNewsHide,
    WindowNewsItemSet,

    WindowPDAShow,
    WindowPDAHide,

    CarCurrentUpdated,

    // 5 - scenes
        SceneSet,
        SceneSetted,
        SceneNext,

        FaderShow,
        FaderHide,

        CarShopCarsListUpdate,
            CarShopCarSelect,
            CarShopWindowUnlockShow,
            CarShopWindowUnlockHide,
            CarShopWindowBuyShow,
            CarShopWindowBuyHide,
            CarShopWindowBuyedShow,
            CarShopLockButtons,
        PlayerCarsPanelShow,
        PlayerCarsPanelHide,


        UserCarsWindowShow,
        UserCarsWindowHide,
        UserCarsChangeCar,
            UserCarsWindowSellShow,
            UserCarsWindowSellHide,
        WalletShow,
        WalletHide,

        RadioShow,
        RadioHide,
        SoundOptionShow,
        SoundOptionHide,

        GadgetButtonsShow,
        GadgetButtonsHide,

        FriendGarageEnter,
        FriendGarageExit,
        FriendCarsPanelShow,
        FriendCarsPanelHide,
        FriendInviteShow,
        FriendInviteHide,
        FriendGarageCarsShow,
        FriendGarageCarsHide,
        FriendGarageChangeCar,

        StylingDialogShow,
        StylingDialogHide,
        StylingColorView,
        StylingDiskView,
        StylingDiskSet,

        GraffitiUpdate,
        GraffitiEditShow,
        GraffitiEditHide,

        PopUpShow,
        PopUpHide,

        VipDialogShow,
        VipDialogHide,

        LotteryDialogShow,
        LotteryDialogHide,
        LotteryNextRoll,
        LotteryWinnersShow,
        LotteryWinnersHide,

        RaceChallenge,
        RaceSelector,
        RaceBetListShow,
        RaceBetListHide,
        RaceSelectBet,
        RaceLoadShow,
        RaceLoadHide,

        VinylsEditShow,
        VinylsEditHide,
        VinylObjLoaded,
        VinylStickersLoaded,
        VinylsStickerValues,
        VinylsStickerSelect,

        ChatMuteWindowShow,
        ChatMuteWindowHide,
        UnderhoodGearShow,
		UnderhoodRPMShow,
		UnderhoodECUShow,

		GarageStealSucceeded,
		GarageStealFailed,

		PartDeliveryWindowShow,
        PartTimerWindowShow,

        // 6 - Loading screen
        LoadingAdd,

        // 7 - quests
        QuestAmount,

        // 8 - common controller
        ComAdd,
        ComRun,
    }
    
    /// <summary>
    /// None is first, so it is the default value.
    /// </summary>
    public enum pagePDA
    {
        None,
        News,
        Quests,
        Inactive,
        NewFriends,
        Energy,
    }

///////////

    public enum TextParameter
    {
        Color,
        Size,
        Style,
    }


///////////

    public enum AnchorType
    {
        Center,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

///////////

    public enum GarageSceneType
    {
        CarFront,
        CarAngle,
        CarSide,
        CarUnder,
        CarShop,
        PartsShop,
        Styling,
        Chat,
        Party,
        Lottery,
        VinylsSide,
        PDA,
        Login,
        Main,
        VinylsAngle,
        VinylsFront,

        /// <summary>
        /// None is last, so default(GarageSceneType) is CarFront, not None.
        /// </summary>
        None,
    }

///////////

    public enum MITConnectionStatus
    {
        /// <summary>
        /// NONE is first, so a new status starts as NONE.
        /// </summary>
        NONE,
        ONLINE,
        BAD_CONNECTION,
        DISCONNECTED,
    }

///////////
namespace AnimationOrTween 
{
	public enum Trigger
	{
		OnClick,          // OnMouseUpAsButton()
		OnHover,          // OnHover (isOver)
		OnPress,          // OnPress (isDown)
		OnHoverTrue,      // OnHover (isOver = true)
		OnHoverFalse,     // OnHover (isOver = false)
		OnPressTrue,      // OnPress (isDown = true)
		OnPressFalse,     // OnPress (isDown = false)
		OnActivate,       // OnActivate()
		OnActivateTrue,   // OnActivate (true)
		OnActivateFalse,  // OnActivate (false)
		OnDoubleClick,    // OnDoubleClick()
		OnSelect,         // OnSelect
		OnSelectTrue,     // OnSelect (selected = true)
		OnSelectFalse,    // OnSelect (selected = false)        
	}

	/// <summary>
	/// What to do if the tween animation is currently playing, but the target is told to play again.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Explicit values keep the numbers stable when members are reordered.
		/// </summary>
		DoNothing = 0,          // If currently playing, nothing happens
		EnableThenPlay = 1,     // Object is enabled (and animation continues if it was disabled)
		IgnoreDisabledState = 2,// Treat the enabled/disabled state as if it doesn't exist when playing
	}

	/// <summary>
	/// What to do after the tween animation finishes.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Signs match Direction: 1 for forward, -1 for reverse.
		/// </summary>
		DoNotDisable = 0,                  // Do nothing after the animation finishes
		DisableAfterForward = 1,           // Disable the object after the animation finishes playing forward
		DisableAfterReverse = -1,          // Disable the object after the animation finishes playing in reverse
	}

	public enum Direction
	{
		Reverse = -1,
		/// <summary>
		/// Toggle is 0, so it is the default direction.
		/// </summary>
		Toggle = 0,
		Forward = 1,
	}
}
