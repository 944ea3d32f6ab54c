/*
 * Wraps a UI slider for choosing a bet rate and mirrors its value in a text label and a cached
 * _value. Slider drags, the hold-to-repeat plus and minus buttons and a smoothed move toward a
 * target all end in SetValue, which updates the label and raises onSliderValueSelected.
 * onPointerUp is raised when the pointer is released and after each plus or minus step. Start
 * subscribes to the slider and button events and OnDestroy removes them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace HighLowGame
{
    public class RateSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private Text rateText;

        [SerializeField]
        private Slider slider;

        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Write-only. An alpha of 0.2 greys the slider out while it is not interactable.
        /// </summary>
        public bool interactable
        {
            set
            {
                slider.interactable = value;
                canvasGroup.alpha = value ? 1f : 0.2f;
            }
        }

        public delegate void OnSliderValueSelected(float rate);
        public OnSliderValueSelected onSliderValueSelected;
        public OnSliderValueSelected onPointerUp;

		[SerializeField]
		private HoldButton minusButton;
		[SerializeField]
		private HoldButton plusButton;

        private float _value;

		/// <summary>
		/// The setter changes only the cache, not the slider or the label.
		/// </summary>
		public float Value
		{
			get { return _value; }
			set { _value = value; }
		}

        // Use this for initialization
        void Start()
        {
            slider.onValueChanged.AddListener(OnValueChange);

			if (plusButton != null)
			{
				plusButton.holdAction += Plus;
			}
			if(minusButton != null)
			{
				minusButton.holdAction += Minus;
			}
        }

		private void OnDestroy()
		{
			slider.onValueChanged.RemoveAllListeners();
			if (plusButton != null)
			{
				plusButton.holdAction -= Plus;
			}
			if (minusButton != null)
			{
				minusButton.holdAction -= Minus;
			}
		}

		private void InputValueWasChanged(string value)
		{
			int intValue = int.Parse(value);
			slider.value = intValue;
			SetValue(intValue, true);
		}

		/// <summary>
		/// Resets to min and calls OnValueChange directly, so the label and listener update even
		/// when the slider already sat at min, a case in which Unity raises no change event.
		/// </summary>
		public void SetMinMaxValues(float min, float max)
        {
            slider.minValue = min;
            slider.maxValue = max;
			slider.value = min;
			OnValueChange(min);
		}

        /// <summary>
        /// Re-reads the slider after changing max because Unity clamps its value into the new
        /// range: a value of 80 with a new max of 50 becomes 50.
        /// </summary>
        public void UpdateMaxValue(float max)
        {
            slider.maxValue = max;

            _value = slider.value;
            rateText.text = _value.ToString();
        }

        private void OnValueChange(float value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Every change path ends here, and the label uses the float's ToString, so 12.5 shows as
        /// 12.5.
        /// </summary>
        private void SetValue(float value, bool forceSet = false)
        {
            _value = value;
            rateText.text = _value.ToString();

            if (onSliderValueSelected != null)
            {
                onSliderValueSelected(_value);
            }
        }

        float animatedBetGoal;
        bool animatedBetInProcess;
        float animatedValue;

        /// <summary>
        /// Starts a smooth move from the slider's current position to bet, which Update advances
        /// each frame.
        /// </summary>
        public void SetAnimatedValue(float bet)
        {
            animatedBetGoal = bet;

            animatedBetInProcess = true;
            animatedValue = slider.value;
        }

        private void Update()
        {
            if(animatedBetInProcess)
            {
                // A factor of deltaTime×10 closes that share of the remaining gap each frame: at
                // 60 fps about 17%, so the motion eases out. A frame longer than 0.1 s jumps
                // straight to the goal.
                animatedValue = Mathf.Lerp(animatedValue, animatedBetGoal, Time.deltaTime*10f);
                slider.value = animatedValue;

                // Within 1 unit of the goal the value snaps to it and SetValue reports it. The
                // intermediate slider writes are also reported, through onValueChanged.
                if(Math.Abs(animatedValue - animatedBetGoal) < 1f)
                {
                    animatedBetInProcess = false;
                    animatedValue = animatedBetGoal;
                    slider.value = animatedBetGoal;
                    SetValue(animatedValue, true);
                }
            }
        }

        /// <summary>
        /// _value is refreshed only when a listener is attached.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null)
            {
                _value = slider.value;
                onPointerUp(_value);
            }
        }

        public void Plus()
        {
            if (slider.interactable == false)
                return;

            // The step grows with hold time. holdTime is truncated before it is doubled, so 0.9 s
            // gives 1, 1.5 s gives 2 and 3.2 s gives 6.
            int step = Mathf.Max(1, (int) plusButton.holdTime * 2);
            // Adds to the cached _value, not the slider value, and caps at max. Assigning
            // slider.value also fires onValueChanged, so SetValue runs for that change as well as
            // for the explicit call below.
            _value = slider.value = Mathf.Min(_value + step, slider.maxValue);
            if (onPointerUp != null)
                onPointerUp(_value);
            SetValue(_value, true);
        }

        public void Minus()
		{
			if (slider.interactable == false)
				return;
			int step = Mathf.Max(1, (int) minusButton.holdTime * 2);
            // Floored at the slider minimum, as Plus is capped at its maximum.
            _value = slider.value = Mathf.Max(slider.minValue, _value - step);
			if (onPointerUp != null)
				onPointerUp(_value);
			SetValue(_value, true);
		}

		/// <summary>
		/// Pressing the slider cancels a running animation, so Update no longer moves the slider
		/// under the drag.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
        {
            if(slider.interactable && animatedBetInProcess)
            {
                animatedBetInProcess = false;
            }
        }
    }
}
