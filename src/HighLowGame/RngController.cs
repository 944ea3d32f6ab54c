/*
 * Sends the local player's random numbers to the server in two steps under a generation index:
 * first a hash, later the plain numbers. SetGenIndex clears any pending numbers and sets the
 * index. SendRngHash publishes a hash of the numbers and keeps the numbers in localNumbers.
 * SendRngNumbers later publishes those numbers and clears them once the publish succeeds. Both
 * messages carry the game id, currency, user hash and the index in code.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HighLowGame
{
    public class RngController : MonoBehaviour
    {
        public string localNumbers = "";

        [SerializeField]
        private GameController gameController;

        int genIndex;

        Dictionary<int, RngHistoryItem> rngLocalHistory = new Dictionary<int, RngHistoryItem>();

        public void SetGenIndex(int genIndex)
        {
            localNumbers = "";
            this.genIndex = genIndex;
        }

        public void SendRngHash(string userNumbers)
        {
            // Calls the hash method of the global-namespace RngController, not this class of the
            // same name.
            string rngHash =  global::RngController.HashForSecretString(userNumbers);

            GameMessageData message = new GameMessageData()
            {
                action_id = AMQPMessagesCodes.SEND_PLAYER_RNG_HASH,
                game_id = gameController.gameId,
                currency = GameUtil.GetLastGameCurrency(),
                user_hash = GameController.user_hash,
                content = rngHash,
                code = genIndex
            };
            string jsonMsg = JsonUtility.ToJson(message);

            AMQPConnectionManager.Instance.Publish(
               AMQPConnectionManager.ralvevexIncomingQueue, jsonMsg);
            // The numbers are stored only after Publish returns, so if Publish throws, nothing is
            // kept.
            localNumbers = userNumbers;
        }

        public void SendRngNumbers()
        {
            // An empty value means no hash was sent since the last SetGenIndex, or the numbers
            // were already sent, so nothing is published.
            if (localNumbers == "")
            {
                return;
            }

            GameMessageData message = new GameMessageData()
            {
                action_id = AMQPMessagesCodes.SEND_PLAYER_RNG_NUBMER,
                game_id = gameController.gameId,
                currency = GameUtil.GetLastGameCurrency(),
                user_hash = GameController.user_hash,
                content = localNumbers,
                code = genIndex
            };
            string jsonMsg = JsonUtility.ToJson(message);

            try
            {
                AMQPConnectionManager.Instance.Publish(
                   AMQPConnectionManager.ralvevexIncomingQueue, jsonMsg);

                // Cleared only after a successful publish, so a failed send leaves the numbers in
                // place for another call.
                localNumbers = "";
            }
            catch (System.Exception e)
            {
                // The exception is logged and swallowed, and the caller gets no signal of the
                // failure.
                Debug.LogError("Can't send numbers! Exception: " + e.Message);
            }
        }
    }
}
