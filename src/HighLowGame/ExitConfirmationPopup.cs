/*
 * Confirms leaving a running game. Show displays the balance. The confirm button hides the popup,
 * stores an empty last game id and asks the GameController to force the game's end.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class ExitConfirmationPopup : Popup
    {
        [SerializeField]
        private Text balance;

        [SerializeField]
        private Button confirmButton;

        private void Start()
        {
            confirmButton.onClick.AddListener(OnExit);
        }

        /// <summary>
        /// Removes the listener added in Start. The null check covers a button that Unity has
        /// already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (confirmButton != null)
                confirmButton.onClick.RemoveAllListeners();
        }

        public void Show(float balance)
        {
            this.balance.text = balance.Amount();
            Show();
        }

        private void OnExit()
        {
            Hide();
            // Writes an empty id rather than deleting the key, unlike the ping handler, which uses
            // DeleteKey.
            PlayerPrefs.SetString("lastHighLowGameId", "");
            FindObjectOfType<GameController>().SendForceEndGameMessage();
        }
    }
}
