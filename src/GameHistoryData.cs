/*
 * Holds one row of game history as a plain record that the constructor fills field by field. It
 * also defines a serializable request body with a user hash, game id, game type and numeric
 * currency code.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;

public class GameHistoryData
{
    public int gameType = 0;
    public long gameId = 0;
    public bool localPlayerInitiator = false;
    public DateTime date = DateTime.Now;
    public string userId = "";
    public bool win = false;
    public string rate = "";
    public string currency = "";
    public int status = 0;
    public string match_score = "";
    public bool email_confirmed = false;

    /// <summary>
    /// match_score is the only optional argument, and it defaults to an empty string, so callers
    /// without a score can leave it out.
    /// </summary>
    public GameHistoryData(int gameType, long gameId, bool localPlayerInitiator, DateTime date, string userId, bool win, string rate, string currency, int status, bool email_confirmed, string match_score = "")
    {
        this.gameType = gameType;
        this.gameId = gameId;
        this.localPlayerInitiator = localPlayerInitiator;
        this.date = date;
        this.userId = userId;
        this.win = win;
        this.rate = rate;
        this.currency = currency;
        this.status = status;
        this.email_confirmed = email_confirmed;
        this.match_score = match_score;
    }
}

[System.Serializable]
public class SendLogRequest
{
    /// <summary>
    /// Field names are kept in snake case because JsonUtility writes them as JSON keys unchanged.
    /// </summary>
    public string user_hash = "";
    public long game_id = 0;
    public int game_type = 0;
    public int currency = 0;
}
