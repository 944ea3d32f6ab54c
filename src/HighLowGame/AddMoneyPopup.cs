/*
 * Lets the player pick an amount on a slider and sends it to the GameController as an add-money
 * request. Show(min, max, default, currency) sets the slider range and label and then opens the
 * popup. The slider listener keeps the "+N" label in step while the player drags. Start is virtual
 * so that subclasses can call it and then add their own listeners.
 */
using UnityEngine;
using UnityEngine.UI;
namespace HighLowGame
{
    public class AddMoneyPopup : Popup
    {
        public Text moneyText;
        public Slider moneySlider;
        public Button addButton;

        int minValue;
        int maxValue;

        protected virtual void Start()
        {                
            addButton.onClick.AddListener(AddMoney);
            moneySlider.onValueChanged.AddListener(SliderValueChanged);
        }

        /// <summary>
        /// currency is not read here, and subclasses use it in their text. The range must be set
        /// before the value so Unity clamps the default into it: min 10, max 100 and default 5 show
        /// +10.
        /// </summary>
        public virtual void Show(int minValue, int maxValue, int defaultValue, int currency)
        {            
            moneySlider.minValue = minValue;
            moneySlider.maxValue = maxValue;
            moneySlider.value = defaultValue;
            // The label shows the truncated integer, because the slider can hold fractions.
            moneyText.text = "+" + (int)moneySlider.value;

            Show();
        }

        private void SliderValueChanged(float value)
        {
            moneyText.text = "+" + (int)moneySlider.value;
        }

        /// <summary>
        /// Sends the raw float from the slider, not the truncated number in the label.
        /// </summary>
        protected virtual void AddMoney()
        {
            FindObjectOfType<GameController>().AddMoneyRequest(moneySlider.value);
            Hide();
        }
    }
}
