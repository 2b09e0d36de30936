using UnityEngine;

/// <summary>
/// The PDA's quest page: asks for the player's quests when shown and lists each visible one with
/// its tasks; a daily quest counts down the time left.
/// </summary>
public class UIPDAQuests : GameEvent
{
	public UIPDAQuest prefQuest;
	public Transform rootList;

	public void Show()
	{
		Request.QuestGet();
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		if (eName != ClientEvent.ResponseQuestGet)
			return;
		DC_Quests quests = DataClass.Parse<DC_Quests>((CyroNor.ExpandoObject)args[0]);
		prefQuest.gameObject.SetActive(false);
		Lib.RemoveObjects(rootList);
		foreach (DC_Quest quest in quests.userQuests)
		{
			if (!quest.isVisible)
				continue;
			UIPDAQuest item = Lib.AddObject<UIPDAQuest>(prefQuest, rootList, true);
			item.SetData(quest);
			if (quest.isDaily)
				item.timer = quests.timeLeft;
		}
	}
}
