/*
 * A store panel that adds a chosen amount straight to the first player's amount in the current
 * game, with no payment step. ShowStore records a callback and opens the panel. Buy adds the
 * amount, runs that callback once and closes the panel. The back button closes the panel without
 * running the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class FakeStore : MonoBehaviour
    {
        [SerializeField]
        private Button backButton;

        private System.Action buyCompleteAction;
        // Use this for initialization
        void Start()
        {
            backButton.onClick.AddListener(() => gameObject.SetActive(false));

        }

        public void ShowStore(System.Action actionOnBuyComplete)
        {
            buyCompleteAction = actionOnBuyComplete;
            gameObject.SetActive(true);
        }

        public void Buy(int amoun)
        {
            FindObjectOfType<GameController>().game.firstPlayerAmount += amoun;
            if (buyCompleteAction != null)
                buyCompleteAction();
            // Cleared so that a later Buy with no new ShowStore runs no old callback.
            buyCompleteAction = null;
            gameObject.SetActive(false);
        }
    }
}
