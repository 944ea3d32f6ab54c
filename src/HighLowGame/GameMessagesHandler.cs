/*
 * Receives game messages from the AMQP main handler and passes each one to the GameController.
 * Start registers this object for the RALVEVEX game type and OnDestroy unregisters it. The
 * attribute on each public method maps a message code to that method. Each handler parses the JSON
 * with JsonUtility into the type its content needs, then finds the GameController by a scene
 * search for every message.
 */
using UnityEngine;

namespace HighLowGame
{
    public class GameMessagesHandler : MonoBehaviour, IAMQPMessageHandler
    {
        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, Constants.GameTypes.RALVEVEX);
        }

        private void OnDestroy()
        {
            // Guards against shutdown, when the connection manager can already be gone.
            if (AMQPConnectionManager.Instance != null)
                AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.UPDATE_GAME)]
        public void UpdateGame(string json)
        {            
            // UpdateGameMessageData is used for game updates, game end and money added, and each
            // of these reads a different part of content.
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            FindObjectOfType<GameController>().UpdateGameState(data.content);
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.PLAYER_RATE)]
        public void PlayerRate(string json)
        {            
            var data = JsonUtility.FromJson<PlayerRateMessageData>(json);
            FindObjectOfType<GameController>().SetRateFromMessage(data.content);
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REROLL)]
        public void Reroll(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            // Here content is a string, and int.Parse throws a FormatException if it is not
            // numeric.
            FindObjectOfType<GameController>().Reroll(int.Parse(data.content));
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.END_GAME)]
        public void EndGame(string json)
        {
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            FindObjectOfType<GameController>().GameOver(data.content.endGameReason);
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.ADD_MONEY)]
        public void MoneyAdded(string json)
        {
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            FindObjectOfType<GameController>().MoneyAdded(data.content);
        }
        /// <summary>
        /// The payload is not parsed, because the message code alone triggers PlayerDeclined.
        /// </summary>
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.DECLINE_PLAYER)]
        public void PlayerDeclined(string json)
        {
            FindObjectOfType<GameController>().PlayerDeclined();
        }        
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.ADD_MONEY_REQUEST)]
        public void ShowAddMoneyWindow(string json)
        {
            var data = JsonUtility.FromJson<PlayerRateMessageData>(json);
            FindObjectOfType<GameController>().ShowAddMoneyWindow(data.content);
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REVENGE_REQUEST)]
        public void RevengeRequested(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            var gc = FindObjectOfType<GameController>();
            // Only a failed request is acted on, and its code and content go to CancelRevengeGame.
            // A successful REVENGE_REQUEST does nothing here.
            if (data.success == false)
            {
                gc.CancelRevengeGame(data.code, data.content);
            }
            
        }
        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REVENGE_CONFIRM)]
        public void RevengeConfirmed(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            // content is parsed as a long for StartRevengeGame, and long.Parse throws on anything
            // that is not an integer.
            FindObjectOfType<GameController>().StartRevengeGame(long.Parse(data.content));
        }

    }
}
