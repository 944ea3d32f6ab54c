/*
 * Hosts the game-history screen, which swaps between the games list and a detail view of one
 * game's moves or transactions. It can also ask the server to email a game's log.
 */
using UnityEngine;

public class MovesHistoryController : MonoBehaviour
{
    private NetworkHelper networkHelper = new NetworkHelper();
    [SerializeField] private GamesHistoryController gamesList;
    [SerializeField] private MovesList movesList;
    [SerializeField] private RalvevexTransactionList transactionList;

    private void OnEnable()
    {
        // Re-enabling the screen always returns to the games list and hides both detail views.
        ShowGamesList();
    }

    public void OpenMovesList(GamesHistoryItem item)
    {
        // The detail view is filled from the chosen item before the games list is hidden; the way
        // back is ShowGamesList.
        movesList.Show(item);
        gamesList.gameObject.SetActive(false);
    }

    public void OpenTransactionList(GamesHistoryItem item)
    {
        transactionList.Show(item);
        gamesList.gameObject.SetActive(false);
    }

    public void ShowGamesList()
    {
        gamesList.gameObject.SetActive(true);
        movesList.gameObject.SetActive(false);
        transactionList.gameObject.SetActive(false);
    }

    public void SendLogToEmail(long game_id, int game_type, int currency)
    {
        SendLogRequest req = new SendLogRequest {user_hash = UserInfo.UserHash, game_id = game_id, game_type = game_type, currency = currency };
        string request_body = JsonUtility.ToJson(req);
        // The reply callback is skipped when NetworkHelper has handled the response itself, as for
        // maintenance or a missing user, or on a network error, since no error callback is given.
        StartCoroutine(networkHelper.Post("service/client/send_game_data_to_email", request_body, (string response) =>
        {
            ServerResponse server_data = JsonUtility.FromJson<ServerResponse>(response);
            Debug.Log(response);
            if (server_data.success == true)
            {
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Different.LogSubmission"], LocalizationManager.LangDictionary["Different.LogSent"], null);
            }
            else
            {
                // The failure text is looked up by the server's code, so a code absent from
                // ResponseCodesMessages throws.
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[server_data.code], null);
            }
        }));
    }
}
