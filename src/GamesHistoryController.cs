/*
 * Loads the player's game history from three services one after another: client games, gold games,
 * then Ralvevex games. Each response is filtered by the game type picked in the dropdown, and the
 * merged list is sorted newest first. The sorted list is appended to _data, and FilterData then
 * copies the rows matching the selected currency tab into filteredData, which the scroller reads.
 * Each request starts only inside the previous one's callback, so all three write into one shared
 * list in a fixed order. Clicking a row hands it to the parent MovesHistoryController, which opens
 * either the move list or the transaction list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

public class GamesHistoryController : HistoryController, IEnhancedScrollerDelegate
{
    /// <summary>
    /// _data keeps every loaded row across both currencies, while filteredData is the subset for
    /// the current tab. Only filteredData drives the scroller, so it must be rebuilt through
    /// FilterData whenever _data or the tab changes.
    /// </summary>
    SmallList<GameHistoryData> _data = new SmallList<GameHistoryData>();
    SmallList<GameHistoryData> filteredData = new SmallList<GameHistoryData>();

    [SerializeField]
    private TabsController tabsController;
    [SerializeField]
    private Dropdown gameTypeDropdown;

    /// <summary>
    /// Refreshed from the parent ClubController on every GetHistory call before the request is
    /// built.
    /// </summary>
    string club_hash = "";
    // The game type of each option, kept when an option is removed.
    List<int> optionGameTypes;

    /// <summary>
    /// Maps the dropdown's current index to a game type. Before any removal, index equals type, so
    /// index 2 gives type 2; after the option at index 1 is removed, index 1 gives type 2.
    /// </summary>
    int SelectedGameType
    {
        get { return optionGameTypes[gameTypeDropdown.value]; }
    }

    protected override void Start()
    {
        base.Start();
        scroller.Delegate = this;

        // Unsubscribed in OnDestroy so the tabs controller holds no handler on a destroyed object.
        tabsController.tabSelected += TabSelected;

        var gameTypes = UserDataManager.Instance.game_types.ToList();
        // Starts as an identity list with one entry per dropdown option, so that removing an
        // option below keeps the remaining options paired with their original types.
        optionGameTypes = Enumerable.Range(0, gameTypeDropdown.options.Count).ToList();
        // The option whose text equals this label exactly, including the leading space, is removed
        // when the user's game types lack SHORT_BACKGAMMON.
        if (!gameTypes.Contains(Constants.GameTypes.SHORT_BACKGAMMON))
        {
            for (int i = 0; i < gameTypeDropdown.options.Count; i++)
            {
                if (gameTypeDropdown.options[i].text == " Нарды короткие")
                {
                    // The same index is removed from both the options and optionGameTypes, which
                    // keeps them aligned for SelectedGameType.
                    gameTypeDropdown.options.RemoveAt(i);
                    optionGameTypes.RemoveAt(i);
                }
            }
        }
    }

    void OnDestroy()
    {
        if (tabsController != null)
        {
            tabsController.tabSelected -= TabSelected;
        }
    }

    /// <summary>
    /// A tab switch only re-filters the rows already loaded; it sends no new request.
    /// </summary>
    void TabSelected(int tabIndex)
    {
        FilterData();
    }

    public override void CleanHistory()
    {
        _data.Clear();
        filteredData.Clear();
        scroller.ReloadData();
    }

    /// <summary>
    /// Game-type filtering happens while responses are parsed, not in FilterData, so a new dropdown
    /// choice needs a fresh request.
    /// </summary>
    public void OnDropdownValueChanged()
    {
        GetHistory();
    }

    protected override void GetHistory()
    {
        base.GetHistory();
        club_hash = GetComponentInParent<ClubController>().club_hash;
        user_hash = UserInfo.UserHash;
        GamesHistoryRequest requestData = new GamesHistoryRequest();
        requestData.user_hash = user_hash;
        requestData.club_hash = club_hash;
        // Both dates are sent as day.month.year strings, and the same JSON body is reused for all
        // three services.
        requestData.date_start = fromDate.ToString("dd.MM.yyyy");
        requestData.date_end = toDate.ToString("dd.MM.yyyy");
        string requestJson = JsonUtility.ToJson(requestData);
        // Captured by all three nested callbacks, it collects client, then gold, then Ralvevex
        // rows before they are sorted and copied into _data.
        List<GameHistoryData> gamesData = new List<GameHistoryData>();
        StartCoroutine(networkHelper.Post("service/client/get_game_history", requestJson, (response) =>
        {
            loadingIndicator.SetActive(false);
            Debug.Log(response);
            GamesServerResponse historyFromServer = JsonUtility.FromJson<GamesServerResponse>(response);
            foreach (HistoryModel model in historyFromServer.content)
            {
                // The option of game type 0 keeps every game type; any other must equal
                // model.game_type.
                if (SelectedGameType == 0 || model.game_type == SelectedGameType)
                {
                    string match_score = "";
                    if (!string.IsNullOrEmpty(model.match_score))
                    {
                        // Only the last segment of the semicolon-separated score is kept; for
                        // example, "3:1;5:2" becomes "5:2".
                        string[] matchScores = model.match_score.Split(';');
                        match_score = matchScores[matchScores.Length - 1];
                    }
                    // ts_end is a string of milliseconds since the Unix epoch; dividing by 1000
                    // turns it into seconds, so "90000" becomes 00:01:30 on 1 January 1970.
                    DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
                    time = time.AddSeconds(Convert.ToDouble(model.ts_end) / 1000);
                    // The amount loses its sign; win or loss travels in model.winner.
                    // localPlayerInitiator is always false outside Ralvevex.
                    gamesData.Add(new GameHistoryData(model.game_type, model.game_id, false, time, model.user_id.ToString(), model.winner, Mathf.Abs(model.amount_user).Amount(2), GameCurrency.Diamond, model.status, model.email_confirmed, match_score));
                }
            }

            StartCoroutine(networkHelper.Post("service/gold/get_game_history", requestJson, (goldResponse) =>
            {
                Debug.Log(goldResponse);
                loadingIndicator.SetActive(false);
                // The same response variable is reused for the gold response.
                historyFromServer = JsonUtility.FromJson<GamesServerResponse>(goldResponse);
                foreach (HistoryModel model in historyFromServer.content)
                {
                    if (SelectedGameType == 0 || model.game_type == SelectedGameType)
                    {
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
                        time = time.AddSeconds(Convert.ToDouble(model.ts_end) / 1000);
                        // Gold rows pass no match_score, so they keep the empty default.
                        gamesData.Add(new GameHistoryData(model.game_type, model.game_id, false, time, model.user_id.ToString(), model.winner, Mathf.Abs(model.amount_user).Amount(2), GameCurrency.Gold, model.status, model.email_confirmed));
                    }
                }

                // With game type 1 the results of both earlier services are dropped, and only the
                // Ralvevex games added below remain.
                if(SelectedGameType == Constants.GameTypes.RALVEVEX)
                {
                    gamesData.Clear();
                }

                StartCoroutine(networkHelper.Post("service/ralvevex/get_games_list", requestJson, (ralvevexResponse) =>
                {
                    Debug.Log(ralvevexResponse);
                    loadingIndicator.SetActive(false);
                    // Ralvevex games are added only for the options of game types 0 and 1.
                    if (SelectedGameType == 0 || SelectedGameType == Constants.GameTypes.RALVEVEX)
                    {
                        // Used to tell which side of each Ralvevex game belongs to the local
                        // player.
                        long userId = UserDataManager.Instance.id;
                        RalvevexGamesServerResponse ralvevexHistoryFromServer = JsonUtility.FromJson<RalvevexGamesServerResponse>(ralvevexResponse);
                        foreach (RalvevexGameData model in ralvevexHistoryFromServer.content)
                        {
                            // Both the opponent and the balance change are taken from the side
                            // opposite to, or belonging to, the local player. If ini_user_id
                            // equals the own id, the opponent is join_user_id and the amount is
                            // amount_ini_user; otherwise the reverse.
                            long opponentId = (model.ini_user_id == userId) ? model.join_user_id : model.ini_user_id;
                            float balanceChange = (model.ini_user_id == userId) ? model.amount_ini_user : model.amount_join_user;
                            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
                            time = time.AddSeconds(Convert.ToDouble(model.ts_end) / 1000);
                            // A balance change of exactly zero counts as a win. Any currency code
                            // other than DIAMONDS is shown as gold.
                            gamesData.Add(new GameHistoryData((int)GameType.Ralvevex, model.id, model.ini_user_id == UserDataManager.Instance.id, time, opponentId.ToString(), balanceChange >= 0, Math.Abs(balanceChange).Amount(2), model.currency == GameCurrencyCode.DIAMONDS ? GameCurrency.Diamond : GameCurrency.Gold, model.status, model.email_confirmed));
                        }
                    }

                    // Sorts by date in descending order, so the newest game comes first.
                    gamesData.Sort((x, y) => y.date.CompareTo(x.date));

                    // Rows are appended, so _data keeps whatever it held before this call.
                    foreach (var data in gamesData)
                    {
                        _data.Add(data);
                    }

                    FilterData();
                }));
            }));
        }));
    }

    void FilterData()
    {
        filteredData.Clear();
        for (int i = 0; i < _data.Count; i++)
        {
            GameHistoryData data = _data[i];
            // Tab 0 shows gold rows, and any other tab shows diamond rows.
            string currency = (tabsController.selectedIndex == 0) ? GameCurrency.Gold : GameCurrency.Diamond;
            if (data.currency == currency)
            {
                filteredData.Add(data);
            }
        }
        // When no rows match, the empty-state text is shown and the top panel is hidden.
        textNoHistory.SetActive(filteredData.Count == 0);
        topPanel.SetActive(filteredData.Count > 0);
        scroller.ReloadData();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return filteredData.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same fixed height.
        return 82f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        GamesHistoryItem cellView = scroller.GetCellView(cellViewPrefab) as GamesHistoryItem;
        var data = filteredData[dataIndex];
        cellView.SetInfo(data.gameType, data.gameId, data.localPlayerInitiator, data.date.ToString("dd-MM-yyyy\nHH:mm:ss"), data.userId, data.win, data.rate, data.currency, data.status, data.email_confirmed, data.match_score);
        // Removing the handler before adding it keeps a recycled cell view from gaining a second
        // subscription each time it is reused.
        cellView.clickEvent -= ItemClick;
        cellView.clickEvent += ItemClick;
        return cellView;
    }

    private void ItemClick(GamesHistoryItem item)
    {
        Debug.Log("Click on item with game type: " + item.gameType);
        Debug.Log(item.email_confirmed);
        // Ralvevex games open their round transactions; all other games open their move list.
        if (item.gameType == (int)GameType.Ralvevex)
        {
            GetComponentInParent<MovesHistoryController>().OpenTransactionList(item);
            return;
        }
        
        GetComponentInParent<MovesHistoryController>().OpenMovesList(item);
    }
}

/// <summary>
/// Request body that adds the date range to the user and club hashes.
/// </summary>
class GamesHistoryRequest : ClubServerRequest
{
    public string date_start = "";
    public string date_end = "";
}

/// <summary>
/// Both the client and the gold services are parsed into this same shape.
/// </summary>
[Serializable]
class GamesServerResponse : ServerResponse
{
    public HistoryModel[] content;
}

[Serializable]
class RalvevexGamesServerResponse : ServerResponse
{
    public RalvevexGameData[] content;
}

/// <summary>
/// Each amount field comes in two versions, one for the initiating side (ini) and one for the
/// joining side (join). GetHistory picks one version based on whether ini_user_id is the local
/// user.
/// </summary>
[Serializable]
class RalvevexGameData
{
    public long id;
    public float bank;
    public int status;
    public long ini_user_id;
    public long ini_agent_id;
    public long ini_club_id;
    public long join_user_id;
    public long join_agent_id;
    public long join_club_id;
    public string ts_start = "";
    public string ts_end = "";
    public float amount_ini_user;
    public float amount_ini_agent;
    public float amount_ini_club;
    public float amount_join_user;
    public float amount_join_agent;
    public float amount_join_club;
    public float amount_platform;
    public int currency;
    public int end_game_reason;
    public bool email_confirmed;
}

/// <summary>
/// JsonUtility fills these fields by their exact names from the response. ts_end is kept as a
/// millisecond string and converted in GetHistory.
/// </summary>
[Serializable]
class HistoryModel
{
    public bool email_confirmed;
    public int game_type;
    public long game_id;
    public int user_id;
    public float amount_user;
    public bool winner;
    public int status;
    public string ts_end = "";
    public string match_score = "";
}
