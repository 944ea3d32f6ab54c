/*
 * Show stores whether the local player started the game, fills the header with the id, date and
 * currency icon, and requests that game's rounds from the Ralvevex transactions service. The
 * callback keeps only rows with a non-empty first initiator string and reloads the scroller.
 * GetCellView orients each row toward the local player: that player's strings are yellow, their
 * result is bold, and their amount becomes the row's winning. OnDisable clears the list, so each
 * Show starts empty.
 */
using EnhancedUI;
using System;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the rounds of one Ralvevex game. The local player's side is highlighted.
/// </summary>
public class RalvevexTransactionList : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField]
    private EnhancedScroller scroller;
    [SerializeField]
    private EnhancedScrollerCellView cellViewPrefab;
    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Text infoText;
    [SerializeField]
    private Text time;    
    [SerializeField]
    private GameObject diamondImage;
    [SerializeField]
    private GameObject goldImage;
    [SerializeField]
    private GameObject noMovesText;
    [SerializeField]
    private GameObject loadingIndicator;
    [SerializeField]
    Text string1;
    [SerializeField]
    Text string2;
    [SerializeField]
    public Color white;
    [SerializeField]
    public Color yellow;

    /// <summary>
    /// Set by Show before the request. Every value GetCellView writes depends on it, so Show must
    /// run before the scroller asks for cells.
    /// </summary>
    bool localPlayerInitiator;

    SmallList<RalvevexTransactionData> _data = new SmallList<RalvevexTransactionData>();
    protected NetworkHelper networkHelper = new NetworkHelper();

    protected void Start()
    {
        scroller.Delegate = this;
        backButton.onClick.AddListener(Back);
    }

    void Back()
    {
        GetComponentInParent<MovesHistoryController>().ShowGamesList();
    }

    public void Show(GamesHistoryItem item)
    {
        localPlayerInitiator = item.localPlayerInitiator;
        gameObject.SetActive(true);
        infoText.text = "ID: " + item.GameId;
        time.text = item.Date;
        diamondImage.SetActive(item.Currency == GameCurrency.Diamond);
        goldImage.SetActive(item.Currency == GameCurrency.Gold);
        GetMovesHistory(item);
    }

    void CleanHistory()
    {
        _data.Clear();
        scroller.ReloadData();
    }

    void OnDisable()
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
        return 200f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The two column headings are reset on each cell request; the initiator's column reads
        // "Your2" when the local player initiated, otherwise "Opponent's".
        string1.text = localPlayerInitiator ? LocalizationManager.LangDictionary["Your2"] : LocalizationManager.LangDictionary["Opponent's"];
        string2.text = localPlayerInitiator ? LocalizationManager.LangDictionary["Opponent's"] : LocalizationManager.LangDictionary["Your2"];

        RalvevexTransactionItem cellView = scroller.GetCellView(cellViewPrefab) as RalvevexTransactionItem;
        RalvevexTransactionData data = _data[dataIndex];
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
        time = time.AddSeconds(Convert.ToDouble(data.ts_end) / 1000);
        cellView.TextTs.text = time.ToString("dd-MM-yyyy\nHH:mm:ss");
        cellView.RngInitString1.text = data.rng_string_ini_user_1;
        // The initiator's strings are yellow and the joiner's white when the local player
        // initiated, and the colours swap otherwise; for example, with localPlayerInitiator false,
        // RngJoinString1 is yellow.
        cellView.RngInitString1.color = localPlayerInitiator ? yellow : white;
        cellView.RngJoinString1.text = data.rng_string_join_user_1;
        cellView.RngJoinString1.color = localPlayerInitiator ? white : yellow;
        cellView.RngInitString2.text = data.rng_string_ini_user_2;
        cellView.RngInitString2.color = localPlayerInitiator ? yellow : white;
        cellView.RngJoinString2.text = data.rng_string_join_user_2;
        cellView.RngJoinString2.color = localPlayerInitiator ? white : yellow;
        cellView.TextResult1.text = ResultText(data.rng_result_1);
        cellView.TextResult2.text = ResultText(data.rng_result_2);
        cellView.hiBet = data.high_bet;
        // True exactly when the moving side matches the local player's side, which is the same as
        // localPlayerInitiator == ini_player_moving.
        cellView.localPlayerMove = (localPlayerInitiator && data.ini_player_moving) || (!localPlayerInitiator && !data.ini_player_moving); 
        // Shows the amount from the local player's column: amount_ini_user for an initiator,
        // amount_join_user for a joiner.
        float winning = localPlayerInitiator ? data.amount_ini_user : data.amount_join_user;
        cellView.winning = winning;
        // The first result is bold when the local player initiated, and the second result is bold
        // otherwise.
        cellView.TextResult1.fontStyle = localPlayerInitiator ? FontStyle.Bold : FontStyle.Normal;
        cellView.TextResult2.fontStyle = !localPlayerInitiator ? FontStyle.Bold : FontStyle.Normal;
        return cellView;
    }

    /// <summary>
    /// Splits a two-digit result into "first:second"; 0 is padded to "00", giving "0:0", and 42
    /// becomes "4:2".
    /// </summary>
    private string ResultText(int value)
    {
        string resultString = value == 0 ? "00" : value.ToString();
        return resultString[0] + ":" + resultString[1];
    }

    void GetMovesHistory(GamesHistoryItem item)
    {
        _data.Clear();
        noMovesText.SetActive(false);
        loadingIndicator.SetActive(true);
        string user_hash = UserInfo.UserHash;
        // Unlike the moves request, this one carries no game type, only the user hash and the game
        // id.
        TransactionListRequest requestData = new TransactionListRequest() { user_hash = user_hash, game_id = item.GameId };
        string requestJson = JsonUtility.ToJson(requestData);
        StartCoroutine(networkHelper.Post("service/ralvevex/get_game_transactions", requestJson, (response) =>
        {
            TransactionListResponse resp = JsonUtility.FromJson<TransactionListResponse>(response);

            foreach (RalvevexTransactionData data in resp.content)
            {
                // Rows without a first initiator string are skipped, so they do not count against
                // the no-moves text either.
                if(!string.IsNullOrEmpty(data.rng_string_ini_user_1))
                {
                    _data.Add(data);
                }
            }
            loadingIndicator.SetActive(false);
            noMovesText.SetActive(_data.Count == 0);
            scroller.ReloadData();
        }));
    }

    /// <summary>
    /// JsonUtility fills these fields from JSON keys with the same names. Amounts come per side,
    /// ini for the initiator and join for the joiner, and ts_end holds milliseconds since the Unix
    /// epoch.
    /// </summary>
    [Serializable]
    class RalvevexTransactionData
    {
        public bool high_bet;
        public string rng_string_ini_user_1 = "";
        public string rng_string_join_user_1 = "";
        public string rng_string_ini_user_2 = "";
        public string rng_string_join_user_2 = "";
        public string ts_end = "";
        public float rate = 0;
        public float rate_coef = 0;
        public float winning = 0;
        public bool ini_winner = false;
        public bool ini_player_moving = false;
        public int rng_result_1 = 0;
        public int rng_result_2 = 0;

        public float amount_ini_agent = 0;
        public float amount_ini_club = 0;
        public float amount_join_agent = 0;
        public float amount_join_club = 0;
        public float amount_platform = 0;
        public float amount_ini_user = 0;
        public float amount_join_user = 0;
    }

    class TransactionListRequest : ServerRequest
    {
        public long game_id = 0;
    }

    [Serializable]
    class TransactionListResponse : ServerResponse
    {
        public RalvevexTransactionData[] content;
    }
}
