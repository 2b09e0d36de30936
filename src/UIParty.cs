/*
 * Drives the party leaderboard. It fades in on the Party scene event, requests user ratings and,
 * on the response, fills the king slot and five rating groups. mFillGroupQueue fills the groups
 * one at a time; each coroutine waits until its group reports loaded before starting the next.
 * Update maps the slider position to one of five localized headers.
 */
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;
using Global = CyroNor.TunerLife.Global;

public class UIParty : GameEvent
{
    public UIPanel panel;
    public UILabel labelTitle;
    public UISlider slider;

    public UIPartyItem kingItem;
    public UIPartyGroup[] groupItems;
    public Transform rootGroupList;

    public DC_PartyRatings partyRatings;

    private UIGrid grid;

    private int mLastVisibleGroupIndex;

    private void Start()
    {
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.SceneSetted:
                // args[0] is unboxed to int and cast to the scene enum; any scene other than Party
                // fades the screen out.
                GarageSceneType scene = (GarageSceneType) (int) args[0];
                if (scene == GarageSceneType.Party)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
                break;

            case ClientEvent.ResponseUserRating:
                UpdateData((ExpandoObject) args[0]);
                break;
            default:
                break;
        }
    }

    public void Show()
    {
        Request.UserRating();
        // No slider index equals -1, so Update rewrites the title on the next frame.
        mLastVisibleGroupIndex = -1;
        panel.GetComponent<TweenAlpha>().PlayForward();
    }

    public void Hide()
    {
        panel.GetComponent<TweenAlpha>().PlayReverse();
    }

    private void UpdateData(ExpandoObject data)
    {
        partyRatings = DataClass.Parse<DC_PartyRatings>(data);
        
        kingItem.SetData(0, "king", partyRatings.king);
        // The place label set by SetData is overwritten with the level derived from the king's
        // rating.
        kingItem.labelPlace.text = Global.CalculateUserLevel(partyRatings.king.rating).ToString();

        if (mFillGroupQueue == null)
        {
            mFillGroupQueue = new Queue<FillGroupQueueItem>(5);
        }
        // A newer response replaces what is left of an earlier one: its chain and the group it is
        // filling end here.
        StopAllCoroutines();
        foreach (UIPartyGroup group in groupItems)
            group.StopAllCoroutines();
        mFillGroupQueue.Clear();
        // Queue order fixes both the fill order and the slot: index 0 gets eloRatings and index 4
        // gets races1, so groupItems needs at least five entries.
        mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[0], "eloRatings", partyRatings.eloRatings, partyRatings.eloRating));
        mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[1], "euroRatings", partyRatings.euroRatings, partyRatings.reputationGainedToday));
        mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[2], "ratings", partyRatings.ratings, Player.UserInfo.reputation));
        mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[3], "races0", partyRatings.races0, partyRatings.bestRaceResult0));
        mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[4], "races1", partyRatings.races1, partyRatings.bestRaceResult1));
        StartCoroutine(ProcessFillGroupQueue());
    }

    Queue<FillGroupQueueItem> mFillGroupQueue = null;
    private IEnumerator ProcessFillGroupQueue()
    {
        yield return new WaitForFixedUpdate();
        var group = mFillGroupQueue.Dequeue();

        // UIPartyGroup.SetData starts a coroutine, and Unity runs it up to its first yield before
        // returning. So loaded is already false here, and the wait below cannot end on a stale
        // true from an earlier fill.
        var item = FillGroup(group.group, group.ratingName, group.data, group.playerRating);
        while (!item.loaded)
        {
            yield return new WaitForFixedUpdate();
        }

        // Only one coroutine runs per chain, and UpdateData stops it before it starts another.
        if (mFillGroupQueue.Count > 0)
            StartCoroutine(ProcessFillGroupQueue());
    }

    /// <summary>
    /// Holds the arguments of one deferred FillGroup call.
    /// </summary>
    internal class FillGroupQueueItem
    {
        internal UIPartyGroup group;
        internal string ratingName;
        internal List<DC_Rating> data;
        internal int playerRating;

        internal FillGroupQueueItem(UIPartyGroup item, string ratingName, List<DC_Rating> data, int playerRating)
        {
            group = item;
            this.ratingName = ratingName;
            this.data = data;
            this.playerRating = playerRating;
        }
    }

    /// <summary>
    /// Returns the same group so the caller can poll its loaded flag.
    /// </summary>
    private UIPartyGroup FillGroup(UIPartyGroup item, string ratingName, List<DC_Rating> data, int playerRating)
    {
        item.SetData(ratingName, data, playerRating);
        return item;
    }

    private void Update()
    {
        // The slider's 0 to 1 range truncates to indices 0 to 4; for example, 0.6 gives 2 and
        // PARTY_HEADER_2. The label is rewritten only when the index changes.
        int index = (int)(slider.value * 4);
        if (index != mLastVisibleGroupIndex)
        {
            mLastVisibleGroupIndex = index;
            labelTitle.text = LocaleManager.GetString("PARTY_HEADER_" + index);
        }
    }
}
