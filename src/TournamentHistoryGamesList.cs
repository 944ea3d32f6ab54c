/*
 * Shows the games one player played in a chosen tournament. Callers set TournamentID,
 * TournamentName and GameType and then activate the object. OnEnable fills the header, clears the
 * list, shows the spinner and posts a request with the tournament id and user hash. The response
 * is parsed, and one item is instantiated per game under the content holder. Each item is given
 * its entry, the RNG history view and this list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHistoryGamesList : MonoBehaviour
{
    #region Animation Informer

    private NetworkHelper networkHelper;

    [SerializeField]
    GameObject itemPrefab;
    [SerializeField]
    Text tournamentName;
    [SerializeField]
    Text gameType;
    [SerializeField]
    GameObject content;

    [SerializeField]
    GameObject loadingIndicator;
    [SerializeField]
    TournamentHistoryController tHistoryController;
    [SerializeField]
    TournamentGameRngHistory tGameRngHistory;

    public long TournamentID
    {
        get; set;
    }

    public string TournamentName
    {
        get; set;
    }

    public int GameType
    {
        get; set;
    }

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        networkHelper = new NetworkHelper();
    }

    void GetHistory()
    {
        Debug.Log("TournamentHistoryGamesList.GetHistory()");

        TournamentGamesHistoryRequest request = new TournamentGamesHistoryRequest();
        request.tournament_id = TournamentID;
        request.user_hash = UserInfo.UserHash;

        string jsonData = JsonUtility.ToJson(request);

        // OnEnable can run before Start on the first activation, so the helper is created here if
        // Start has not run yet.
        if (networkHelper == null) networkHelper = new NetworkHelper();

        StartCoroutine(networkHelper.Post(
            "service/client/get_tournament_game_history",
            jsonData,
            (response) =>
            {
                // The spinner is hidden before parsing, so it also goes away when the reply lists
                // no games.
                loadingIndicator.SetActive(false);
                Debug.Log(response);
                TournamentGamesHistory history = JsonUtility.FromJson<TournamentGamesHistory>(response);

                Debug.Log(history);

                for (int i = 0; i < history.content.Count; i++)
                {
                    TournamentGameHistoryItem item = Instantiate(itemPrefab, content.transform).GetComponent<TournamentGameHistoryItem>();
                    item.SetView(history.content[i], tGameRngHistory, this);
                }
            },
            null));
    }

    public void OnEnable()
    {
        // An empty name keeps the text left from the previous showing. An unlisted game type
        // likewise keeps the old type text.
        if (!string.IsNullOrEmpty(TournamentName))
        {
            tournamentName.text = TournamentName;
        }

        switch (GameType)
        {
            case Constants.GameTypes.RALVEVEX:
                gameType.text = "Ralvevex";
                break;

            case Constants.GameTypes.LONG_BACKGAMMON:
                gameType.text = LocalizationManager.LangDictionary["Longgammon"];
                break;

            case Constants.GameTypes.SHORT_BACKGAMMON:
                gameType.text = LocalizationManager.LangDictionary["Backgammon"];
                break;
        }

        // Clear is called on the content holder before loading, because each response appends one
        // new item per game under it.
        content.Clear();

        loadingIndicator.SetActive(true);

        GetHistory();
    }
}

[Serializable]
public class TournamentGamesHistoryRequest
{
    public string user_hash;
    public long tournament_id;
}

[Serializable]
public class TournamentGamesHistory
{
    public bool success;
    public int code;
    public List<TournamentGamesHistoryContentResponse> content;
}

[Serializable]
public class TournamentGamesHistoryContentResponse
{
    public long game_id;
    public long stage_id;
    public TournamentMatchStatus status;
    public string ts_start;
    public string match_score;
    public long user_id_white;
    public long user_id_black;
    public long winner_id;
    public long initiator_id;
}
