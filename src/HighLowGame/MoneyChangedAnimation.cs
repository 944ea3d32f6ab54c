/*
 * Counts a Text from its current number to a target over two seconds. Animate parses the text as
 * the start value, stores the target and an optional callback, and can play a sound and show a
 * replenishment notice. Update then interpolates linearly each frame and writes the formatted
 * value. When the time is up, it writes the final amount, stops the money sound and runs the
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class MoneyChangedAnimation : MonoBehaviour
    {
        [SerializeField]
        private Text moneyText;

        [SerializeField]
        private bool showPlus;

        private Action moneyChangedDone;

        private float startValue;
        private float finalValue;
        private float animTime = 2f;

        private bool animate = false;
        private float animationTimer = 0f;
        private bool animateWithSound = false;
        
        /// <summary>
        /// Freezes the text at its current value, so the final write, the sound stop and the
        /// callback are all skipped.
        /// </summary>
        public void Stop()
        {
            animate = false;
        }
        
        public void Animate(float value, bool auto = false, bool withSound = false, Action moneyChangedDone = null)
        {
            animateWithSound = withSound;
            this.moneyChangedDone = moneyChangedDone;
            // float.Parse uses the current culture and throws unless the text is a plain number,
            // so callers must leave a numeric value in the field first.
            startValue = float.Parse(moneyText.text);
            finalValue = value;
            animate = true;
            animationTimer = 0f;
            if(withSound)
                FindObjectOfType<SoundSheduler>().PlayOneShotSound("money");
            if (auto)
            {
                // auto reports the gain in whole units: a start of 40 and a value of 65.7 give 25,
                // with the localized word form chosen for that count.
                int money = (int)(finalValue - startValue);
                string diamondsWord = money.GetDeclension(LocalizationManager.LangDictionary["diamond"], LocalizationManager.LangDictionary["diamonds1"], LocalizationManager.LangDictionary["diamonds2"]);
                FindObjectOfType<UIController>().topNotification.ShowNotification(LocalizationManager.LangDictionary["BankWasReplenished"] + money +" "+ diamondsWord);
                Invoke("OffAutoAdd", 2f);
            }
        }

        private void Update()
        {
            if (animate)
            {
                animationTimer += Time.deltaTime;
                // With animTime 2, a frame at 0.5 s gives a ratio of 0.25, so an animation from
                // 100 to 200 shows 125.
                var ratio = animationTimer / animTime;
                var value = Mathf.Lerp(startValue, finalValue, ratio);
                
                // Lerp clamps the ratio, and on the frame where the ratio reaches 1 the exact
                // finalValue is written instead of the interpolated value.
                if(ratio >= 1f)
                {
                    moneyText.text = (value > 0 && showPlus ? "+" : "") + finalValue.Amount();
                    animate = false;
                    // The money sound is stopped here whether or not Animate started it.
                    FindObjectOfType<SoundSheduler>().StopSound("money", false);
                    if (moneyChangedDone != null)
                    {
                        moneyChangedDone();
                    }
                }
                else
                {
                    var targetText = (value > 0 && showPlus ? "+" : "") + value.Amount();
                    if (moneyText.text != targetText)
                    {
                        moneyText.text = targetText;
                    }
                }
            }
        }
    }
}
