using UnityEngine;

namespace HighLowGame
{
    /// <summary>
    /// Routes server game events by message ID to the GameController found in the scene; each
    /// handler parses the JSON payload first.
    /// </summary>
    public class GameMessagesHandler : MonoBehaviour, IAMQPMessageHandler
    {
        private void Start()
        {
            // Registration must happen before any game message arrives, otherwise handlers for
            // this object are never invoked.
            SingletonBehaviour<AMQPConnectionManager>.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, 1);
        }

        private void OnDestroy()
        {
            // The connection manager may already be destroyed during scene teardown, so
            // unregistering is skipped when it is null.
            if (SingletonBehaviour<AMQPConnectionManager>.Instance != null)
                SingletonBehaviour<AMQPConnectionManager>.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
        }
        [AMQPMessageHandler(MessageID = 1009)]
        public void UpdateGame(string json)
        {            
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            // FindObjectOfType runs on every message; if no GameController is in the scene this
            // throws a NullReferenceException.
            FindObjectOfType<GameController>().UpdateGameState(data.content);
        }
        [AMQPMessageHandler(MessageID = 1004)]
        public void PlayerRate(string json)
        {            
            var data = JsonUtility.FromJson<PlayerRateMessageData>(json);
            FindObjectOfType<GameController>().SetRateFromMessage(data.content);
        }
        [AMQPMessageHandler(MessageID = 1008)]
        public void Reroll(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            // The content string must hold an integer; int.Parse throws FormatException on empty
            // or non-numeric content.
            FindObjectOfType<GameController>().Reroll(int.Parse(data.content));
        }
        [AMQPMessageHandler(MessageID = 4)]
        public void EndGame(string json)
        {
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            // Only the end reason is passed on; the rest of the update payload is ignored for this
            // message.
            FindObjectOfType<GameController>().GameOver(data.content.endGameReason);
        }
        [AMQPMessageHandler(MessageID = 1011)]
        public void MoneyAdded(string json)
        {
            var data = JsonUtility.FromJson<UpdateGameMessageData>(json);
            FindObjectOfType<GameController>().MoneyAdded(data.content);
        }
        [AMQPMessageHandler(MessageID = 1013)]
        public void PlayerDeclined(string json)
        {
            // The payload is not read, so any body is accepted.
            FindObjectOfType<GameController>().PlayerDeclined();
        }        
        [AMQPMessageHandler(MessageID = 1017)]
        public void ShowAddMoneyWindow(string json)
        {
            var data = JsonUtility.FromJson<PlayerRateMessageData>(json);
            FindObjectOfType<GameController>().ShowAddMoneyWindow(data.content);
        }
        [AMQPMessageHandler(MessageID = 1024)]
        public void RevengeRequested(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            var gc = FindObjectOfType<GameController>();
            // Only a failed request is acted on; a successful one does nothing here and the game
            // waits for the confirmation message.
            if (data.success == false)
            {
                gc.CancelRevengeGame(data.code, data.content);
            }
            
        }
        [AMQPMessageHandler(MessageID = 1025)]
        public void RevengeConfirmed(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            // Content must parse as a long; it is handed over as the new game identifier for the
            // revenge round.
            FindObjectOfType<GameController>().StartRevengeGame(long.Parse(data.content));
        }

    }
}
