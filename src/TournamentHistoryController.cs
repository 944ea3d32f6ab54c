/*
 * Loads the player's tournament history for the chosen date range from the server and shows it in
 * an enhanced scroller, newest tournament first. GetHistory posts the user hash and the dates, and
 * its callback replaces the data list, sorts it with TournamentHistoryDataComparer and reloads the
 * scroller. The scroller then calls back through the IEnhancedScrollerDelegate methods for the row
 * count, the fixed row size and each row view. CleanHistory empties the same list.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;

public class TournamentHistoryController : HistoryController, IEnhancedScrollerDelegate
{
    #region Animation Informer

    public TournamentHistoryGamesList tHistory;
    public TournamentGameRngHistory tGameRngHistory;

    #endregion

    void Start()
    {
        base.Start();
        // Setting the delegate makes the scroller ask this class for the row count, sizes and
        // views.
        scroller.Delegate = this;
    }

    public override void CleanHistory()
    {
        data.Clear();
        scroller.ReloadData();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same height, 130 units, whatever its content.
        return 130;
    }

    protected override void GetHistory()
    {
        base.GetHistory();

        user_hash = UserInfo.UserHash;

        GetHistoryRequest getHistoryRequest = new GetHistoryRequest();

        getHistoryRequest.user_hash = user_hash;
        // Only the day part of fromDate and toDate is sent, in day.month.year form.
        getHistoryRequest.date_start = fromDate.ToString("dd.MM.yyyy");
        getHistoryRequest.date_end = toDate.ToString("dd.MM.yyyy");

        string json = JsonUtility.ToJson(getHistoryRequest);

        StartCoroutine(networkHelper.Post("service/client/get_tournament_history", json,
            (response) =>
            {
                loadingIndicator.SetActive(false);
                TournamentHistoryData historyResponse = JsonUtility.FromJson<TournamentHistoryData>(response);

                // A new list for each reply keeps rows of an earlier range from staying on screen.
                data = new SmallList<TournamentHistoryContentData>();

                historyResponse.content.Sort(historyComparer);

                for (int i = 0; i < historyResponse.content.Count; i++)
                {
                    data.Add(historyResponse.content[i]);
                }

                // An empty reply shows the no-history text over an empty list.
                textNoHistory.SetActive(data.Count == 0);
                scroller.ReloadData();
            },
            null));
    }

    SmallList<TournamentHistoryContentData> data = new SmallList<TournamentHistoryContentData>();
    TournamentHistoryDataComparer historyComparer = new TournamentHistoryDataComparer();

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        TournamentHistoryItem cellView = scroller.GetCellView(cellViewPrefab) as TournamentHistoryItem;

        cellView.SetData(data[dataIndex], tHistory, this, tGameRngHistory);

        return cellView;
    }
}

[Serializable]
public class TournamentHistoryData : BaseMessageData
{
    public List<TournamentHistoryContentData> content;
}

[Serializable]
public class TournamentHistoryContentData
{
    public int tournament_id;
    public string tournament_name;
    public int tournament_type;
    public int game_type;
    public string ts_start;
    public int status;
    public int win_place;
    public int final_stage;
    public float win_amount;
    public float win_points;
    public long win_ticket;
    public float waste_amount;
}

public class TournamentHistoryDataComparer : IComparer<TournamentHistoryContentData>
{
    public int Compare(TournamentHistoryContentData x, TournamentHistoryContentData y)
    {
        DateTime xDate = new System.DateTime(1970, 1, 1, 0, 0, 0);
        xDate = xDate.AddSeconds(Convert.ToDouble(x.ts_start) / 1000);

        DateTime yDate = new System.DateTime(1970, 1, 1, 0, 0, 0);
        yDate = yDate.AddSeconds(Convert.ToDouble(y.ts_start) / 1000);

        TimeSpan difference = xDate - yDate;

        if (difference > TimeSpan.Zero)
            return -1;
        if (difference < TimeSpan.Zero)
            return 1;

        return 0;
    }
}
