/*
 * Receives in-game messages for one backgammon game and passes them to the controller in gc. Start
 * registers this object with the main message handler under gameType, and OnDestroy unregisters
 * it. Each method marked with AMQPMessageHandler parses its JSON payload, mostly as
 * GameMessageData whose content string is parsed per message, and calls the matching controller
 * method.
 */
using UnityEngine;
using SharedBackgammon;
using LongBackgammon;

namespace ShortBackgammon
{
    public class BackgammonGameMessageHandler : MonoBehaviour, IAMQPMessageHandler
    {
        /// <summary>
        /// Passed as the registration key in Start, so it must be set before Start runs.
        /// </summary>
        public int gameType;

        /// <summary>
        /// May hold either a long or a short controller; UpdateGame picks the payload type from its
        /// runtime type.
        /// </summary>
        public BackgammonGameController gc;

        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, gameType);
        }

        private void OnDestroy()
        {
            if (AMQPConnectionManager.Instance != null)
            {
                AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
            }
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.UPDATE_GAME)]
        public void UpdateGame(string json)
        {
            // Long controllers get UpdateLongGameMessageData. Any other controller is cast to
            // ShortBackgammonGameController and gets the short payload.
            if (gc is LongBackgammonGameController)
            {
                var data = JsonUtility.FromJson<UpdateLongGameMessageData>(json);
                (gc as LongBackgammonGameController).UpdateGameState(data.content);
            }
            else
            {
                var data = JsonUtility.FromJson<UpdateShortGameMessageData>(json);
                (gc as ShortBackgammonGameController).UpdateGameState(data.content);
            }
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.DECLINE_PLAYER)]
        public void PlayerDeclined(string json)
        {
            gc.PlayerDeclined();
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REROLL)]
        public void Reroll(string json)
        {
            var reroll = JsonUtility.FromJson<GameMessageData>(json);
            // content carries the reroll value as decimal text; int.Parse throws if it is not
            // numeric.
            gc.Reroll(int.Parse(reroll.content));
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.NO_MOVES_MESSAGE)]
        public void NoMoves(string json)
        {
            var messageData = JsonUtility.FromJson<GameMessageData>(json);
            gc.NoMoves();
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REQUEST_DOUBLE)]
        public void DoubleMessage(string json)
        {
            var messageData = JsonUtility.FromJson<GameMessageData>(json);
            // Only a failed double reply is acted on; a successful one is ignored here.
            if (!messageData.success)
            {
                gc.DoublingCancel();
            }
        }

        [AMQPMessageHandler(MessageID = 1030)]
        public void TimeBankUsed(string json)
        {
            var messageData = JsonUtility.FromJson<GameMessageData>(json);
            if (messageData.success)
            {
                // Success and failure both pass content parsed as a bool together with the reply
                // code.
                gc.TimeBankUsed(bool.Parse(messageData.content), messageData.code);
            }
            else
            {
                gc.TimeBankUseError(bool.Parse(messageData.content), messageData.code);
            }
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.EXIT_GAME_AS_SPECTATOR)]
        public void ExitGameAsSpectator(string json)
        {
            gc.GameOver();
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REVENGE_REQUEST)]
        public void RevengeRequested(string json)
        {
            var messageData = JsonUtility.FromJson<GameMessageData>(json);
            // Only a failed request is handled, with its code and content passed on for the
            // cancellation.
            if (!messageData.success)
            {
                gc.CancelRevengeGame(messageData.code, messageData.content);
            }
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.REVENGE_CONFIRM)]
        public void RevengeConfirmed(string json)
        {
            var messageData = JsonUtility.FromJson<GameMessageData>(json);
            if (messageData.success)
            {
                // On success, content is the new game's id as text, parsed to a long.
                gc.StartRevengeGame(long.Parse(messageData.content));
            }
            else
            {
                gc.CancelRevengeGame(messageData.code, messageData.content);
            }
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.RNG_ERROR)]
        public void RngError(string json)
        {
            // The message is shown only when auto random is off and the slider's panel is hidden.
            if (!ApplicationSettings.GetAutoRandomOption() && !gc.uiController.rndSlider.transform.parent.gameObject.activeInHierarchy)
            {
                gc.uiController.ShowRngErrorMessage();
            }
        }
    }
}
