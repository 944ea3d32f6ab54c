/*
 * Counts down to endDate every frame, writes the remaining time to a Text, and deactivates itself
 * once the time has passed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimeLeftTimer : MonoBehaviour
{
    public Text text;
    public DateTime endDate;

    public void StartTimer(DateTime date)
    {
        endDate = date;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        // Some examples: 1 day 2 h 3 min 4 s gives "1 d 02:03:04" with the localized day label. 45
        // s gives "45". 9.6 s gives "9", without padding. Zero or less clears the text and hides
        // the object.
        TimeSpan ts = endDate - DateTime.Now;

        string finalText = "";
        string value = "";
        if (ts.TotalMilliseconds > 0)
        {
            string seconds = ts.Seconds < 10 ? "0" + ts.Seconds : ts.Seconds.ToString();
            string minutes = ts.Minutes < 10 ? "0" + ts.Minutes : ts.Minutes.ToString();
            string hours = ts.Hours < 10 ? "0" + ts.Hours : ts.Hours.ToString();
            if (ts.TotalSeconds > 10)
            {
                finalText = seconds;

                if (ts.TotalMinutes >= 1)
                {
                    finalText = minutes + ":" + finalText;
                }
                if (ts.TotalHours >= 1)
                {
                    finalText = hours + ":" + finalText;
                }
                if (ts.TotalDays >= 1)
                {
                    finalText = (int)ts.TotalDays + " " + LocalizationManager.LangDictionary["d"] + " " + finalText;
                }
            }
            else
            {
                finalText = ts.Seconds.ToString();
            }

            value = finalText;
        }
        else
            gameObject.SetActive(false);

        // The text is written only when it changes.
        if (text.text != value)
            text.text = value;
    }
}
