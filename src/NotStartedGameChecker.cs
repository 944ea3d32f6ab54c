/*
 * Cancels on the server a game whose id was left in PlayerPrefs, and offers the same cancel
 * request to other callers. The stored key is removed only after the server confirms, so a failed
 * cancel is tried again on the next check.
 */
using UnityEngine;

public class NotStartedGameChecker : MonoBehaviour
{
    NetworkHelper networkHelper = new NetworkHelper();

    //Проверяет наличие старых игр  
    public void CheckNotStartedGame()
    {
        Debug.Log("Проверка наличия незаконченной игры");
        if (PlayerPrefs.HasKey("NotStartedGameExist"))
        {
            Debug.Log("Есть незаконченная игра");
            //Удаление старой игры             
            long gameId = long.Parse(PlayerPrefs.GetString("NotStartedGameExist"));
            string gameCurrency = PlayerPrefs.GetString("NotStartedGameCurrency");
            KillGame(gameId, gameCurrency, KillGameStatus.NotStartedGame);                        
        }
    }

    //Удаление игры
    public void KillGame(long gameId, string gameCurrency, KillGameStatus killGameStatus, System.Action<bool> killResponse = null)
    {
        string json = JsonUtility.ToJson(new DeleteGameRequest
        {
            user_hash = UserInfo.UserHash,
            game_id = gameId,
            code = (int)killGameStatus
        });
        // Diamond games cancel through the clubs endpoint, and any other currency goes through the
        // gold endpoint.
        string url = gameCurrency == GameCurrency.Diamond ? "service/clubs/cancel_game" : "service/gold/cancel_game";
        StartCoroutine(networkHelper.Post(url, json, (string response) =>
        {
            ServerResponse dataSetServerResponse = JsonUtility.FromJson<ServerResponse>(response);
            if (dataSetServerResponse.success)
            {
                Debug.Log("Удаление игры " + gameId + " успешно.");
                // The key is removed on success even when gameId came from a caller rather than
                // from PlayerPrefs.
                PlayerPrefs.DeleteKey("NotStartedGameExist");
            }
            else
            {
                Debug.Log("Ошибка удаления игры " + gameId + ", " + ResponseCodesMessages.messages[dataSetServerResponse.code]);
            }

            // The optional callback gets the server's success flag, or false when the request
            // itself fails.
            killResponse?.Invoke(dataSetServerResponse.success);
        },
        (string error) =>
            killResponse?.Invoke(false)));
    }

    //Удалить игру
    [System.Serializable]
    class DeleteGameRequest : ServerRequest
    {
        public long game_id;
        public long code;
    }
}
