using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One game of a tournament in the history: its id, tour, score, and whether the player won it.
/// </summary>
public class TournamentGameHistoryItem : MonoBehaviour
{
    [SerializeField] private Text gameText;
    [SerializeField] private Text resultText;

    public void SetView(TournamentGamesHistoryContentResponse data, TournamentGameRngHistory rngHistory, TournamentHistoryGamesList gamesList)
    {
        gameText.text = LocalizationManager.LangDictionary["Tour"] + " " + data.stage_id + ", ID: " + data.game_id + " " + data.match_score;
        resultText.text = data.status == TournamentMatchStatus.Finished ? (data.winner_id == UserDataManager.Instance.id ? "won" : "lost") : data.status.ToString();
    }
}
