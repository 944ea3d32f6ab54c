/*
 * Rejoins a game after a reconnect in three stages. Reconnect stores the target and waits for the
 * user data to refresh; the handler then waits for the AMQP connection; finally it records the
 * game and joins through the lobby handler for that game type. A user data error asks for another
 * update while the handlers stay subscribed, so the chain retries until data arrives. Each stage
 * unsubscribes itself before moving on, and OnDisable and OnDestroy remove the subscriptions of a
 * handler that goes away.
 */
using UnityEngine;

public class ReconnectMessagesHandler : MonoBehaviour, IAMQPMessageHandler
{
    public HighLowGame.RalvevexLobbyMessagesHandler ralvevexLobbyMessagesHandler;
    public ShortBackgammon.ShortBackgammonLobbyMessageHandler shortBackgammonLobbyMessageHandler;
    public LongBackgammon.LongBackgammonLobbyMessageHandler longBackgammonLobbyMessageHandler;

    int gameType;
    long gameId;
    long clubId;
    int currency;

    public void Reconnect(int gameType, long gameId, long clubId, int currency)
    {
        // Shows the loading overlay and subscribes to the user data events; it does not request an
        // update itself.
        FindObjectOfType<MainMenuController>().loadingOverlay.Show(LocalizationManager.LangDictionary["Clubs.GameEntry"]);

        Debug.Log("Reconnect: " + gameType);

        this.gameType = gameType;
        this.gameId = gameId;
        this.clubId = clubId;
        this.currency = currency;

        UserDataManager.Instance.userDataUpdated += UserDataUpdated;
        UserDataManager.Instance.userDataUpdateError += UserDataUpdateError;
    }

    void UserDataUpdated()
    {
        UserDataManager.Instance.userDataUpdated -= UserDataUpdated;
        UserDataManager.Instance.userDataUpdateError -= UserDataUpdateError;

        // When there is no connection yet, joining waits for the Connected event; otherwise it
        // runs immediately.
        if (!AMQPConnectionManager.Instance.IsConnected)
        {
            AMQPConnectionManager.Instance.Connected += Connected;
        }
        else
        {
            Connected();
        }
    }

    void UserDataUpdateError()
    {
        UserDataManager.Instance.UpdateUserData();
    }

    private void OnDisable()
    {
        if (AMQPConnectionManager.Instance != null)
        {
            AMQPConnectionManager.Instance.Connected -= Connected;
        }
    }

    /// <summary>
    /// Removes the pending user data handlers too, so a destroyed handler does not rejoin.
    /// </summary>
    private void OnDestroy()
    {
        if (UserDataManager.Instance != null)
        {
            UserDataManager.Instance.userDataUpdated -= UserDataUpdated;
            UserDataManager.Instance.userDataUpdateError -= UserDataUpdateError;
        }
    }

    void Connected()
    {
        AMQPConnectionManager.Instance.Connected -= Connected;

        // The last currency and club are stored before joining. For each known game type, the ID
        // goes into a PlayerPrefs key for that type and the matching lobby handler joins; any
        // other game type only gets the currency and club stored.
        GameUtil.SetLastGameCurrency(currency);
        GameUtil.SetLastClubId(clubId);

        switch (gameType)
        {
            case Constants.GameTypes.RALVEVEX:
                PlayerPrefs.SetString("lastHighLowGameId", gameId.ToString());
                Debug.Log("Reconnect to game. Game ID: " + gameId + ", Club ID: " + clubId);
                ralvevexLobbyMessagesHandler.JoinGame(gameId, clubId, currency);
                break;
            case Constants.GameTypes.SHORT_BACKGAMMON:
                PlayerPrefs.SetString("lastShortBackgammonGameId", gameId.ToString());
                Debug.Log("Reconnect to game. Game ID: " + gameId + ", Club ID: " + clubId);
                shortBackgammonLobbyMessageHandler.JoinGame(gameId, clubId, currency);
                break;
            case Constants.GameTypes.LONG_BACKGAMMON:
                PlayerPrefs.SetString("lastLongBackgammonGameId", gameId.ToString());
                Debug.Log("Reconnect to game. Game ID: " + gameId + ", Club ID: " + clubId);
                longBackgammonLobbyMessageHandler.JoinGame(gameId, clubId, currency);
                break;
        }
    }
}
