/*
 * Show records the game's id, type and numeric currency code, fills the header, and requests the
 * moves from the rng service for diamond games or the gold service otherwise. The request callback
 * numbers the rows that end a party and reloads the scroller. Each cell then shows either a move
 * with its timestamp or a party summary row. OnDisable empties the list, so the next Show starts
 * without stale rows, and the send-log button forwards the stored game details to
 * MovesHistoryController.
 */
using EnhancedUI;
using System;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the moves of one non-Ralvevex game and can send its log by e-mail.
/// </summary>
public class MovesList : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField]
    private EnhancedScroller scroller;
    [SerializeField]
    private EnhancedScrollerCellView cellViewPrefab;
    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Text gameIdText;
    [SerializeField]
    private Text gameDateText;
    [SerializeField]
    private GameObject goldImage;
    [SerializeField]
    private GameObject diamondImage;
    [SerializeField]
    private GameObject noMovesText;
    [SerializeField]
    private GameObject loadingIndicator;
    [SerializeField]
    Color yellow;
    [SerializeField]
    Color white;
    [SerializeField]
    GameObject sendLogButton;
    /// <summary>
    /// Set in the inspector and used for sending the log, while Back looks up the controller
    /// through GetComponentInParent instead.
    /// </summary>
    [SerializeField]
    MovesHistoryController movesHistoryController;

    SmallList<MoveData> _data = new SmallList<MoveData>();
    protected NetworkHelper networkHelper = new NetworkHelper();

    /// <summary>
    /// These three fields are written by Show and read by OnSendLogButton, so sending the log
    /// before any Show sends their default zeros.
    /// </summary>
    long game_id;
    int game_type;
    int currency;
    GamesHistoryItem lastItem;

    protected void Start()
    {
        scroller.Delegate = this;
        backButton.onClick.AddListener(Back);
        sendLogButton.GetComponent<Button>().onClick.AddListener(OnSendLogButton);
    }

    void Back()
    {
        GetComponentInParent<MovesHistoryController>().ShowGamesList();
    }

    void OnSendLogButton()
    {
        movesHistoryController.SendLogToEmail(game_id, game_type, currency);
    }

    public void Show(GamesHistoryItem item)
    {
        gameObject.SetActive(true);
        game_id = item.GameId;
        game_type = item.gameType;

        // Converts the item's currency name into the numeric code that the send-log call expects.
        currency = item.Currency == GameCurrency.Diamond ? GameCurrencyCode.DIAMONDS : GameCurrencyCode.GOLD;

        gameIdText.text = "ID: " + item.GameId;
        gameDateText.text = item.Date;
        goldImage.gameObject.SetActive(item.Currency == GameCurrency.Gold);
        diamondImage.gameObject.SetActive(item.Currency == GameCurrency.Diamond);
        GetMovesHistory(item);
        // The send-log button appears only for games whose e-mail is confirmed.
        sendLogButton.SetActive(item.email_confirmed);
    }

    void CleanHistory()
    {
        _data.Clear();
        scroller.ReloadData();
    }

    protected void OnDisable()
    {
        CleanHistory();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same fixed height.
        return 80f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        MoveItem cellView = scroller.GetCellView(cellViewPrefab) as MoveItem;
        MoveData moveData = _data[dataIndex];
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
        // ts holds milliseconds since the Unix epoch as a string and is converted to seconds
        // before formatting.
        time = time.AddSeconds(Convert.ToDouble(moveData.ts) / 1000);
        cellView.TextTs.text = time.ToString("dd-MM-yyyy\nHH:mm:ss");
        cellView.TextMoveP.text = moveData.line_f;
        cellView.TextMoveS.text = moveData.line_s;

        // The result is read as two digits, one on each side of the colon; for example, 53 shows
        // as "5:3".
        string resultString = moveData.result == 0 ? "00" : moveData.result.ToString();
        cellView.TextResult.text = resultString[0] + ":" + resultString[1];

        // A result of 0 marks the end of a party. That row clears the timestamp, shows
        // line_f:line_s as the score, labels itself with the party number, and is the only kind of
        // row that shows the separator line.
        if (moveData.result == 0)
        {
            cellView.TextTs.text = "";
            cellView.TextResult.text = moveData.line_f + ":" + moveData.line_s;
            cellView.TextMoveP.text = LocalizationManager.LangDictionary["PartyGame"] + " " + moveData.partyGameNumber;
            cellView.TextMoveS.text = LocalizationManager.LangDictionary["PartyGameFinished"];
            cellView.line.gameObject.SetActive(true);
        }
        else
        {
            cellView.line.gameObject.SetActive(false);
        }

        return cellView;
    }

    void GetMovesHistory(GamesHistoryItem item)
    {
        lastItem = item;
        // Rows are cleared before the request so that an earlier game's moves never mix with this
        // one's.
        _data.Clear();
        noMovesText.SetActive(false);
        loadingIndicator.SetActive(true);
        string user_hash = UserInfo.UserHash;
        MovesListRequest requestData = new MovesListRequest() { user_hash = user_hash, game_id = item.GameId, game_type = item.gameType };
        string requestJson = JsonUtility.ToJson(requestData);
        string url = item.Currency == GameCurrency.Diamond ? "service/rng/get_moves_list" : "service/gold/get_moves_list";
        StartCoroutine(networkHelper.Post(url, requestJson, (response) => 
        {
            MovesListResponse resp = JsonUtility.FromJson<MovesListResponse>(response);
            // Counts party-end rows in response order; for example, results [34, 0, 21, 0] give
            // the two zero rows party numbers 1 and 2.
            int partyNumber = 0;
            foreach (MoveData data in resp.content)
            {
                if (data.result == 0)
                {
                    partyNumber++;
                    data.partyGameNumber = partyNumber;
                }
                _data.Add(data);
            }
            loadingIndicator.SetActive(false);
            // The no-moves text shows only once the response has arrived and produced no rows.
            noMovesText.SetActive(_data.Count == 0);
            scroller.ReloadData();
        }));
    }

    /// <summary>
    /// partyGameNumber is assigned in GetMovesHistory; the other fields are filled by JsonUtility
    /// from matching JSON keys.
    /// </summary>
    [Serializable]
    class MoveData
    {
        public int result = 0;
        public int partyGameNumber = 0;
        public string ts = "";
        public string line_f = "";
        public string line_s = "";
    }

    class MovesListRequest : ServerRequest
    {
        public long game_id = 0;
        public int game_type = 0;
    }

    [Serializable]
    class MovesListResponse : ServerResponse
    {
        public MoveData[] content;
    }
}
