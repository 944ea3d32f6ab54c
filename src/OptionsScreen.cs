/*
 * Each toggle is bound straight to an ApplicationSettings setter and refilled from the matching
 * getter on every enable. The dropdown index is cast to and from Languages, so the option order
 * must follow that enum.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's options: the toggles that ApplicationSettings keeps, and the language, whose choice
/// turns the texts on screen to it.
/// </summary>
public class OptionsScreen : ScreenComponent
{
    [SerializeField] private Toggle soundsToggle;
    [SerializeField] private Toggle vibrateToggle;
    [SerializeField] private Toggle autoRandomToggle;
    [SerializeField] private Toggle autoRemoveChipsToggle;
    [SerializeField] private Toggle oneTouchMoveToggle;
    [SerializeField] private Toggle autoFirstMoveToggle;
    [SerializeField] private Toggle mandatoryMoveToggle;
    [SerializeField] private Dropdown languageDropdown;
    [SerializeField] private Button backButton;

    private void Start()
    {
        soundsToggle.onValueChanged.AddListener(ApplicationSettings.SetSoundsOption);
        vibrateToggle.onValueChanged.AddListener(ApplicationSettings.SetVibrateOption);
        autoRandomToggle.onValueChanged.AddListener(ApplicationSettings.SetRandomOption);
        autoRemoveChipsToggle.onValueChanged.AddListener(ApplicationSettings.SetAutoRemoveChipsOption);
        oneTouchMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetOneTouchMoveOption);
        autoFirstMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetAutoFirstMoveOption);
        mandatoryMoveToggle.onValueChanged.AddListener(ApplicationSettings.SetMandatoryMoveOption);
        // The dropdown's index goes through SetLanguage rather than straight to a settings setter.
        languageDropdown.onValueChanged.AddListener(SetLanguage);
        backButton.onClick.AddListener(Back);
    }

    private void OnEnable()
    {
        // The first OnEnable runs before Start, so no listener hears these assignments. On later
        // enables, setting isOn fires onValueChanged when the value differs, which writes the
        // stored value back.
        soundsToggle.isOn = ApplicationSettings.GetSoundsOption();
        vibrateToggle.isOn = ApplicationSettings.GetVibrateOption();
        autoRandomToggle.isOn = ApplicationSettings.GetAutoRandomOption();
        autoRemoveChipsToggle.isOn = ApplicationSettings.GetAutoRemoveChipsOption();
        oneTouchMoveToggle.isOn = ApplicationSettings.GetOneTouchMoveOption();
        autoFirstMoveToggle.isOn = ApplicationSettings.GetAutoFirstMoveOption();
        mandatoryMoveToggle.isOn = ApplicationSettings.GetMandatoryMoveOption();
        // On enables after the first, a changed value here fires SetLanguage.
        languageDropdown.value = (int)LocalizationManager.language;
    }

    /// <summary>
    /// Loads the chosen language's dictionary and writes every localized text again.
    /// </summary>
    public void SetLanguage(int language)
    {
        // Loaded first, so each SetLocalization below reads the new dictionary.
        LocalizationManager.SetupLanguage((Languages)language);
        // Passing true includes inactive objects, so hidden screens already show the new language
        // when they are opened.
        foreach (TextLocalization text in FindObjectsOfType<TextLocalization>(true))
        {
            text.SetLocalization();
        }
        foreach (DropdownLocalization dropdown in FindObjectsOfType<DropdownLocalization>(true))
        {
            dropdown.SetLocalization();
        }
    }

    /// <summary>
    /// Returns to the profile through the bottom menu before hiding itself.
    /// </summary>
    private void Back()
    {
        FindObjectOfType<MainBottomMenuScreen>().ShowScreen(ScreensController.GetScreen<ProfileScreen>());
        Hide();
    }
}
