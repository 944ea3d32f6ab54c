/*
 * SetInfo keeps the game's identifying values in public fields for whoever handles the tap, and
 * writes the visible texts. The button forwards the cell itself through clickEvent.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the game history: date, opponent, result and amount in its currency. A tap raises
/// clickEvent.
/// </summary>
public class GamesHistoryItem : EnhancedScrollerCellView
{
    [SerializeField] private Text dateText;
    [SerializeField] private Text userIdText;
    [SerializeField] private Text rateText;
    [SerializeField] private Text resultText;
    [SerializeField] private Text matchScoreText;
    [SerializeField] private GameObject goldImage;
    [SerializeField] private GameObject diamondImage;

    public event Action<GamesHistoryItem> clickEvent;

    public int gameType;
    public bool email_confirmed;
    public bool localPlayerInitiator;
    public long GameId;
    public string Date;
    public string Currency;

    private void Start()
    {
        // Added once in Start; with no subscriber a tap does nothing.
        GetComponent<Button>().onClick.AddListener(() => clickEvent?.Invoke(this));
    }

    /// <summary>
    /// userId, win, rate and match_score are only drawn, not kept on the cell.
    /// </summary>
    public void SetInfo(int gameType, long gameId, bool localPlayerInitiator, string date, string userId, bool win, string rate, string currency, int status, bool email_confirmed, string match_score)
    {
        this.gameType = gameType;
        GameId = gameId;
        this.localPlayerInitiator = localPlayerInitiator;
        Date = date;
        Currency = currency;
        this.email_confirmed = email_confirmed;
        dateText.text = date;
        userIdText.text = "ID: " + userId;
        // The sign comes from the result: a win with rate "50" shows "+50", a loss shows "-50".
        rateText.text = (win ? "+" : "-") + rate;
        resultText.text = LocalizationManager.LangDictionary[win ? "Wins2" : "Loses"];
        matchScoreText.text = match_score;
        // At most one icon shows; a currency that is neither gold nor diamond hides both.
        goldImage.SetActive(currency == GameCurrency.Gold);
        diamondImage.SetActive(currency == GameCurrency.Diamond);
    }
}
