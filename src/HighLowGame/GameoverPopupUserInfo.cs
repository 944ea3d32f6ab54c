/*
 * Fills one player's panel in the game-over popup and animates its balance. FillInfo sets the
 * background, colours, name, avatar and reason and shows the balance as it was before the change.
 * After one second, Animate counts up to the final balance through MoneyChangedAnimation. The
 * delta line appears only on the local player's panel, and when its animation ends,
 * MoneyChangedDone marks this panel's side as done on the owning GameOverPopup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class GameoverPopupUserInfo : MonoBehaviour
    {
        public GameObject winBg;
        public GameObject loseBg;
        public Text playerReason;
        public Text playerName;
        public AvatarLoader playerAvatar;
        public Text playerBalance;
        public Text playerBalanceDelta;
        public Color yellowColor;
        public Color greenColor;
        public GameOverPopup gameOverPopup;

        private float balance;
        private float balanceDelta;
        public bool firstField;
        public void FillInfo(string nickname, string avatar, string reason, float balance, float balanceDelta, bool win, bool localPlayerIsFirst)
        {
            // True when this panel's side matches the local player: firstField and
            // localPlayerIsFirst both true, or both false.
            bool showBalanceDelta = (localPlayerIsFirst && firstField) || (!localPlayerIsFirst && !firstField);
            playerBalanceDelta.gameObject.SetActive(showBalanceDelta);

            winBg.SetActive(win);
            loseBg.SetActive(!win);

            playerName.text = nickname;
            playerAvatar.LoadAvatar(avatar);
            playerName.color = win ? greenColor : yellowColor;
            playerBalance.color = win ? greenColor : yellowColor;
            playerReason.text = reason;
            playerReason.color = win ? yellowColor : Color.white;

            this.balance = balance;
            this.balanceDelta = balanceDelta;
            // Shows the balance before the game. A balance of 150 with a delta of 50 shows 100,
            // and the animation then runs it to 150.
            playerBalance.text = (balance - balanceDelta).Amount(2);
            if (showBalanceDelta)
            {
                // The delta animation parses this text as its start value, so it must be a number.
                // It is reset while the popup is still hidden, so each game starts from 0.
                playerBalanceDelta.text = "0";
            }

            // Invoke calls by string, so renaming Animate would quietly stop this delayed call.
            Invoke("Animate", 1f);
        }

        private void Animate()
        {
            playerBalance.GetComponent<MoneyChangedAnimation>().Animate(balance);

            // Only the local player's panel has its delta active, so only that panel animates the
            // delta and reports completion to the popup.
            if (playerBalanceDelta.gameObject.activeInHierarchy)
            {
                // Animates the delta without the auto notification or sound and passes
                // MoneyChangedDone as the completion callback.
                playerBalanceDelta.GetComponent<MoneyChangedAnimation>().Animate(balanceDelta, false, false, MoneyChangedDone);
            }
        }

        private void MoneyChangedDone()
        {
            if(this.firstField)
            {
                this.gameOverPopup.firstTransitionDone = true;
            }
            else
            {
                this.gameOverPopup.secondTransitionDone = true;
            }
            
        }
    }
}
