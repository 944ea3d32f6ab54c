/*
 * Fills one row of the tournament history scroller from a history entry and, when clicked, opens
 * that tournament's games list. SetData stores the entry and the three views it switches between.
 * It also formats the name, id, start time, place and rewards.
 */
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHistoryItem : EnhancedScrollerCellView
{
    [SerializeField]
    Text tournamentName;
    [SerializeField]
    Text tournamentId;
    [SerializeField]
    Text timeText;
    [SerializeField]
    Text placeText;
    [SerializeField]
    Text rewardText;
    [SerializeField]
    Text ticketText;
    [SerializeField]
    GameObject diamondReward;
    [SerializeField]
    GameObject ticketReward;

    [SerializeField]
    Button button;

    TournamentHistoryContentData data;
    TournamentHistoryGamesList tHistoryGamesList;
    TournamentHistoryController tHistoryController;
    TournamentGameRngHistory tGameRngHistory;

    void Start()
    {
        // The listener is added once per component. If SetData runs again on the same cell, a
        // click uses the most recently stored entry.
        button.onClick.AddListener(ShowGamesHistory);
    }

    public void SetData(TournamentHistoryContentData data, TournamentHistoryGamesList tHistoryGamesList, TournamentHistoryController tHistoryController, TournamentGameRngHistory tGameRngHistory)
    {
        this.tHistoryController = tHistoryController;
        this.tHistoryGamesList = tHistoryGamesList;
        this.tGameRngHistory = tGameRngHistory;
        this.data = data;
        tournamentName.text = data.tournament_name;
        tournamentId.text = LocalizationManager.LangDictionary["TournamentID"] + ": " + data.tournament_id;

        // ts_start is read as milliseconds since 1970 and divided by 1000 into seconds. For
        // example, "1500" gives 1.5 s, shown as 01.01.1970 on the first line and 00:00 on the
        // second. No time-zone conversion is applied.
        System.DateTime tsTime = new System.DateTime(1970, 1, 1, 0, 0, 0);
        tsTime = tsTime.AddSeconds(System.Convert.ToDouble(data.ts_start) / 1000);

        timeText.text = tsTime.ToString("dd.MM.yyyy\nHH:mm");

        placeText.text = data.win_place.ToString();

        rewardText.text = data.win_amount.ToString();
        ticketText.text = data.win_ticket.ToString();

        // Each reward icon shows only for a nonzero amount. When both amounts are zero, the
        // diamond is shown with 0, so the row always displays a reward.
        diamondReward.SetActive(data.win_amount != 0);
        ticketReward.SetActive(data.win_ticket != 0);

        if (data.win_amount == 0)
        {
            if (data.win_ticket == 0)
            {
                diamondReward.SetActive(true);
                rewardText.text = 0.ToString();
            }
        }
    }

    /// <summary>
    /// The games list reads these properties in its OnEnable, so they are set before it is
    /// activated, and activating it starts the load.
    /// </summary>
    private void ShowGamesHistory()
    {
        tHistoryController.gameObject.SetActive(false);
        tGameRngHistory.gameObject.SetActive(false);
        tHistoryGamesList.TournamentID = data.tournament_id;
        tHistoryGamesList.TournamentName = data.tournament_name;
        tGameRngHistory.TournamentName = data.tournament_name;
        tGameRngHistory.GameType = data.game_type;
        tHistoryGamesList.GameType = data.game_type;

        tHistoryGamesList.gameObject.SetActive(true);
    }
}
