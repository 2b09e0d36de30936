/*
 * Login data: chat host and port, settings values, tutorial stage counters, mute state and payment
 * flags.
 */
using System;

[Serializable]
public class DC_UserLogin : DataClass
{
	public string name;
	public int id;
	public string chatHost;
	public int chatPort;
	public int loginCount;
	public int itemExperienceBonus;
	public int garageUpgradePrice;
	public int settingsVideo;
	public int settingsSound;
	public int settingsMusic;
    /// <summary>
    /// Filled only when the source holds a nested object under this name.
    /// </summary>
    public DC_TutorialStage tutorialStage;
    public bool isMuted;
    public string muteNote;
    public string advID;
    public bool hasPayed;
    public int cheetosState;
}

[Serializable]
public class DC_TutorialStage
{
    public int chat;
    public int phone;
    public int shop;
    public int carshop;
    public int friendgarage;
    public int garage;
    public int underhood;
    public int visualshop;
    public int underhoodfriend;
    public int slotmachine;
    public int party;
}
