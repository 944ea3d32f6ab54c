/*
 * Lets the player set a filter for the short backgammon games lobby, checks it and stores it as
 * JSON in PlayerPrefs under one key. ShortBackgammonGamesFilterData holds the settings, and the
 * static GetGamesFilter reads them back or returns the defaults when nothing is stored. Each time
 * the popup is enabled it copies the stored data into its inputs and toggles. Apply reads them
 * back, validates them, saves, asks the GamesLobbyList to update its rooms and hides the popup.
 * Reset saves the defaults and does the same update. Toggle pairs are kept so that at least one of
 * each pair stays on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Serializable so JsonUtility can write and read it. The field names become the JSON keys, so
/// renaming a field means stored JSON no longer fills it.
/// </summary>
[Serializable]
public class ShortBackgammonGamesFilterData
{
    /// <summary>
    /// When false, UpdateGamesFilterView shows the rate inputs empty and the status and doubling
    /// toggles all on, whatever the other fields hold.
    /// </summary>
    public bool Enabled;
    /// <summary>
    /// A rate of 0 means no bound. ApplyFilter raises negative input to 0, and the view shows 0 as
    /// an empty input.
    /// </summary>
    public int MinRate;
    public int MaxRate;
    /// <summary>
    /// Waiting/InProcess, NoDoubling/Doubling, JacobyRuleOn/Off and BeaverOn/Off are pairs. The
    /// popup never lets both members of a pair be off, and both on selects both kinds.
    /// </summary>
    public bool Waiting;
    public bool InProcess;
    public bool NoDoubling;
    public bool Doubling;
    /// <summary>
    /// The popup's buttons step these through 4, 8, 16, 32, 64.
    /// </summary>
    public int MinProschet;
    public int MaxProschet;
    public bool JacobyRuleOn;
    public bool JacobyRuleOff;
    public bool BeaverOn;
    public bool BeaverOff;
    public bool ShowMatches;
    /// <summary>
    /// The popup's buttons step these through the odd numbers 3 to 13.
    /// </summary>
    public int PointsCountMin;
    public int PointsCountMax;

    /// <summary>
    /// Gives the empty filter: disabled, every toggle on and full ranges. GetGamesFilter returns it
    /// when nothing is stored, and ClearGamesFilter saves it.
    /// </summary>
    public ShortBackgammonGamesFilterData()
    {
        Enabled = false;
        MinRate = 0;
        MaxRate = 0;
        Waiting = true;
        InProcess = true;
        NoDoubling = true;
        Doubling = true;
        MinProschet = 4;
        MaxProschet = 64;
        JacobyRuleOn = true;
        JacobyRuleOff = true;
        BeaverOn = true;
        BeaverOff = true;
        ShowMatches = true;
        PointsCountMin = 3;
        PointsCountMax = 13;
    }

    /// <summary>
    /// Each placeholder sits next to the field of the same name, even though the argument order
    /// differs from the declaration order.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Enabled: {0}, MinRate: {1}, MaxRate: {2}, Doubling: {3}, NoDoubling: {4}, Waiting: {5}, InProcess: {6}, MinProschet: {7}, MaxProschet: {8}, JacobyRuleOn: {9}, JacobyRuleOff: {10} , BeaverOn: {11}, BeaverOff: {12}, ShowMatches: {13}, PointsCountMin: {14}, PointsCountMax: {15}",
            Enabled, MinRate, MaxRate, Doubling, NoDoubling, Waiting, InProcess, MinProschet, MaxProschet, JacobyRuleOn, JacobyRuleOff, BeaverOn, BeaverOff, ShowMatches, PointsCountMin, PointsCountMax);
    }
}

public class ShortBackgammonGamesFilter : PopupComponent
{
    [SerializeField]
    private InputField minRateInput;
    [SerializeField]
    private InputField maxRateInput;
    [SerializeField]
    private Toggle waiting;
    [SerializeField]
    private Toggle inProcess;
    [SerializeField]
    private Toggle noDoubling;
    [SerializeField]
    private Toggle doubling;
    [SerializeField]
    private Text proschetFromText;
    [SerializeField]
    private Text proschetToText;
    [SerializeField]
    private Text pointsCountMinText;
    [SerializeField]
    private Text pointsCountMaxText;
    [SerializeField]
    private Toggle jacobyRuleOn;
    [SerializeField]
    private Toggle jacobyRuleOff;
    [SerializeField]
    private Toggle beaverOn;
    [SerializeField]
    private Toggle beaverOff;
    [SerializeField]
    private Toggle showMatches;
    [SerializeField]
    private Button applyFilterButton;
    [SerializeField]
    private Button resetFilterButton;

    [SerializeField]
    private GameObject noMatches;
    /// <summary>
    /// Shown only while the Doubling toggle is off. They are updated only from
    /// DoublingToggleChange, so only when that toggle actually changes.
    /// </summary>
    [SerializeField]
    private List<GameObject> noDoubleObjects = new List<GameObject>();

    /// <summary>
    /// Backing fields. Writes go through the properties so that the labels stay in step with the
    /// values.
    /// </summary>
    private int proschetFrom;
    private int proschetTo;
    private int pointsCountMin;
    private int pointsCountMax;
    /// <summary>
    /// Range shown whenever doubling is off. It matches the data class defaults.
    /// </summary>
    private int minProschetDefault = 4;
    private int maxProschetDefault = 64;

    /// <summary>
    /// The setter writes the label before storing the value, for example 16 gives "X16".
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

    public int ProschetTo
    {
        get { return proschetTo; }
        set
        {
            proschetToText.text = "X" + value;
            proschetTo = value;
        }
    }

    private int PointsCountMin
    {
        get { return pointsCountMin; }
        set
        {
            // The label shows the bare number, for example 7 gives "7".
            pointsCountMinText.text = value + "";
            pointsCountMin = value;
        }
    }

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
    /// Reloads the stored filter each time the popup is shown, so edits that were not applied
    /// before it was hidden are dropped.
    /// </summary>
    private void OnEnable()
    {
        UpdateGamesFilterView();
    }

    /// <summary>
    /// Set by the first call to Start, which then returns early on every later call.
    /// </summary>
    private bool listenersAdded;

    private void Start()
    {
        // UpdateGamesFilterView calls this on every enable, so the listeners are added once only.
        if (listenersAdded) return;
        listenersAdded = true;
        doubling.onValueChanged.AddListener(DoublingToggleChange);
        noDoubling.onValueChanged.AddListener(NoDoublingToggleChange);
        waiting.onValueChanged.AddListener(WaitingToggleChange);
        inProcess.onValueChanged.AddListener(InProcessToggleChange);
        jacobyRuleOn.onValueChanged.AddListener(JacobyRuleOnToggleChange);
        jacobyRuleOff.onValueChanged.AddListener(JacobyRuleOffToggleChange);
        beaverOn.onValueChanged.AddListener(BeaverOnToggleChange);
        beaverOff.onValueChanged.AddListener(BeaverOffToggleChange);
        applyFilterButton.onClick.AddListener(ApplyFilter);
        resetFilterButton.onClick.AddListener(ResetFilter);
        showMatches.onValueChanged.AddListener(ShowMatchesToggleChange);
    }

    /// <summary>
    /// Doubles the value and wraps to 4 after 64: 4→8→16→32→64→4.
    /// </summary>
    public void ChangeProschetFrom()
    {
        if (proschetFrom < 64) ProschetFrom = proschetFrom * 2;
        else ProschetFrom = 4;
    }

    public void ChangeProschetTo()
    {
        if (proschetTo < 64) ProschetTo = proschetTo * 2;
        else ProschetTo = 4;
    }

    /// <summary>
    /// Adds 2 and wraps to 3 at 13 or above: 3→5→7→9→11→13→3.
    /// </summary>
    public void ChangePointCountMin()
    {
        if (PointsCountMin < 13) PointsCountMin += 2;
        else PointsCountMin = 3;
    }

    public void ChangePointCountMax()
    {
        if (PointsCountMax < 13) PointsCountMax += 2;
        else PointsCountMax = 3;
    }

    /// <summary>
    /// Turning Doubling off while NoDoubling is also off turns NoDoubling back on. That fires
    /// NoDoublingToggleChange with true, which does nothing.
    /// </summary>
    private void DoublingToggleChange(bool isOn)
    {
        if (!isOn && !noDoubling.isOn)
        {
            noDoubling.isOn = true;
        }
        for (int i = 0; i < noDoubleObjects.Count; i++)
        {
            noDoubleObjects[i].SetActive(!isOn);
        }
    }

    /// <summary>
    /// Mirrors DoublingToggleChange so that one of the two doubling toggles always stays on.
    /// </summary>
    private void NoDoublingToggleChange(bool isOn)
    {
        if (!isOn && !doubling.isOn)
        {
            doubling.isOn = true;
        }
    }

    /// <summary>
    /// Waiting and InProcess guard each other in the same way.
    /// </summary>
    private void WaitingToggleChange(bool isOn)
    {
        if (!isOn && !inProcess.isOn)
        {
            inProcess.isOn = true;
        }
    }

    private void InProcessToggleChange(bool isOn)
    {
        if (!isOn && !waiting.isOn)
        {
            waiting.isOn = true;
        }
    }

    /// <summary>
    /// The Jacoby pair and the beaver pair below follow the same rule.
    /// </summary>
    private void JacobyRuleOnToggleChange(bool isOn)
    {
        if (!isOn && !jacobyRuleOff.isOn)
        {
            jacobyRuleOff.isOn = true;
        }
    }

    private void JacobyRuleOffToggleChange(bool isOn)
    {
        if (!isOn && !jacobyRuleOn.isOn)
        {
            jacobyRuleOn.isOn = true;
        }
    }

    private void BeaverOnToggleChange(bool isOn)
    {
        if (!isOn && !beaverOff.isOn)
        {
            beaverOff.isOn = true;
        }
    }

    private void BeaverOffToggleChange(bool isOn)
    {
        if (!isOn && !beaverOn.isOn)
        {
            beaverOn.isOn = true;
        }
    }

    /// <summary>
    /// The noMatches object is shown only while showMatches is off.
    /// </summary>
    private void ShowMatchesToggleChange(bool isOn)
    {
        noMatches.SetActive(!isOn);
    }

    /// <summary>
    /// The checks run in order. The first one that fails shows an error dialog and returns, leaving
    /// the popup open and nothing saved.
    /// </summary>
    private void ApplyFilter()
    {
        int minRate;
        // A failed parse leaves 0, so empty or non-numeric input means no bound.
        int.TryParse(minRateInput.text, out minRate);

        int maxRate;
        int.TryParse(maxRateInput.text, out maxRate);

        if (minRate < 0) minRate = 0;
        if (maxRate < 0) maxRate = 0;

        // A maximum of 0 means no upper bound, so any minimum passes. For example min 50 with max
        // 0 passes, but min 50 with max 20 fails.
        if (maxRate > 0 && minRate > maxRate)
        {
            // Passed to ShowDialog as the sibling position just after this popup.
            int popupIndex = transform.GetSiblingIndex() + 1;
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                LocalizationManager.LangDictionary["Popups.MinRateGreater"], null, 0, popupIndex);
            return;
        }

        // Checked only while doubling is on. With doubling off, From X64 To X4 is saved as it is.
        if (doubling.isOn && ProschetFrom > ProschetTo)
        {
            int popupIndex = transform.GetSiblingIndex() + 1;
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                LocalizationManager.LangDictionary["Popups.MinCalculationGreater"], null, 0, popupIndex);
            return;
        }

        // Checked only while showMatches is on.
        if (showMatches.isOn && PointsCountMin > PointsCountMax)
        {
            int popupIndex = transform.GetSiblingIndex() + 1;
            PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"],
                LocalizationManager.LangDictionary["Popups.MinPointsCountGreater"], null, 0, popupIndex);
            return;
        }

        // Starts from the defaults, and every field is overwritten below.
        ShortBackgammonGamesFilterData data = new ShortBackgammonGamesFilterData();

        data.Enabled = true;
        data.MinRate = minRate;
        data.MaxRate = maxRate;
        data.Waiting = waiting.isOn;
        data.InProcess =inProcess.isOn;
        data.NoDoubling = noDoubling.isOn;
        data.Doubling = doubling.isOn;
        data.MaxProschet = ProschetTo;
        data.MinProschet = ProschetFrom;
        data.JacobyRuleOn = jacobyRuleOn.isOn;
        data.JacobyRuleOff = jacobyRuleOff.isOn;
        data.BeaverOn = beaverOn.isOn;
        data.BeaverOff = beaverOff.isOn;
        data.ShowMatches = showMatches.isOn;
        data.PointsCountMin = pointsCountMin;
        data.PointsCountMax = pointsCountMax;

        // Saved before the lobby list is asked to update its rooms.
        SaveGamesFilter(data);

        FindObjectOfType<GamesLobbyList>().UpdateRooms();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves the default data, reloads the controls from it, updates the lobby rooms, shows a
    /// confirmation dialog at index 0 and hides the popup.
    /// </summary>
    private void ResetFilter()
    {
        ClearGamesFilter();

        UpdateGamesFilterView();

        FindObjectOfType<GamesLobbyList>().UpdateRooms();

        PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Popups.GamesFilter"],
                LocalizationManager.LangDictionary["Popups.FilterWasReset"], null, 0, 0);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Calls Start() here, so the listeners are in place on the first enable, before Unity's Start.
    /// </summary>
    private void UpdateGamesFilterView()
    {
        Start();
        ShortBackgammonGamesFilterData data = GetGamesFilter();

        // A stored rate of 0 is shown as an empty input.
        minRateInput.text = (data.Enabled && data.MinRate > 0) ? data.MinRate.ToString() : "";
        maxRateInput.text = (data.Enabled && data.MaxRate > 0) ? data.MaxRate.ToString() : "";
        // These assignments fire the listeners that Start added, but only when a toggle's value
        // actually changes. A change to doubling is what updates noDoubleObjects.
        waiting.isOn = !data.Enabled || data.Waiting;
        inProcess.isOn = !data.Enabled || data.InProcess;
        noDoubling.isOn = !data.Enabled || data.NoDoubling;
        doubling.isOn = !data.Enabled || data.Doubling;

        // With doubling off, the range shows X4 to X64 and all Jacoby and beaver toggles are on,
        // and the stored values are ignored.
        bool isNotDoubling = !doubling.isOn;
        ProschetFrom = isNotDoubling ? minProschetDefault : data.MinProschet;
        ProschetTo = isNotDoubling ? maxProschetDefault : data.MaxProschet;

        jacobyRuleOn.isOn = isNotDoubling || data.JacobyRuleOn;
        jacobyRuleOff.isOn = isNotDoubling || data.JacobyRuleOff;

        beaverOn.isOn = isNotDoubling || data.BeaverOn;
        beaverOff.isOn = isNotDoubling || data.BeaverOff;

        // Show-matches and the points range come straight from the data, even when Enabled is
        // false.
        showMatches.isOn = data.ShowMatches;

        PointsCountMin = data.PointsCountMin;
        PointsCountMax = data.PointsCountMax;
    }

    private void SaveGamesFilter(ShortBackgammonGamesFilterData filterData)
    {
        // Overwrites whatever filter was stored under this key.
        PlayerPrefs.SetString("SBGamesFilterData", JsonUtility.ToJson(filterData));
    }

    /// <summary>
    /// Static, so code without a popup instance can read the stored filter.
    /// </summary>
    public static ShortBackgammonGamesFilterData GetGamesFilter()
    {
        string filterString = PlayerPrefs.GetString("SBGamesFilterData");
        // A missing key yields an empty string here, which gives the defaults.
        if (string.IsNullOrEmpty(filterString))
        {
            return new ShortBackgammonGamesFilterData();
        }
        else
        {
            return JsonUtility.FromJson<ShortBackgammonGamesFilterData>(filterString);
        }
    }

    private void ClearGamesFilter()
    {
        SaveGamesFilter(new ShortBackgammonGamesFilterData());
    }
}
