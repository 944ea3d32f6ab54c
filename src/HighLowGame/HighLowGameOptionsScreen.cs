/*
 * Options popup whose toggles mirror stored settings. Each time it is enabled, the stored values
 * are read into the toggles. Listeners added once in Start write every change back. Turning
 * auto-random on dims and locks the RNG input toggle. The auto-add option also makes the game
 * controller refresh its add button. Unity runs OnEnable before Start, so the first load sets the
 * toggles before any listener exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class HighLowGameOptionsScreen : Popup
    {
        [SerializeField]
        Toggle soundsToggle;

        [SerializeField]
        Toggle vibrateToggle;
        [SerializeField]
        Toggle autoRandomToggle;

        [SerializeField]
        Toggle rngInputToggle;

        [SerializeField]
        Toggle autoAddMoneyToggle;

        /// <summary>
        /// The RNG input toggle needs a CanvasGroup, because the auto-random listener fetches it
        /// without a check.
        /// </summary>
        void Start()
        {
            soundsToggle.onValueChanged.AddListener(ApplicationSettings.SetSoundsOption);
            // With auto-random on, the RNG input row drops to 0.3 alpha and stops taking input;
            // with it off, it is restored to full alpha and input.
            autoRandomToggle.onValueChanged.AddListener(delegate
            {
                ApplicationSettings.SetRandomOption(autoRandomToggle.isOn);
                rngInputToggle.transform.GetComponent<CanvasGroup>().alpha  = autoRandomToggle.isOn ? 0.3f : 1.0f;
                rngInputToggle.transform.GetComponent<CanvasGroup>().interactable = !autoRandomToggle.isOn;
            });
            rngInputToggle.onValueChanged.AddListener(ApplicationSettings.SetRngInputOption);
            vibrateToggle.onValueChanged.AddListener(ApplicationSettings.SetVibrateOption);
            autoAddMoneyToggle.onValueChanged.AddListener(SetAutoAddOptions);
        }
        private void OnEnable()
        {
            soundsToggle.isOn = ApplicationSettings.GetSoundsOption();
            vibrateToggle.isOn = ApplicationSettings.GetVibrateOption();
            autoRandomToggle.isOn = ApplicationSettings.GetAutoRandomOption();
            rngInputToggle.isOn = ApplicationSettings.GetRngInputOption();
            autoAddMoneyToggle.isOn = ApplicationSettings.GetAutoAddMoneyOption();
            // Hides the whole RNG input row, its parent, for users without RNG input access.
            rngInputToggle.transform.parent.gameObject.SetActive(SingletonBehaviour<UserDataManager>.Instance.rngInputAvailable);
            // The dimming is reapplied only while the row is visible, so it matches the
            // auto-random value just loaded.
            if (rngInputToggle.gameObject.activeInHierarchy)
            {
                rngInputToggle.transform.GetComponent<CanvasGroup>().alpha = autoRandomToggle.isOn ? 0.3f : 1.0f;
                rngInputToggle.transform.GetComponent<CanvasGroup>().interactable = !autoRandomToggle.isOn;
            }
        }

        /// <summary>
        /// Needs a GameController in the scene; FindObjectOfType's result is used without a null
        /// check.
        /// </summary>
        void SetAutoAddOptions(bool isOn)
        {
            ApplicationSettings.SetAddMoneyOption(isOn);
            FindObjectOfType<GameController>().CheckAddButton();
        }

    }
}
