/*
 * Opens the merge confirmation dialog. A static callback stored by Show(Action) runs once when OK
 * is pressed, and is then cleared before the dialog hides. Any other way of closing leaves the
 * callback in place until the next Show.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;

[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class MergeAccountsConfirmWindow : MonoBehaviour
{
    public static void Show()
    {
        CyroNor.UIDialogWindow.Show("UI/_Panels/MergeAccountsConfirmWindow");
    }

    public static System.Action callback;
    public static void Show(System.Action callback)
    {
        MergeAccountsConfirmWindow.callback = callback;
        Show();
    }

    public void OnBtnOk()
    {
        if(callback != null)
        {
            callback();
        }
        callback = null;

        GetComponent<CyroNor.UIDialogWindow>().Hide();
    }
}
