/*
 * Shows a club's statistics for a chosen date range and game type: totals as text, plus a line
 * chart of games and wins or of rake per day. Enabling the panel resets the tab, sets up the
 * chart, fills in a default week once, and posts the range to club_info. Each newly picked date
 * sends a new request, while a tab change only redraws from the stored reply. Chart tooltips come
 * from GetTextForIndicatorPosition, which reads the same arrays the chart was drawn from, point by
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

public class ManageClubMainContent : DynamicClubInfo
{
    [SerializeField]
    private LineChart chart;

    public Color32 firstColor;

    public Color32 secondColor;

    [SerializeField]
    protected Text fromDateText;

    [SerializeField]
    protected Text toDateText;

    [SerializeField]
    protected Button fromDateSelectButton;

    [SerializeField]
    protected Button toDateSelectButton;

    [SerializeField]
    private GameObject loadingIndicator;

    [SerializeField]
    private GameObject noDataText;

    public Text allGamesCount;

    public Text rakeSumCount;

    public Text agentsCount;

    public Text weekRakeCount;

    [SerializeField]
    private DropdownController dropdownController;

    [SerializeField]
    private GameObject gamesLegend;

    [SerializeField]
    private GameObject rakeLegend;

    [SerializeField]
    private Dropdown gameTypeDropdown;

    public ManageClub manageClub;

    // The game type of each option, kept when an option is removed.
    List<int> optionGameTypes;
    
    #region Chart stuff

    /// <summary>
    /// Request body for club_info: the dates are sent as dd.MM.yyyy text, and game_type is taken
    /// from the dropdown.
    /// </summary>
    private class GetClubInfoRequest : ClubServerRequest
    {
        public int game_type;
        public string date_start = "";
        public string date_end = "";
    }

    #endregion

    /// <summary>
    /// Both dates are replaced by the past week on the first enable.
    /// </summary>
    protected DateTime fromDate = DateTime.Now;
        
    protected DateTime toDate = DateTime.Now;
        
    private NetworkHelper networkHelper = new NetworkHelper();

    /// <summary>
    /// Holds the last reply; it stays null until the first response arrives, and FillCharts checks
    /// for that.
    /// </summary>
    private ClubInfoResponseContent clubInfo;

    [Serializable]
    private class ClubInfoResponse : ServerResponse
    {
        public ClubInfoResponseContent content;
    }
        
    [Serializable]
    private class ClubInfoResponseContent
    {
        public int games_count;
            
        public int win_count;
            
        public int user_count;
            
        public int agent_count;
            
        public float rake;
            
        public float rake_week;
            
        /// <summary>
        /// Daily series; game_date in each item is text holding milliseconds since the Unix epoch.
        /// </summary>
        public ClubInfoGamesItem[] games_by_dates;
            
        public ClubInfoRakeItem[] rake_by_dates;
    }
        
    [Serializable]
    private class ClubInfoGamesItem
    {
        public int games_count;
            
        public int games_win;
            
        public string game_date = "";
    }

    [Serializable]
    private class ClubInfoRakeItem
    {
        public int rake;
            
        public string game_date = "";
    }

    private void Start()
    {
        fromDateSelectButton.onClick.AddListener(SelectFromDate);
        toDateSelectButton.onClick.AddListener(SelectToDate);

        // Starts as 0, 1, 2, and so on, one entry per option, so an option's index equals its game
        // type until options are removed.
        optionGameTypes = Enumerable.Range(0, gameTypeDropdown.options.Count).ToList();
        // If the user's game types lack short backgammon, the option with exactly that label text,
        // leading space included, is removed from both lists. For example, removing index 2 of
        // four options leaves game types 0, 1, 3.
        if (!Array.Exists(UserDataManager.Instance.game_types, item => item == Constants.GameTypes.SHORT_BACKGAMMON))
        {
            for (int i = 0; i < gameTypeDropdown.options.Count; i++)
            {
                if (gameTypeDropdown.options[i].text == " Нарды короткие")
                {
                    gameTypeDropdown.options.RemoveAt(i);
                    optionGameTypes.RemoveAt(i);
                }
            }
        }
    }

    private void SetFromToDates()
    {
        // Day, month and year are joined with slashes and without leading zeros.
        fromDateText.text = fromDate.Day + "/" + fromDate.Month + "/" + fromDate.Year;
        toDateText.text = toDate.Day + "/" + toDate.Month + "/" + toDate.Year;
    }

    private void SelectFromDate()
    {
        var datePicker = PopupsController.GetPopup<DatePicker>();

        // The shared picker holds one handler, so each button replaces the previous one; a picked
        // date updates the labels and reloads.
        datePicker.DateSelected = date =>
        {
            fromDate = date;
            SetFromToDates();
            LoadData();
        };

        datePicker.ShowPopup(fromDate);
    }

    private void SelectToDate()
    {
        var datePicker = PopupsController.GetPopup<DatePicker>();

        datePicker.DateSelected = date =>
        {
            toDate = date;
            SetFromToDates();
            LoadData();
        };

        datePicker.ShowPopup(toDate);
    }

    private void OnEnable()
    {
        dropdownController.ShowTab(0);
        // Removing the handler before adding it keeps a single subscription however many times the
        // panel is enabled.
        dropdownController.tabSelected -= TabSelected;
        dropdownController.tabSelected += TabSelected;
        
        ConfigChart();

        SetDefaultDates();
        SetFromToDates();

        LoadData();
    }

    private bool defaultDatesWasSet;

    /// <summary>
    /// Runs once per component lifetime, so later enables keep the dates the user picked. The
    /// default range is from seven days before now up to now.
    /// </summary>
    private void SetDefaultDates()
    {
        if (defaultDatesWasSet) return;

        defaultDatesWasSet = true;
        toDate = DateTime.Now;
        fromDate = toDate.AddDays(-7);
    }

    private void OnDisable()
    {
        dropdownController.tabSelected -= TabSelected;
    }

    /// <summary>
    /// Only redraws from the stored reply; no request is sent.
    /// </summary>
    void TabSelected(int index)
    {
        FillCharts();
    }

    public void LoadData()
    {
        loadingIndicator.SetActive(true);
        noDataText.SetActive(false);

        GetClubInfoRequest c = new GetClubInfoRequest();
        c.user_hash = UserInfo.UserHash;
        c.club_hash = manageClub.club_hash;
        c.date_start = fromDate.ToString("dd.MM.yyyy");
        c.date_end = toDate.ToString("dd.MM.yyyy");
        // The option's game type is sent: the options' order matches the server's game type values,
        // and before Start (the first enable) no option is removed yet.
        c.game_type = optionGameTypes == null ? gameTypeDropdown.value : optionGameTypes[gameTypeDropdown.value];

        string json = JsonUtility.ToJson(c);
        StartCoroutine(networkHelper.Post("service/client/club_info", json, response =>
                {
                    loadingIndicator.SetActive(false);

                    ClubInfoResponse clubInfoResponse = JsonUtility.FromJson<ClubInfoResponse>(response);

                    clubInfo = clubInfoResponse.content;

                    FillUI();
                }
            )
        );
    }

    private void FillUI()
    {
        // For example, 40 games with 12 wins show as "40 / 12".
        allGamesCount.text = clubInfo.games_count + " / " + clubInfo.win_count;
        // The "n2" format gives two decimals with group separators of the current culture.
        rakeSumCount.text = clubInfo.rake.ToString("n2");
        // Shows users plus agents over agents; for example, 10 users and 3 agents give "13 / 3".
        agentsCount.text = (clubInfo.user_count + clubInfo.agent_count) + " / " + clubInfo.agent_count;
        weekRakeCount.text = clubInfo.rake_week.ToString("n2");

        FillCharts();
    }

    /// <summary>
    /// position is the x index given to each point when the chart was drawn, so it indexes the
    /// array of the tab currently shown.
    /// </summary>
    public override string GetTextForIndicatorPosition(int position)
    {
        string label = "";

        if (dropdownController.selectedIndex == 0)
        {
            ClubInfoGamesItem item = clubInfo.games_by_dates[position];
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
            // Milliseconds are divided into seconds and added to the epoch; for example,
            // "86400000" gives 86400 seconds, one day after it. No time zone conversion is
            // applied.
            date = date.AddSeconds(System.Convert.ToDouble(item.game_date) / 1000);
            label = String.Format(LocalizationManager.LangDictionary["Date"] + ": {0}\n" + LocalizationManager.LangDictionary["TotalGames"] + ": {1}\n" + LocalizationManager.LangDictionary["Clubs.Won"] + ": {2}", date.ToString("dd.MM.yyyy"), item.games_count, item.games_win);
        }
        else
        {
            ClubInfoRakeItem item = clubInfo.rake_by_dates[position];
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
            date = date.AddSeconds(System.Convert.ToDouble(item.game_date) / 1000);
            label = String.Format(LocalizationManager.LangDictionary["Date"] + ": {0}\nRake: {1}", date.ToString("dd.MM.yyyy"), item.rake);
        }

        return label;
    }

    private void FillCharts()
    {
        // No reply has arrived yet, so there is nothing to draw.
        if (clubInfo == null) return;

        if (dropdownController.selectedIndex == 0)
        {
            ShowGamesCharts(clubInfo.games_by_dates);
        }
        else
        {
            ShowRakeCharts(clubInfo.rake_by_dates);
        }
    }

    private void ConfigChart()
	{
		chart.Config.ValueIndicatorSize = 12;

		chart.XAxis.ShouldDrawLines = false;
		chart.XAxis.DashedLine = true;
		chart.XAxis.LineThickness = 1;
		chart.XAxis.LabelColor = Color.white;
		// The default of 12 lines is replaced by the point count whenever data is drawn.
		chart.XAxis.LinesCount = 12;

		chart.YAxis.DashedLine = true;
		chart.YAxis.LineThickness = 1;
		chart.YAxis.LabelColor = Color.white;
	}

    private void ShowGamesCharts(ClubInfoGamesItem[] data)
    {
        rakeLegend.SetActive(false);
        // An empty series hides the chart and its legend and shows the no-data text instead.
        gamesLegend.SetActive(data.Length != 0);
        noDataText.SetActive(data.Length == 0);
        chart.gameObject.SetActive(data.Length != 0);

        if (data.Length == 0) return;

        // Old series are cleared so a redraw does not stack on top of the previous one.
        chart.GetChartData().DataSets.Clear();

		var gamesDataSet = new LineDataSet();
        gamesDataSet.LineColor = firstColor;
		gamesDataSet.FillColor = firstColor;

        var winsDataSet = new LineDataSet();
        winsDataSet.LineColor = secondColor;
		winsDataSet.FillColor = secondColor;

        List<string> customLabels = new List<string>();

        for (var i = 0; i < data.Length; i++)
        {
            ClubInfoGamesItem eachItem = data[i];

            // x is the array index, not a date; dates appear only as the custom labels built
            // alongside it.
            gamesDataSet.AddEntry(new LineEntry(i, eachItem.games_count));
            winsDataSet.AddEntry(new LineEntry(i, eachItem.games_win));
            
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
            date = date.AddSeconds(System.Convert.ToDouble(eachItem.game_date) / 1000);
            customLabels.Add(date.ToString("dd/MM"));
        }

        // One grid line per day in the reply.
        chart.XAxis.LinesCount = data.Length;

        chart.GetChartData().DataSets.Add(gamesDataSet);
		chart.GetChartData().DataSets.Add(winsDataSet);
        chart.GetChartData().CustomLables = customLabels;

        // Marks the chart so it redraws with the new data sets and labels.
        chart.SetDirty();
    }

    private void ShowRakeCharts(ClubInfoRakeItem[] data)
    {
        // Same steps as the games chart, but with a single rake series drawn in firstColor.
        rakeLegend.SetActive(data.Length != 0);
        gamesLegend.SetActive(false);
        noDataText.SetActive(data.Length == 0);
        chart.gameObject.SetActive(data.Length != 0);
        if (data.Length == 0) return;

        chart.gameObject.SetActive(true);

        chart.GetChartData().DataSets.Clear();

        var lineDataSet = new LineDataSet();
        lineDataSet.LineColor = firstColor;
        lineDataSet.FillColor = firstColor;

        List<string> customLabels = new List<string>();

        for (var i = 0; i < data.Length; i++)
        {
            ClubInfoRakeItem eachItem = data[i];

            lineDataSet.AddEntry(new LineEntry(i, eachItem.rake));
				
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
            date = date.AddSeconds(System.Convert.ToDouble(eachItem.game_date) / 1000);
            customLabels.Add(date.ToString("dd/MM"));
        }

        chart.XAxis.LinesCount = data.Length;

        chart.GetChartData().DataSets.Add(lineDataSet);
        chart.GetChartData().CustomLables = customLabels;
        chart.SetDirty();
    }
}
