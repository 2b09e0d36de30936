/*
 * Shows one quest: its note, the prize from its first result and one UIPDAQuestTask row per task,
 * with an optional countdown. SetData rewrites the view from a DC_Quest. Update counts the timer
 * down and shows it while it is positive.
 */
using CyroNor.TunerLife;
using UnityEngine;

public class UIPDAQuest : MonoBehaviour
{
    public UIPDAQuestTask prefQuestTask;
    public Transform rootList;
    public UILabel labelNote;
    public UILabel labelPrizeRUR;
    public UILabel labelPrizeEUR;
    public UILabel labelTimer;
    public float timer;

    public void SetData(DC_Quest quest)
    {
        // The separator is the two characters backslash and n, not a newline. A note written as
        // Win races\nJoin group yields Win races as the note and Join group as a fallback name for
        // unnamed tasks. The passed quest's note is overwritten.
        string[] noteParts = quest.note.Split(new[] { "\\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        // If the note is empty or made only of separators, noteParts is empty and this throws.
        quest.note = noteParts[0];

        labelNote.text = quest.note.Trim();
        // Only the first result sets the prize. An attr result named anything but moneyRU or
        // moneyEU leaves both labels as they were, and an item result hides both.
        if (quest.results[0].type == "attr")
        {
            switch (quest.results[0].name)
            {
                case "moneyRU":
                    labelPrizeRUR.enabled = true;
                    labelPrizeEUR.enabled = false;
                    labelPrizeRUR.text = TextUtil.GetRUR(quest.results[0].value);
                    break;

                case "moneyEU":
                    labelPrizeRUR.enabled = false;
                    labelPrizeEUR.enabled = true;
                    labelPrizeEUR.text = TextUtil.GetEUR(quest.results[0].value);
                    break;
            }
        }
        if (quest.results[0].type == "item")
        {
            labelPrizeRUR.enabled = false;
            labelPrizeEUR.enabled = false;
        }

        labelTimer.enabled = false;

        prefQuestTask.gameObject.SetActive(false);
        Lib.RemoveObjects(rootList);
        foreach (var questTask in quest.vars)
        {
            if (string.IsNullOrEmpty(questTask.name) && noteParts.Length > 1)
                questTask.name = noteParts[1];
            var item = Lib.AddObject<UIPDAQuestTask>(prefQuestTask, rootList, true);
            item.SetData(questTask);
        }
        var grid = rootList.GetComponent<UIGrid>();
        grid.enabled = true;
        grid.Reposition();
    }

    void Update()
    {
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            labelTimer.enabled = true;
            // The label is enabled and updated only while timer stays above zero.
            labelTimer.text = Lib.FloatToTime(timer);
        }
    }
}
