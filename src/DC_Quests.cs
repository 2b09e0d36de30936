/*
 * Quest payload classes: each quest carries its task variables and reward results, and the
 * completion class wraps one quest, all filled through DataClass.Parse.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DC_Quests : DataClass
{
	public int questAmount;
	public float timeLeft;
    public List<DC_Quest> userQuests;
}

[Serializable]
public class DC_Quest
{
    public string note;
    public string name;
    public int id;
    public int chainid;
    public bool isDaily;
    public bool isVisible;
    public List<DC_QuestTask> vars;
    public List<DC_QuestResult> results;
}

[Serializable]
public class DC_QuestTask
{
    public string type;
    public string name;
    /// <summary>
    /// Parse stores this raw, without conversion, so it may hold whatever type the source supplies.
    /// </summary>
    public object value;
    public int maxValue;
    public int condValue;
}

[Serializable]
public class DC_QuestResult
{
    public string name;
    public int value;
    public int id;
    public string group;
    public string type;
    public int itemid;
    public DC_ShopGadget item;
}

[Serializable]
public class DC_QuestCompleted : DataClass
{
    public string name;
    public DC_Quest quest;
}
