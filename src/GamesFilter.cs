/*
 * Edits, checks and stores the lobby game filter shown in a popup. OnEnable loads the saved
 * GamesFilterData from PlayerPrefs into the inputs and toggles. Apply reads them back, validates
 * the ranges, saves a new record as JSON and asks the scene's GamesLobbyList to refresh its rooms;
 * Reset saves a default record instead. Paired toggles keep at least one of each pair on. The
 * shortBackgammon flag adds the proschet, beaver, match and points controls to loading, wiring and
 * saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GamesFilter : PopupComponent
{
    /// <summary>
    /// When false, the short-only controls are never wired, loaded or saved, and they keep the
    /// record's default values.
    /// </summary>
    public bool shortBackgammon;
    public InputField minRateInput;
    public InputField maxRateInput;
    public Toggle doubling;
    public Toggle noDoubling;
    public Toggle waiting;
    public Toggle inProcess;

    [SerializeField] private Text proschetFromText;
    [SerializeField] private Text proschetToText;
    [SerializeField] private Text pointsCountMinText;
    [SerializeField] private Text pointsCountMaxText;
    [SerializeField] private Toggle beaverOn;
    [SerializeField] private Toggle beaverOff;
    [SerializeField] private Toggle showMatches;
    /// <summary>
    /// These objects are shown while doubling is off and hidden while it is on.
    /// </summary>
    [SerializeField] private List<GameObject> noDoubleObjects;
    [SerializeField] private GameObject noMatches;

    public Button resetFilterButton;
    public Button applyFilterButton;

    private int proschetFrom;

    /// <summary>
    /// Each of these setters writes the label as well as the field, so assigning through the
    /// property keeps text and value in step; proschet labels get an X prefix, e.g. 16 shows as
    /// X16.
    /// </summary>
    private int ProschetFrom
    {
        get { return proschetFrom; }
        set
        {
            proschetFromText.text = "X" + value;
            proschetFrom = value;
        }
    }

    private int proschetTo;

    public int ProschetTo
    {
        get { return proschetTo; }
        set
        {
            proschetToText.text = "X" + value;
            proschetTo = value;
        }
    }

    private int pointsCountMin;

    private int PointsCountMin
    {
        get { return pointsCountMin; }
        set
        {
            pointsCountMinText.text = value + "";
            pointsCountMin = value;
        }
    }

    private int pointsCountMax;

    private int PointsCountMax
    {
        get { return pointsCountMax; }
        set
        {
            pointsCountMaxText.text = value + "";
            pointsCountMax = value;
        }
    }

    /// <summary>
    /// These are used for the proschet range when doubling is off at load time, and they match the
    /// GamesFilterData defaults.
    /// </summary>
    private int minProschetDefault = 4;
    private int maxProschetDefault = 64;

    private void Start()
    {
        resetFilterButton.onClick.AddListener(ResetFilter);
        applyFilterButton.onClick.AddListener(ApplyFilter);

        doubling.onValueChanged.AddListener(DoublingToggleChange);
        noDoubling.onValueChanged.AddListener(NoDoublingToggleChange);

        waiting.onValueChanged.AddListener(WaitingToggleChange);
        inProcess.onValueChanged.AddListener(InProcessToggleChange);

        if (shortBackgammon)
        {
            beaverOn.onValueChanged.AddListener(BeaverOnToggleChange);
            beaverOff.onValueChanged.AddListener(BeaverOffToggleChange);
            showMatches.onValueChanged.AddListener(ShowMatchesToggleChange);
        }
    }

    /// <summary>
    /// On the first enable this runs before Start attaches the toggle listeners, so the pair rules
    /// and the noDoubleObjects update only react on later enables.
    /// </summary>
    private void OnEnable()
    {
        UpdateGamesFilterView();
    }

    /// <summary>
    /// Steps through powers of two and wraps around: 4, 8, 16, 32, 64, then back to 4.
    /// </summary>
    public void ChangeProschetFrom()
    {
        if (proschetFrom < 64)
            ProschetFrom *= 2;
        else
            ProschetFrom = 4;
    }

    public void ChangeProschetTo()
    {
        if (proschetTo < 64)
            ProschetTo *= 2;
        else
            ProschetTo = 4;
    }

    /// <summary>
    /// Steps by two and wraps around: 3, 5, 7, 9, 11, 13, then back to 3.
    /// </summary>
    public void ChangePointCountMin()
    {
        if (PointsCountMin < 13)
            PointsCountMin += 2;
        else
            PointsCountMin = 3;
    }

    public void ChangePointCountMax()
    {
        if (PointsCountMax < 13)
            PointsCountMax += 2;
        else
            PointsCountMax = 3;
    }

    /// <summary>
    /// Switching one beaver toggle off while the other is also off turns the other back on, so the
    /// pair can never end with both off; the doubling and waiting/in-process pairs below follow the
    /// same rule.
    /// </summary>
    private void BeaverOnToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (beaverOff.isOn == false)
            {
                beaverOff.isOn = true;
            }
        }
    }

    private void BeaverOffToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (beaverOn.isOn == false)
            {
                beaverOn.isOn = true;
            }
        }
    }

    private void ShowMatchesToggleChange(bool isOn)
    {
        noMatches.SetActive(!isOn);
    }

    /// <summary>
    /// Besides keeping the pair rule, this shows noDoubleObjects while doubling is off, on every
    /// change.
    /// </summary>
    private void DoublingToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (noDoubling.isOn == false)
            {
                noDoubling.isOn = true;
            }
        }

        for (int i = 0; i < noDoubleObjects.Count; i++)
        {
            noDoubleObjects[i].SetActive(!isOn);
        }
    }

    private void NoDoublingToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (doubling.isOn == false)
            {
                doubling.isOn = true;
            }
        }
    }

    private void WaitingToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (inProcess.isOn == false)
            {
                inProcess.isOn = true;
            }
        }
    }

    private void InProcessToggleChange(bool isOn)
    {
        if (isOn == false)
        {
            if (waiting.isOn == false)
            {
                waiting.isOn = true;
            }
        }
    }

    /// <summary>
    /// A disabled filter shows blank rates and every toggle on, which is what a reset looks like. A
    /// rate of 0 also stays blank because 0 means no bound. In the short variant, if doubling ends
    /// up off, the proschet range shows its 4 to 64 defaults and both beaver toggles show on
    /// instead of the saved values.
    /// </summary>
    private void UpdateGamesFilterView()
    {
        var filter = GetGamesFilter();
        minRateInput.text = filter.Enabled && filter.MinRate > 0 ? filter.MinRate.ToString() : "";
        maxRateInput.text = filter.Enabled && filter.MaxRate > 0 ? filter.MaxRate.ToString() : "";
        // Setting isOn raises the attached listeners, so a pair rule may adjust the partner toggle
        // before the partner's own line assigns it.
        doubling.isOn = filter.Enabled == false || filter.Doubling;
        noDoubling.isOn = filter.Enabled == false || filter.NoDoubling;
        waiting.isOn = filter.Enabled == false || filter.Waiting;
        inProcess.isOn = filter.Enabled == false || filter.InProcess;

        if (shortBackgammon)
        {
            var useProschetDefaults = !doubling.isOn;

            ProschetFrom = useProschetDefaults ? minProschetDefault : filter.MinProschet;
            ProschetTo = useProschetDefaults ? maxProschetDefault : filter.MaxProschet;
            beaverOn.isOn = useProschetDefaults || filter.BeaverOn;
            beaverOff.isOn = useProschetDefaults || filter.BeaverOff;
            showMatches.isOn = filter.ShowMatches;
            PointsCountMin = filter.PointsCountMin;
            PointsCountMax = filter.PointsCountMax;
        }
    }

    /// <summary>
    /// Saves a default record, so GetGamesFilter then returns Enabled false; the form is redrawn
    /// from it, the lobby is refreshed, a confirmation is shown and the popup closes.
    /// </summary>
    private void ResetFilter()
    {
        ClearGamesFilter();
        UpdateGamesFilterView();
        FindObjectOfType<GamesLobbyList>().UpdateRooms();
        PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Popups.GamesFilter"],
            LocalizationManager.LangDictionary["Popups.FilterWasReset"]);
        this.gameObject.SetActive(false);
    }

    private void ApplyFilter()
    {
        int minRate;
        int maxRate;

        // An empty or non-numeric field makes TryParse yield 0, and negatives are clamped to 0
        // below, so any of these means no bound.
        int.TryParse(minRateInput.text, out minRate);
        int.TryParse(maxRateInput.text, out maxRate);

        if (minRate <= 0)
        {
            minRate = 0;
        }

        if (maxRate <= 0)
        {
            maxRate = 0;
        }

        // A max of 0 turns the order check off: min 50 with max 20 is rejected, while min 50 with
        // an empty max is accepted.
        if (maxRate > 0 && minRate > maxRate)
        {
            // The error popup goes into the sibling slot just after this popup, so it is drawn on
            // top of it.
            var popupIndex = transform.GetSiblingIndex() + 1;
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                LocalizationManager.LangDictionary["Popups.MinRateGreater"],
                null, 0, popupIndex);
            return;
        }

        if (shortBackgammon)
        {
            // The proschet order is checked only while doubling is on, and the points order only
            // while matches are shown, e.g. X64 to X4 passes when doubling is off.
            if (doubling.isOn && ProschetFrom > ProschetTo)
            {
                var popupIndex = transform.GetSiblingIndex() + 1;
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                    LocalizationManager.LangDictionary["Popups.MinCalculationGreater"],
                    null, 0, popupIndex);
                return;
            }

            if (showMatches.isOn && PointsCountMin > PointsCountMax)
            {
                var popupIndex = transform.GetSiblingIndex() + 1;
                PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                    LocalizationManager.LangDictionary["Popups.MinPointsCountGreater"],
                    null, 0, popupIndex);
                return;
            }
        }

        // A fresh record starts from the constructor defaults, so the normal variant saves the
        // short-only fields as 4, 64, true, true, true, 3 and 13.
        var filter = new GamesFilterData();

        filter.Enabled = true;
        filter.MinRate = minRate;
        filter.MaxRate = maxRate;
        filter.Doubling = doubling.isOn;
        filter.NoDoubling = noDoubling.isOn;
        filter.Waiting = waiting.isOn;
        filter.InProcess = inProcess.isOn;

        if (shortBackgammon)
        {
            filter.MaxProschet = ProschetTo;
            filter.MinProschet = ProschetFrom;
            filter.BeaverOn = beaverOn.isOn;
            filter.BeaverOff = beaverOff.isOn;
            filter.ShowMatches = showMatches.isOn;
            filter.PointsCountMin = pointsCountMin;
            filter.PointsCountMax = pointsCountMax;
        }

        SaveGamesFilter(filter);
        // Saving comes before the refresh, so the stored filter is already updated when
        // UpdateRooms runs.
        FindObjectOfType<GamesLobbyList>().UpdateRooms();
        this.gameObject.SetActive(false);
    }

    private void ClearGamesFilter()
    {
        var filter = new GamesFilterData();

        SaveGamesFilter(filter);
    }

    /// <summary>
    /// Static, so other code can read the saved filter without this popup; a missing or empty key
    /// yields a default record with Enabled false.
    /// </summary>
    public static GamesFilterData GetGamesFilter()
    {
        var filter = PlayerPrefs.GetString("GamesFilterData");

        if (string.IsNullOrEmpty(filter))
        {
            return new GamesFilterData();
        }

        return JsonUtility.FromJson<GamesFilterData>(filter);
    }

    private void SaveGamesFilter(GamesFilterData filter)
    {
        var filterJson = JsonUtility.ToJson(filter);

        PlayerPrefs.SetString("GamesFilterData", filterJson);
    }
}

/// <summary>
/// JsonUtility serializes these public fields. The constructor values are what a reset or a first
/// run produces: filter disabled, no rate bounds, every toggle on, proschet 4 to 64 and points 3 to
/// 13.
/// </summary>
[Serializable]
public class GamesFilterData
{
    public bool Enabled;
    public int MinRate;
    public int MaxRate;
    public bool Doubling;
    public bool NoDoubling;
    public bool Waiting;
    public bool InProcess;

    public int MinProschet;
    public int MaxProschet;
    public bool BeaverOn;
    public bool BeaverOff;
    public bool ShowMatches;
    public int PointsCountMin;
    public int PointsCountMax;

    public GamesFilterData()
    {
        Enabled = false;
        MinRate = 0;
        MaxRate = 0;
        Doubling = true;
        NoDoubling = true;
        Waiting = true;
        InProcess = true;

        MinProschet = 4;
        MaxProschet = 64;
        BeaverOn = true;
        BeaverOff = true;
        ShowMatches = true;
        PointsCountMin = 3;
        PointsCountMax = 13;
    }

    public override string ToString()
    {
        return
            $"Enabled: {Enabled}, MinRate: {MinRate}, MaxRate: {MaxRate}, Doubling: {Doubling}, NoDoubling: {NoDoubling}, Waiting: {Waiting}, InProcess: {InProcess}, MinProschet: {MinProschet}, MaxProschet: {MaxProschet},  BeaverOn: {BeaverOn}, BeaverOff: {BeaverOff}, ShowMatches: {ShowMatches}, PointsCountMin: {PointsCountMin}, PointsCountMax: {PointsCountMax}";
    }
}
