/*
 * Turns a slider position into a random string from RngController, and hands that string to a
 * one-shot callback when the pointer is released. Each time it is enabled, the slider starts at a
 * random position, and shaking the device can move it when the shake option is on. A low-pass
 * filter separates shakes from steady tilt, and shakes push the value back and forth between 1 and
 * 999.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RandomSlider : MonoBehaviour, IPointerUpHandler
{
    [SerializeField]
    private Text valueText;
    public Slider slider;
    public delegate void OnSliderValueSelected(string randomCharsAndNumber);
    public OnSliderValueSelected onSliderValueSelected;
    public string randomCharsAndNumber;
    public Animator animator;

    public GameObject randomSliderOverlayGO;
    public GameObject sliderGO;

    public void ShowSlider()
    {
        sliderGO.SetActive(true);
        slider.interactable = true;

        randomSliderOverlayGO.gameObject.SetActive(true);

        if (animator != null)
        {
            animator.SetBool("show", true);
        }
    }

    public void Hide(bool withAnimation = true)
    {
        if (withAnimation)
        {
            if (animator != null)
            {
                animator.SetBool("show", false);
                return;
            }
        }

        // With an animator, only the show flag is cleared and the overlay stays active here.
        randomSliderOverlayGO.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        sliderGO.SetActive(false);
        // Pairs with the AddListener in OnEnable, so repeated enabling does not stack handlers.
        slider.onValueChanged.RemoveAllListeners();
    }

    private void OnValueChange(float value)
    {
        randomCharsAndNumber = RngController.GetRandomChars((int)value);
        valueText.text = randomCharsAndNumber;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (onSliderValueSelected != null)
        {
            onSliderValueSelected.Invoke(randomCharsAndNumber);
            // The callback is cleared after one call, and the slider is locked, so a second
            // release sends nothing.
            onSliderValueSelected = null;
        }

        slider.interactable = false;
        Hide();
    }

    float accelerometerUpdateInterval = 1.0f / 60.0f;
    float lowPassKernelWidthInSeconds = 1.0f;
    float shakeDetectionThreshold = 2f;
    Vector3 lowPassValue = Vector3.zero;
    float lowPassFilterFactor;
    public float accelerationValue;
    float accelerationForce = 1f;
    bool accelerationDetectionIsOn;

    void Start()
    {
        // Squared once so that it can be compared with sqrMagnitude without a square root; 2
        // becomes 4.
        shakeDetectionThreshold *= shakeDetectionThreshold;
    }

    void OnEnable()
    {
        accelerationDetectionIsOn = ApplicationSettings.GetShakeForRandomOption();

        slider.onValueChanged.AddListener(OnValueChange);
        // The listener is attached before the value is set, so a change here fills
        // randomCharsAndNumber at once.
        slider.value = accelerationValue = UnityEngine.Random.Range(slider.minValue, slider.maxValue);

        // Gives 1/60 ÷ 1 ≈ 0.0167, so the filtered value moves about 1.7% toward each new reading.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // Seeds the filter with the current reading, so a steady tilt at enable time does not
        // count as a shake.
        lowPassValue = Input.acceleration;
    }

    bool valueIncrease;

    void Update()
    {
        if (accelerationDetectionIsOn == false)
            return;

        Vector3 acceleration = Input.acceleration;
        lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
        // Subtracting the slow average leaves only sudden movement; a delta whose squared length
        // is at least 4 counts as a shake.
        Vector3 deltaAcceleration = acceleration - lowPassValue;
        if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
        {
            // The direction reverses at the ends; because valueIncrease starts false, the value
            // first decreases until it reaches 1.
            if (accelerationValue >= 999)
            {
                valueIncrease = false;
            }
            else if (accelerationValue <= 1)
            {
                valueIncrease = true;
            }

            if (valueIncrease)
            {
                // A harder shake moves the value further, by its squared magnitude times
                // accelerationForce.
                accelerationValue += accelerationForce * deltaAcceleration.sqrMagnitude;
            }
            else
            {
                accelerationValue -= accelerationForce * deltaAcceleration.sqrMagnitude;
            }

            slider.value = accelerationValue;
        }
    }
}
