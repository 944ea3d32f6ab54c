/*
 * Result popup after a high/low round. It writes a win or loss heading with the round count, then
 * computes the shown amount. A winner gets their own payout less a commission, which has a 0.01
 * floor when any commission rate is set; a loser sees the amount lost. It plays a win or lose
 * sound and then opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class WinPopup : Popup
    {
        [SerializeField]
        Text headText;

        [SerializeField]
        Text mainText;

        [SerializeField]
        Text money;

        [SerializeField]
        Text comissionText;

        /// <summary>
        /// rate is the stake and winning the mover's possible prize; commission is a fraction, e.g.
        /// 0.05 for five percent.
        /// </summary>
        public void Show(bool localPlayerWin, bool localPlayerMoving, float rate, float winning, int currentRound, int maxRounds, float commission)
        {
            headText.text = LocalizationManager.LangDictionary["You"] + " " + (localPlayerWin ? LocalizationManager.LangDictionary["Won"] : LocalizationManager.LangDictionary["Lose"])+ "\n" + LocalizationManager.LangDictionary["Round"] + " " + currentRound + "/" + maxRounds;
            mainText.text = (LocalizationManager.LangDictionary["You"] + " " + (localPlayerWin ? LocalizationManager.LangDictionary["Get"] : LocalizationManager.LangDictionary["Losing"])).ToUpper();

            float resultMoney = 0f;
            float resultComission = 0f;

            // The mover's gain is winning and loss is rate; for the other player these swap.
            if (localPlayerMoving)
            {
                if (localPlayerWin)
                {
                    resultComission = winning * commission;
                    // Example: winning 0.5 with commission 0.01 gives 0.005, raised to 0.01, so
                    // 0.49 is shown.
                    if(commission > 0 && resultComission < 0.01f)
                    {
                        resultComission = 0.01f;
                    }
                    resultMoney = winning - resultComission;
                }
                else
                {
                    resultMoney = rate;
                }
            }
            else
            {
                if (localPlayerWin)
                {
                    resultComission = rate * commission;
                    if (commission > 0 && resultComission < 0.01f)
                    {
                        resultComission = 0.01f;
                    }
                    resultMoney = rate - resultComission;
                }
                else
                {
                    resultMoney = winning;
                }
            }
            money.text = StringExtend.Amount(resultMoney);
            comissionText.text = LocalizationManager.LangDictionary["Charity"] + ": " + StringExtend.Amount(resultComission, 4);
            // The commission line appears only on a win with nonzero commission.
            comissionText.gameObject.SetActive(localPlayerWin && resultComission != 0f);

            // Needs a SoundSheduler in the scene; the lookup is not null-checked.
            if (localPlayerWin)
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("highLowWin");
            else
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("highLowLose");

            Show();
        }
    }
}
