/*
 * Shows disconnection countdowns by extending TextTimer with a second label, messageText, for the
 * message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PlayerDisconnectedTimer : TextTimer
{
    [SerializeField] private Text messageText;

    /// <summary>
    /// Starts the base countdown first, then shows the player's name followed by the localized
    /// disconnected text.
    /// </summary>
    public void StartTimer(float countdown, string playerName, double startTime, Action expiredAction)
    {
        StartTimer(countdown, startTime, expiredAction);
        messageText.text = playerName + LocalizationManager.LangDictionary["LongBackgammon.PlayerDisconnected"];
    }

    public void StartTimerForBothPlayersDisconnection(float countdown, double startTime,
        Action expiredAction)
    {
        // A negative countdown does not start the timer. It sets TimerHasExpired to null, clears
        // isTimerRunning and blanks Text, while the both-disconnected message is still shown.
        if(countdown >= 0)
            StartTimer(countdown, startTime, expiredAction);
        else
        {
            TimerHasExpired = null;
            isTimerRunning = false;
            Text.text = "";
        }

        messageText.text = LocalizationManager.LangDictionary["LongBackgammon.BothPlayerDisconnected"];
    }
}
