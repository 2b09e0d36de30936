/*
 * Shows a returning-player bonus popup from the static dataReturn, which must be set before the
 * SceneSetted event for scene index 0 arrives. Show then displays the EUR and RUR amounts and
 * clears the data, so the window appears at most once per assignment. Without data it stays
 * hidden.
 */
using UnityEngine;

/// <summary>
/// The window reads only amountEU and amountRU.
/// </summary>
public class DC_Return : DataClass
{
    public int moneyEU = 0;
    public int amountEU = 0;
    public int moneyRU = 0;
    public int amountRU = 0;
}

public class UIComebackWindow : GameEvent
{
    public static DC_Return dataReturn;

    public UIPanel panel;

    public UILabel labelHeader;
    public UILabel labelText;
    public UILabel labelBonusEUR;
    public UILabel labelBonusRUR;

    private bool mShown;

    // Use this for initialization
    void Start()
    {
        // Skipping Hide when Show already ran keeps a window opened by an event before Start from
        // being closed again.
        if (!mShown)
        {
            Hide();
        }
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.SceneSetted:
                if ((int)args[0] == 0)                       // проверка на то, что установлена первая сцена в проекте
                {
                    Show();
                }
                break;
        }
    }

    public void Show()
    {
        if (mShown)
            return;

        if (dataReturn == null)
        {
            Hide();
            return;
        }

        mShown = true;

		labelHeader.text = CyroNor.Utils.LocaleManager.GetString("COMEBACK_WINDOW_HEADER");
		labelText.text = CyroNor.Utils.LocaleManager.GetString("COMEBACK_WINDOW_TEXT");

        labelBonusEUR.text = TextUtil.GetEUR(dataReturn.amountEU);
        labelBonusRUR.text = TextUtil.GetRUR(dataReturn.amountRU);

        panel.gameObject.SetActive(true);
        panel.GetComponent<TweenAlpha>().PlayForward();
        panel.GetComponent<TweenScale>().PlayForward();

        // Clearing the data means a later Show, after Hide resets mShown, closes the window
        // instead of showing stale amounts.
        dataReturn = null;
    }

    public void Hide()
    {
        panel.GetComponent<TweenScale>().PlayReverse();
        panel.GetComponent<TweenAlpha>().PlayReverse();
        mShown = false;
    }

    public void Remove()
    {
        Destroy(gameObject, 2.0f);
    }
}
