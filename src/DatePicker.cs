/*
 * A popup for picking a date with up and down buttons for day, month and year. ShowPopup seeds the
 * date and activates the popup. Each button steps the date with DateTime arithmetic. OK passes the
 * date to DateSelected and closes. OnDisable clears the subscriber, so every show needs a fresh
 * subscription.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DatePicker : PopupComponent
{
    public delegate void OnDatePickerDateSelected(DateTime date);

    /// <summary>
    /// Событие выбора даты 
    /// передает выбранную дату
    /// </summary>
    public OnDatePickerDateSelected DateSelected;

    [SerializeField]
    private Text dayText;
    [SerializeField]
    private Text monthText;
    [SerializeField]
    private Text yearText;
    [SerializeField]
    private Button dayUpButton;
    [SerializeField]
    private Button dayDownButton;
    [SerializeField]
    private Button monthUpButton;
    [SerializeField]
    private Button monthDownButton;
    [SerializeField]
    private Button yearUpButton;
    [SerializeField]
    private Button yearDownButton;
    [SerializeField]
    private Button okButton;

    /// <summary>
    /// Every change goes through this setter, which rewrites all three labels. The DateTime.Now
    /// initial value reaches the labels only once ShowPopup or a button assigns the date.
    /// </summary>
    private DateTime currentDate
    {
        get
        {
            return _currentDate;
        }
        set
        {
            _currentDate = value;

            dayText.text = _currentDate.Day.ToString();
            monthText.text = _currentDate.Month.ToString();
            yearText.text = _currentDate.Year.ToString();
        }
    }
    private DateTime _currentDate = DateTime.Now;

    private void Start()
    {
        okButton.onClick.AddListener(OkButtonAction);
        dayUpButton.onClick.AddListener(() => ChangeDay(true));
        dayDownButton.onClick.AddListener(() => ChangeDay(false));
        monthUpButton.onClick.AddListener(() => ChangeMonth(true));
        monthDownButton.onClick.AddListener(() => ChangeMonth(false));
        yearUpButton.onClick.AddListener(() => ChangeYear(true));
        yearDownButton.onClick.AddListener(() => ChangeYear(false));
    }

    private void OnDisable()
    {
        DateSelected = null;
    }

    public void ShowPopup(DateTime startDate)
    {
        currentDate = startDate;
        gameObject.SetActive(true);
    }

    private void OkButtonAction()
    {
        if (DateSelected != null)
        {
            DateSelected(currentDate);
        }
        gameObject.SetActive(false);
    }

    private void ChangeDay(bool up)
    {
        // Days roll over into neighbouring months and years, e.g. 31 December plus one day becomes
        // 1 January of the next year.
        currentDate = currentDate.AddDays(up ? 1 : -1);
    }

    private void ChangeMonth(bool up)
    {
        // AddMonths clamps the day to the target month's length. For example, 31 March minus one
        // month gives 28 or 29 February, and stepping back up gives 28 or 29 March, not 31.
        currentDate = currentDate.AddMonths(up ? 1 : -1);
    }

    private void ChangeYear(bool up)
    {
        currentDate = currentDate.AddYears(up ? 1 : -1);
    }
}
