/*
 * Builds the country list for phone-number entry from one of two JSON assets, chosen by the
 * current language, and gives the number field the dial code and mask of the chosen country.
 * Awake, OnEnable and Start each rebuild the list, so it follows language changes made while the
 * screen was away. Picking a country looks up its entry in formatsList by name. While this screen
 * is enabled, any TournamentLobbyMessagesHandler in the scene is switched off, and OnDisable
 * switches it back on.
 */
using UnityEngine;

public class LoginScreenController : ScreenComponent
{
    public TextAsset mobileFormatsJson;
    public TextAsset mobileFormatsJsonEng;
    public MobileNumberField mobileNumberField;
    public CountrySelectionList countrySelectionList;
    public GameObject quitButton;

    private MobileFormats formatsList;

    protected override void Awake()
    {
        base.Awake();
        SetCountrySelectionLanguage();
        countrySelectionList.countrySelected += CountrySelected;
    }

    public void SetCountrySelectionLanguage()
    {
        if (!countrySelectionList)
        {
            return;
        }

        // The list is cleared first because this method runs several times in a lifecycle, and
        // each run would otherwise append duplicate country names.
        countrySelectionList.Clear();
        // Russian loads mobileFormatsJson and every other language loads the English asset;
        // formatsList is replaced as a whole and CountrySelected later searches it.
        formatsList = JsonUtility.FromJson<MobileFormats>(LocalizationManager.GetLanguage() == Languages.Russian ? mobileFormatsJson.text : mobileFormatsJsonEng.text);
        // The first entry becomes the default format, so the JSON must hold at least one country
        // or this index throws.
        mobileNumberField.SetFormat(formatsList.formats[0].code, formatsList.formats[0].format);

        foreach (var country in formatsList.formats)
        {
            countrySelectionList.AddItem(country.name);
        }

        countrySelectionList.SetupLanguageName();
    }

    private void OnEnable()
    {
        SetCountrySelectionLanguage();
        var tournamentLobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
        if (tournamentLobbyMessagesHandler)
        {
            tournamentLobbyMessagesHandler.enabled = false;
        }
    }

    private void OnDisable()
    {
        var tournamentLobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
        if (tournamentLobbyMessagesHandler)
        {
            tournamentLobbyMessagesHandler.enabled = true;
        }
    }

    private void Start()
    {
        SetCountrySelectionLanguage();
        quitButton.SetActive(false);
        var tournamentLobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
        if (tournamentLobbyMessagesHandler)
        {
            tournamentLobbyMessagesHandler.enabled = false;
        }
    }

    private void OnDestroy()
    {
        countrySelectionList.countrySelected -= CountrySelected;
    }

    void CountrySelected(string countryName)
    {
        // Matching is by exact display name from the loaded JSON. If several entries share a name,
        // the last one applies. If none matches, the field keeps its current format.
        foreach (var country in formatsList.formats)
        {
            if (country.name.Equals(countryName))
            {
                mobileNumberField.SetFormat(country.code, country.format);
            }
        }
    }
}

[System.Serializable]
class MobileFormats
{
    public MobileNumberFormatModel[] formats;
}

[System.Serializable]
class MobileNumberFormatModel
{
    public string name = "";
    public string code = "";
    public string format = "";
}
