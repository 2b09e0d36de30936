/*
 * Shows the top-left HUD: car name, level, reputation, energy and both currencies, refreshed on
 * start and on PlayerDataChanged or PlayerRURChanged. UpdateData first compares the cached money
 * with the new values and raises BubbleShow for each currency that changed. It then caches the new
 * amounts and redraws every label.
 */
using UnityEngine;
using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UITopPanelLeft : GameEvent {

	public UIPanel panel;
	public UITexture avatar;
	public UILabel labelCarName;
	public UILabel labelLevel;
	public UILabel labelReputation;
	public UILabel labelEnergy;
	public UILabel labelMoneyRUR;
	public UILabel labelMoneyEUR;

	public UISlider barReputation;
	public UISlider barEnergy;

	public Transform pivotRUR;
	public Transform pivotEUR;

	private DC_User playerData;
	/// <summary>
	/// -1 means not read yet, so the first refresh shows no bubbles.
	/// </summary>
	private int moneyRU = -1;
	private int moneyEU = -1;

	void Start () {
		UpdateData();
	}

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.PlayerDataChanged:
                UpdateData();
                break;
            case ClientEvent.PlayerRURChanged:
                UpdateData();
                break;
        }
    }

    void UpdateData()
    {
		if (playerData != null && Player.UserInfo != null)
		{
			if (moneyEU != -1 && moneyRU != -1)
			{
				// The differences read Player.UserInfo, while the cache is filled from
				// Player.Data.userInfo.
				int ru = Player.UserInfo.moneyRU - moneyRU;
				if (ru != 0)
				{
					GameEventDispatcher.GameEvent(ClientEvent.BubbleShow, ru, pivotRUR);
				}
				int eu = Player.UserInfo.moneyEU - moneyEU;
				if (eu != 0)
				{
					GameEventDispatcher.GameEvent(ClientEvent.BubbleShow, eu, pivotEUR);
				}
			}
		}
        playerData = Player.Data;
        if (playerData != null && playerData.userInfo != null)
        {
			moneyEU = playerData.userInfo.moneyEU;
			moneyRU = playerData.userInfo.moneyRU;
            labelCarName.text = LocaleManager.GetString(playerData.userInfo.carName);
            int level = Global.CalculateUserLevel(playerData.userInfo.reputation);
            // At level 1 and below the bar starts at 0; otherwise it spans from this level's limit
            // to the next level's.
            int minValue = level <= 1 ? 0 : Global.CalculateUserLevelLimit(level);
            int maxValue = Global.CalculateUserLevelLimit(level + 1);

            labelLevel.text = LocaleManager.GetString("TOPPANEL_LEVEL") + " " + level;
			barReputation.value = (float)(playerData.userInfo.reputation - minValue) / (float)(maxValue - minValue);
            // Values of 10000 and above show in thousands. Integer division truncates first, so
            // 15750 shows as 15K.
            labelReputation.text = (playerData.userInfo.reputation < 10000 ? playerData.userInfo.reputation.ToString() : (Mathf.RoundToInt((playerData.userInfo.reputation / 1000)) + "K")) +
                                    " / " + (maxValue < 10000 ? maxValue.ToString() : (Mathf.RoundToInt((maxValue / 1000)) + "K"));
            // Energy is treated as a percentage from 0 to 100.
            barEnergy.value = playerData.userInfo.energy / 100f;
            labelEnergy.text = playerData.userInfo.energy + "%";
            labelMoneyRUR.text = TextUtil.GetRUR(playerData.userInfo.moneyRU);
            labelMoneyEUR.text = TextUtil.GetEUR(playerData.userInfo.moneyEU);
            // The avatar is reloaded from the small network photo on every refresh.
            ImageLoader.Load(playerData.networkInfo.photo_small, avatar, false);
		}
    }

    public void WalletShow()
    {
        GameEventDispatcher.GameEvent(ClientEvent.WalletShow);
	}

    public void RadioShow()
    {
        GameEventDispatcher.GameEvent(ClientEvent.RadioShow);
    }
}
