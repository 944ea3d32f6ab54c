/*
 * Each time the popup is enabled, counts down 90 seconds. If the time runs out, it hides the popup
 * and tells the GameController that the wait expired.
 */
using UnityEngine;
using UnityEngine.UI;
namespace HighLowGame
{
    public class OpponentDisconnectedPopup : Popup
    {
        public TextTimer disconnectTimer;

        private void OnEnable()
        {
            disconnectTimer.StartTimer(90, Time.time, TimerExpired);
        }
        
        private void TimerExpired()
        {
            disconnectTimer.gameObject.SetActive(false);
            Hide();
            FindObjectOfType<GameController>().SendTimerExpireMessage();
        }
    }
}
