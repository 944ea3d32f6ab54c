/*
 * Handles ping messages for the RALVEVEX game and reports AMQP disconnects to the GameController.
 * A successful ping asks the controller to check the opponent's connection. A failed ping deletes
 * the saved game id, disables the controller and this component, shows the game's result and loads
 * the menu scene two seconds later.
 */
using UnityEngine;

namespace HighLowGame
{
    public class PingMessageHandler : MonoBehaviour, IAMQPMessageHandler
    {
        public GameController gc;

        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, Constants.GameTypes.RALVEVEX);
            AMQPConnectionManager.Instance.Disconnected += DisconnectedFromAmqp;
        }

        private void OnDestroy()
        {
            // If the connection manager is already gone, neither the handler registration nor the
            // event subscription is removed.
            if (AMQPConnectionManager.Instance == null) return;
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler
                .UnregisterEventsHander(this);
            AMQPConnectionManager.Instance.Disconnected -= DisconnectedFromAmqp;
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.PING)]
        public void PingHandler(string json)
        {
            var data = JsonUtility.FromJson<GameMessageData>(json);
            if (data.success == false)
            {
                PlayerPrefs.DeleteKey("lastHighLowGameId");

                // Setting enabled to false stops Unity's per-frame callbacks on these components,
                // but it does not unregister this handler from messages.
                gc.enabled = false;
                enabled = false;

                // On failure, content holds "true" or "false" for whether the local player won,
                // and bool.Parse throws on anything else.
                var localPlayerWon = bool.Parse(data.content);
                UIController uiController = FindObjectOfType<UIController>();
                var resultText = LocalizationManager.LangDictionary["You"] + " " +
                                 (localPlayerWon ? " " + LocalizationManager.LangDictionary["Won"] + "." : " " + LocalizationManager.LangDictionary["Lose"] + ".");
                uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["LoginError"], LocalizationManager.LangDictionary["GameOver"] + "\n" + resultText);
                // The scene load runs two seconds later through Invoke by name, so ExitToMenu must
                // keep that name.
                Invoke("ExitToMenu", 2f);
            }
            else
            {
                gc.CheckOpponentConnection();
            }
        }
        
        public void ExitToMenu()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("menu");
        }

        private void DisconnectedFromAmqp()
        {
            gc.LocalPlayerDisconnected();
        }
    }
}
