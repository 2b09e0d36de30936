/*
 * Renders one quest task row. A social-group task shows its name and a check button. Any other
 * task shows progress as value over maxValue, with a done mark once the maximum is reached.
 * OnBtnCheckClick asks the server whether the stored group was joined.
 */
using System;
using UnityEngine;

public class UIPDAQuestTask : MonoBehaviour
{
    public UILabel labelName;
    public GameObject done;
    public GameObject btnCheck;

    private string mGroupName;

    public void SetData(DC_QuestTask task)
    {
        try
        {
            if (task.type == "snsGroup")
            {
                // task.value must hold a string here; any other type throws InvalidCastException,
                // which is caught below.
                mGroupName = (string) task.value;
                if (btnCheck != null)
                {
                    btnCheck.SetActive(true);
                }
                if (labelName != null)
                {
                    labelName.text = task.name;
                }
                if (done != null)
                {
                    done.SetActive(false);
                }
            }
            else
            {
                // Unboxing needs exactly a boxed int. A long or double throws
                // InvalidCastException, so done and the check button are hidden and labelName is
                // left as it was.
                int value = (int)task.value;
                if (btnCheck != null)
                {
                    btnCheck.SetActive(false);
                }
                if (labelName != null)
                {
                    // For example, name Win %value% races, value 2, maxValue 5 and condValue 3
                    // give Win 3 races 2/5.
                    string task_text = task.name + " " + value + "/" + task.maxValue;
                    try
                    {
                        if(task_text.Contains("%value%"))
                        {
                            task_text = task_text.Replace("%value%", Convert.ToString(task.condValue));
                        }

                        if(task_text.Contains("%value_casino%"))
                        {
                            task_text = task_text.Replace("%value_casino%", Convert.ToString(task.condValue));
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.LogError("Failed to write quest task condValue: " + e.Message);
                    }
                    labelName.text = task_text;
                }
                if (done != null)
                {
                    // The done mark shows once progress reaches the maximum, as with 5/5 or 6/5.
                    done.SetActive(value >= task.maxValue);
                }
            }
        }
        catch (InvalidCastException)
        {
            if (done != null)
            {
                done.SetActive(false);
            }
            if (btnCheck != null)
            {
                btnCheck.SetActive(false);
            }
        }
    }

    public void OnBtnCheckClick()
    {
        if (!string.IsNullOrEmpty(mGroupName))
        {
            Request.CheckGroupJoined(mGroupName);
        }
    }
}
