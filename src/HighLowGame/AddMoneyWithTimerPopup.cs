/*
 * Extends the add-money popup with a message naming the currency that ran out, a cancel button and
 * a 30-second timer that cancels automatically. Accepting sends the request, and cancelling
 * reports a decline to the GameController. Both paths turn off the timer object and hide the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class AddMoneyWithTimerPopup : AddMoneyPopup
    {
        public Text text;
        public Button cancelButton;

        public TextTimer autoCancelTimer;

        protected override void Start()
        {
            base.Start();
            cancelButton.onClick.AddListener(Cancel);
        }

        public override void Show(int minValue, int maxValue, int defaultValue, int currency)
        {
            base.Show(minValue, maxValue, defaultValue, currency);

            // currency 1 selects the diamonds text, and any other value selects the gold text.
            text.text = LocalizationManager.LangDictionary["YouHave"] + (currency == 1 ? LocalizationManager.LangDictionary["RunOutOfDiamonds"] : LocalizationManager.LangDictionary["RunOutOfGold"]) + "\n" + LocalizationManager.LangDictionary["BuyAndContinue"];

            // Cancel is the expiry callback, so a popup left unanswered declines after 30 seconds.
            autoCancelTimer.StartTimer(30f, Time.time, Cancel);
        }

        protected override void AddMoney()
        {
            FindObjectOfType<GameController>().AddMoneyRequest(moneySlider.value);

            // Turns the timer object off before hiding, the same step Cancel takes.
            autoCancelTimer.gameObject.SetActive(false);
            Hide();
        }

        private void Cancel()
        {
            FindObjectOfType<GameController>().AddMoneyDecline();
            autoCancelTimer.gameObject.SetActive(false);
            Hide();
        }
    }
}
