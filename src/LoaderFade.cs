/*
 * Covers the screen with a fading panel and runs queued callbacks once it is fully opaque, so
 * scene rebuilds happen out of sight. LoaderFadeShow queues a callback and starts the fade, Update
 * runs one callback per frame at full alpha, and LoaderFadeHide runs any left, handles first-load
 * and race follow-ups, then fades out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoaderFade : GameEvent
{
    public Queue<Action> callBacks;
    public UIPanel panel;
    public GameObject icon;
    public bool firstLoad;
    private bool shown;

    private void Start()
    {
        this.firstLoad = true;
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.LoaderFadeShow:
                if (this.callBacks == null)
                {
                    this.callBacks = new Queue<Action>();
                }
                // A show request without a callback still queues a null entry, which is dequeued
                // and skipped.
                this.callBacks.Enqueue((args != null && args.Length > 0) ? (Action)args[0] : null);
                if (!this.shown)
                {
                    this.Show();
                    break;
                }
                // When already fully shown, queued callbacks run at once instead of waiting for the
                // next frame; while the fade is still coming in, Update runs them once it covers.
                if (this.panel.alpha == 1f)
                {
                    this.CallCallbacks();
                }
                break;

            case ClientEvent.LoaderFadeHide:
                this.Hide();
                break;
        }
    }

    private void Update()
    {
        // While callbacks remain at full alpha, one runs per frame and the icon is left as is;
        // otherwise the icon shows only when the panel is fully opaque.
        if ((this.panel.alpha != 1f) || !this.CallCallbackFromQueue())
        {
            this.icon.SetActive(this.panel.alpha == 1f);
        }
    }

    private bool CallCallbackFromQueue()
    {
        if ((this.callBacks != null) && (this.callBacks.Count > 0))
        {
            Action action = this.callBacks.Dequeue();
            // A callback is skipped when its target prints as "null", as a destroyed Unity object
            // does.
            if ((action != null) && (action.Target.ToString() != "null"))
            {
                action();
            }
            return true;
        }
        return false;
    }

    private void CallCallbacks()
    {
        while (this.CallCallbackFromQueue())
        {
        }
    }

    public void Show()
    {
        this.shown = true;
        base.GetComponent<TweenAlpha>().PlayForward();
    }

    public void Hide()
    {
        // Pending callbacks run first, even if the panel never reached full alpha.
        this.CallCallbacks();
        // FirstLoad is raised once, on the first hide for which the user was found.
        if (this.firstLoad && !Response.userNotFound)
        {
            this.firstLoad = false;
            GameEventDispatcher.GameEvent(ClientEvent.FirstLoad, new object[0]);
        }
        if (Player.goRace != null)
        {
            GameEventDispatcher.GameEvent(ClientEvent.RaceChallenge, new object[] { Player.goRace });
            Player.goRace = null;
        }
        this.shown = false;
        base.GetComponent<TweenAlpha>().PlayReverse();
    }
}
