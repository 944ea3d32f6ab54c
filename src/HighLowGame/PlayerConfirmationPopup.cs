/*
 * Asks the player to accept or decline an opponent and shows the opponent's avatar, nickname and
 * balance. Show opens the popup and starts a 20-second timer whose expiry calls Decline. Either
 * button clears the timer's callback, tells the GameController and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class PlayerConfirmationPopup : Popup
    {
        [SerializeField]
        private AvatarLoader avatar;
        [SerializeField]
        private Text nickname;
        [SerializeField]
        private Text balance;
        [SerializeField]
        private Button confirmButton;
        [SerializeField]
        private Button declineButton;
        [SerializeField]
        private TextTimer textTimer;

        private void Start()
        {
            confirmButton.onClick.AddListener(Confirm);
            declineButton.onClick.AddListener(Decline);
        }

        public void Show(string avatar, string nickname, float balance)
        {
            this.avatar.LoadAvatar(avatar);
            this.nickname.text = nickname;
            this.balance.text = balance.Amount();
            Show();
            // An offer left unanswered for 20 seconds goes through the same Decline that a button
            // press uses.
            textTimer.StartTimer(20f, Time.time, Decline);
        }

        private void Confirm()
        {
            // Clearing TimerHasExpired first keeps the running timer from declining after this
            // confirmation.
            textTimer.TimerHasExpired = null;
            FindObjectOfType<GameController>().ConfirmOpponent();
            Hide();
        }

        private void Decline()
        {
            // A press clears the timer's action, so its expiry declines no answered offer.
            textTimer.TimerHasExpired = null;
            FindObjectOfType<GameController>().DeclineOpponent();
            Hide();
        }
    }
}
