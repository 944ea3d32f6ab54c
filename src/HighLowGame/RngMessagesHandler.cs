/*
 * Registers for RALVEVEX messages and, on a show-slider message, reads the generation index from
 * code and a rate from content. It passes both to the GameController's ShowRngSlider. OnDestroy
 * unregisters it.
 */
using UnityEngine;

namespace HighLowGame
{
    public class RngMessagesHandler : MonoBehaviour, IAMQPMessageHandler
    {
        [SerializeField]
        private RngController rngController;

        private void Start()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.RegisterEventsHandler(this, Constants.GameTypes.RALVEVEX);
        }

        private void OnDestroy()
        {
            AMQPConnectionManager.Instance.AmqpMessagesMainHandler.UnregisterEventsHander(this);
        }

        [AMQPMessageHandler(MessageID = AMQPMessagesCodes.SHOW_RNG_SLIDER)]
        public void ShowRndSlider(string dataJson)
        {
            var data = JsonUtility.FromJson<ShowRndMessageData>(dataJson);
            int genIndex = data.code;
            float rate = data.content;
            FindObjectOfType<GameController>().ShowRngSlider(rate, genIndex);
        }

    }
}
