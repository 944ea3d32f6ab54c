/*
 * Three Unity components connect a backgammon game controller to AMQP messaging. The ping handler
 * registers for its gameType when it starts. When the AMQP connection drops, it marks the local
 * player as disconnected. The next PING then either ends the game and returns to the menu, or
 * re-checks who is still connected. BackgammonRngController sends the local random numbers in two
 * steps: first a hash of the numbers, with the numbers kept in localNumbers, and later the numbers
 * themselves. The RNG message handler passes SHOW_RNG_SLIDER messages on to the controller.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ShortBackgammon
{
    public class BackgammonPingMessageHandler : MonoBehaviour, IAMQPMessageHandler
    {

        public int gameType;
        public BackgammonGameController gc;

        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, gameType);
            AMQPConnectionManager.Instance.Disconnected += DisconnectedFromAmqp;
        }

        private void OnDestroy()
        {
            // Returns early when no connection manager instance exists, so teardown does not throw
            // while unregistering.
            if (AMQPConnectionManager.Instance == null)
                return;
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
            AMQPConnectionManager.Instance.Disconnected -= DisconnectedFromAmqp;
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.PING)]
        public void PingHandler(string json)
        {
            GameMessageData gameMessageData = JsonUtility.FromJson<GameMessageData>(json);
            // A PING only matters while the local player is marked disconnected, so it acts as the
            // signal that the player has reconnected.
            if (gc.localPlayerDisconnected)
            {
                // Runs before the success check, so the disconnected flag is cleared even when the
                // ping reports failure.
                gc.LocalPlayerConnected();
                if (!gameMessageData.success)
                {
                    // Which saved game-id key is removed depends on the controller's runtime type:
                    // the long controller clears the long key, and any other controller clears the
                    // short key.
                    PlayerPrefs.DeleteKey(gc is LongBackgammon.LongBackgammonGameController ? LongBackgammon.LongBackgammonGameController.LAST_LONG_BACKGAMMON_GAME_ID_KEY : ShortBackgammonGameController.LAST_SHORT_BACKGAMMON_GAME_ID_KEY);
                    GameMessageData content = JsonUtility.FromJson<GameMessageData>(json);
                    gc.enabled = false;
                    this.enabled = false;
                    var uiController = FindObjectOfType<UIController>();
                    // content must be "true" or "false" in any letter case. bool.Parse throws on
                    // any other text, and then neither the dialog nor the exit happens.
                    string result = LocalizationManager.LangDictionary["You"] + " " + (bool.Parse(content.content) ? " " + LocalizationManager.LangDictionary["Won"] + "." : " " + LocalizationManager.LangDictionary["Lose"] + ".");
                    uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.ErrorLogging"], LocalizationManager.LangDictionary["GameOver"]+"\n" +result);
                    // Invoke looks the method up by name, so renaming ExitToMenu makes the delayed
                    // exit fail silently.
                    Invoke("ExitToMenu",2);
                    return;
                }
                // A playing local user checks only the opponent, while a spectator checks both
                // gamers.
                if (gc.LocalPlayerInGame)
                {
                    gc.CheckOpponentConnection();
                }
                else
                {
                    gc.CheckGamersConnection();
                }
            }
        }

        public void ExitToMenu()
        {
            SceneManager.LoadScene("menu");
        }
        private void DisconnectedFromAmqp()
        {
            // Guards against repeated Disconnected events, so LocalPlayerDisconnected runs once
            // until a PING marks the player connected again.
            if (gc.localPlayerDisconnected == true)
                return;
            gc.LocalPlayerDisconnected();
        }
    }

    public class BackgammonRngController : MonoBehaviour
    {

        [SerializeField] private BackgammonGameController gameController;
        private int genIndex;
        public int GenIndex
        {
            get { return genIndex; }
            // Changing the index drops any numbers not yet sent, so SendRngNumbers does nothing
            // until a new hash is sent for the new index.
            set { localNumbers = ""; genIndex = value; }
        }

        /// <summary>
        /// Static and stored in PlayerPrefs, so all instances share it and it survives a restart.
        /// It reads 0 when never set, and each write is saved to disk at once.
        /// </summary>
        public static int LastSendedHashRngIndex
        {
            get => PlayerPrefs.GetInt("LastSendedHashRngIndex", 0);
            set
            {
                PlayerPrefs.SetInt("LastSendedHashRngIndex", value);
                PlayerPrefs.Save();
            }
        }
        //CS: create new rng string and send hash AMQP message[1001 - EVENT_TYPE_SEND_RNG_HASH]
        public void SendRngHash(string userNumbers)
        {
            // Only the hash is published here. The plain numbers stay in localNumbers until
            // SendRngNumbers, and code carries genIndex so both messages of one round carry the
            // same index.
            string rngHash = RngController.HashForSecretString(userNumbers);
            GameMessageData gameMessage = new GameMessageData();
            gameMessage.action_id = AMQPMessagesCodes.SEND_PLAYER_RNG_HASH;
            gameMessage.game_id = gameController.GameId;
            gameMessage.currency = GameUtil.GetLastGameCurrency();
            gameMessage.user_hash = UserInfo.UserHash;
            gameMessage.content = rngHash;
            gameMessage.code = genIndex;
            Logger.Log("Send rng hash: " + rngHash, gameController.gameId);
            string msg = JsonUtility.ToJson(gameMessage);
            AMQPConnectionManager.Instance.Publish(gameController.IncomingQueue, msg);
            // Recorded right after Publish returns. If Publish throws, neither this index nor
            // localNumbers is updated.
            LastSendedHashRngIndex = genIndex;
            localNumbers = userNumbers;
        }
        //CS: send numbers AMQP message[1002 - EVENT_TYPE_SEND_RNG_NUMBERS]
        public void SendRngNumbers()
        {
            // Empty means no hash has been sent for the current index, or the numbers were already
            // sent.
            if (localNumbers == "")
                return;
            GameMessageData gameMessage = new GameMessageData();
            gameMessage.action_id = AMQPMessagesCodes.SEND_PLAYER_RNG_NUBMER;
            gameMessage.game_id = gameController.GameId;
            gameMessage.currency = GameUtil.GetLastGameCurrency();
            gameMessage.user_hash = UserInfo.UserHash;
            gameMessage.content = localNumbers;
            gameMessage.code = genIndex;
            Logger.Log("Send rng numbers: " + localNumbers, gameController.gameId);
            string msg = JsonUtility.ToJson(gameMessage);
            try
            {
                AMQPConnectionManager.Instance.Publish(gameController.IncomingQueue, msg);
                // Cleared only after a successful publish. On an exception the numbers are kept,
                // so a later call can try again.
                localNumbers = "";
            }
            catch (System.Exception e)
            {
                Logger.LogError( "Can't send numbers! Exception: " + e.Message, gameController.gameId);
            }
        }

        public string localNumbers = "";
    }

    public class BackgammonRngMessagesHandler : MonoBehaviour, IAMQPMessageHandler
    {
        public int gameType;
        public BackgammonGameController gc;
        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, gameType);
        }

        private void OnDestroy()
        {
            if (AMQPConnectionManager.Instance != null)
                AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
        }
        
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.SHOW_RNG_SLIDER)]
        public void ShowRndSlider(string dataJson)
        {
            ShowRndMessageData data = JsonUtility.FromJson<ShowRndMessageData>(dataJson);
            int code = data.code;
            // content is read as a float and passed to ShowRngSlider together with the message
            // code.
            float content = data.content;
            gc.ShowRngSlider(content,code);
        }
    }
}
